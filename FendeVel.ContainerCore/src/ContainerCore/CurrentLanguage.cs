namespace FendeVel.ContainerCore
{
    /// <summary>Язык имён, описаний и единиц измерения: английский, если установлен, иначе русский</summary>
    public static class CurrentLanguage
    {
        public static bool English { get; set; }
    }
}
