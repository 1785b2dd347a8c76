using System;

namespace FendeVel.ContainerCore
{
    /// <summary>
    /// Тип значения параметра контейнера данных
    /// </summary>
    [Serializable]
    public enum ParameterType : byte
    {
        /// <summary>
        /// Тип не определён
        /// </summary>
        NotDefined,

        /// <summary>
        /// Булевое значение
        /// </summary>
        Binary,

        /// <summary>
        /// Целочисленное
        /// </summary>
        Discrete,

        /// <summary>
        /// Текстовое
        /// </summary>
        Text,

        /// <summary>
        /// Дополнительное
        /// </summary>
        Aux,

        /// <summary>
        /// BCD формат
        /// </summary>
        BCD,

        /// <summary>
        /// Текст в формате ASCII
        /// </summary>
        ASCII,

        /// <summary>
        /// Целое без знака, 16 бит
        /// </summary>
        UINT16,

        /// <summary>
        /// Составной параметр (из младшей и старшей частей)
        /// </summary>
        Surrogate,

        /// <summary>
        /// Вещественное
        /// </summary>
        Double,
    }
}
