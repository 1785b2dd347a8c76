namespace FendeVel.ContainerCore.Parameters.Invalid
{
    /// <summary>
    /// Тип ошибки параметра
    /// </summary>
    public enum InvalidParameterRangeType
    {
        /// <summary>
        /// Без изменений
        /// </summary>
        Unchanged = 0,
        /// <summary>
        /// Меньше минимального значения
        /// </summary>
        MinimumLimit = 1,
        /// <summary>
        /// Больше максимального значения
        /// </summary>
        MaximumLimit = 2
    }
}
