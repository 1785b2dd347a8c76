using System.ComponentModel;

using FendeVel.ContainerCore;

namespace FendeVel.ExpressCore
{
    /// <summary>
    /// Моменты алгоритма таблиц
    /// </summary>
    public enum TableAlgorithmMoment
    {
        TakeOff,
        Landing,
    };

    /// <summary>
    /// Метеорологические параметры
    /// </summary>
    public enum MeteoParameter : int
    {
        /// <summary>
        /// The explicit values make these members usable as fixed integer indices.
        /// </summary>
        Patm = 0,
        Temperature = 1,
        W = 2,
        Pw = 3,
    }

    /// <summary>
    /// Состояния расчёта экспресса
    /// </summary>
    public enum ExpressState
    {
        LoadingParameters,
        LoadingExpress,
        CalculatingExpress
    };

    /// <summary>
    /// Тип ограничителей 
    /// </summary>
    public enum EventType : byte
    {
        /// <summary>
        /// Отказы авиационной техники
        /// </summary>
        [Description("Отказы АТ")]
        SystemFail = 0,

        /// <summary>
        /// Нарушения лётной эксплуатации
        /// </summary>
        [Description("Нарушения ЛЭО")]
        ExploitationRestriction = 1,

        /// <summary>
        /// Нарушения правил лётной эксплуатации
        /// </summary>
        [Description("Нарушения ПЛЭ")]
        CockpitFail = 2,

        /// <summary>
        /// Этапы полёта
        /// </summary>
        [Description("Этапы полёта")]
        FlightPhase = 3,

        /// <summary>
        /// Технологические события
        /// </summary>
        [Description("Технологические события")]
        Notification = 4,
    };

    /// <summary>
    /// Уровень опасности
    /// </summary>
    public enum FlightEventLevel : byte
    {
        /// <summary>
        /// Все
        /// </summary>
        [Description("Все")]
        Unknown = 0,

        /// <summary>
        /// Отказ АТ
        /// </summary>
        [Description("Отказ системы")]
        SystemFail = 1,

        /// <summary>
        /// Низкий
        /// </summary>
        [Description("Низкий")]
        Low = 2,

        /// <summary>
        /// Средний
        /// </summary>
        [Description("Средний")]
        Medium = 3,

        /// <summary>
        /// Высокий
        /// </summary>
        [Description("Высокий")]
        High = 4,

        /// <summary>
        /// Техническое сообщение
        /// </summary>
        [Description("Уведомление")]
        Notification = 5,

        /// <summary>
        /// Фаза полёта
        /// </summary>
        [Description("Фаза полёта")]
        FlightPhase = 6,
    };

    /// <summary>
    /// Значение параметра - минимум, максимум, или среднее
    /// </summary>
    public enum ParameterValueType : byte
    {
        /// <summary>
        /// Минимум
        /// </summary>
        Minimum,

        /// <summary>
        /// Максимум
        /// </summary>
        Maximum,

        /// <summary>
        /// Среднее
        /// </summary>
        Mean,
    };

    /// <summary>
    /// Фазы полёта
    /// </summary>
    public enum FlightPhase :  byte
    {
        /// <summary>
        /// Стоянка
        /// </summary>
        [Description("Стоянка")]
        Parking = 0,

        /// <summary>
        /// Выруливание
        /// </summary>
        [Description("Выруливание")]
        TaxiingOut = 1,

        /// <summary>
        /// Разбег
        /// </summary>
        [Description("Разбег")]
        Run = 2,

        /// <summary>
        /// Взлёт
        /// </summary>
        [Description("Взлёт")]
        Takeoff = 3,

        /// <summary>
        /// Набор высоты
        /// </summary>
        [Description("Набор высоты")]
        Climbing = 4,

        /// <summary>
        /// Крейсерский полёт
        /// </summary>
        [Description("Крейсерский полёт")]
        Cruise = 5,

        /// <summary>
        /// Снижение
        /// </summary>
        [Description("Снижение")]
        Descent = 6,

        /// <summary>
        /// Заход на посадку
        /// </summary>
        [Description("Заход на посадку")]
        Approach = 7,

        /// <summary>
        /// Посадка
        /// </summary>
        [Description("Посадка")]
        Landing = 8,

        /// <summary>
        /// Руление после посадки
        /// </summary>
        [Description("Послепосадочное руление")]
        TaxiingIn = 9,
    };

    /// <summary>
    /// Условие готовности расчёта
    /// </summary>
    internal delegate bool Readiness(double Time);

    /// <summary>
    /// Запрос на алгоритм
    /// </summary>
    public delegate bool EventAlgorithmDelegate(double Time);
}
