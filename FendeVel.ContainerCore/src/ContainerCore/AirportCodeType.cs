namespace FendeVel.ContainerCore
{
    /// <summary>
    /// Справочник кодов аэропортов
    /// </summary>
    public enum AirportCodeType
    {
        /// <summary>
        /// Код ИАТА
        /// </summary>
        IATA,

        /// <summary>
        /// Код ИКАО
        /// </summary>
        ICAO
    }
}
