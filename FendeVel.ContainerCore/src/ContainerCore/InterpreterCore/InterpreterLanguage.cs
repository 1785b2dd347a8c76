namespace FendeVel.ContainerCore.InterpreterCore
{
    /// <summary>
    /// Типы поддерживаемых языков программирования
    /// </summary>
    public enum InterpreterLanguage
    {
        /// <summary>
        /// Язык программирования C#
        /// </summary>
        CSharp,

        /// <summary>
        /// Язык программирования VisualBasic
        /// </summary>
        VisualBasic,
    }
}
