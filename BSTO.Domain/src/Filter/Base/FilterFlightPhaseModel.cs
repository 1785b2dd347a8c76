/*
 * Flight-phase filter with one flag per phase. Every setter except the last keeps PhasesFilter in
 * step by parsing the property name as a FlightPhaseEnum and adding or removing that value.
 * GetActivePhases turns the set flags into a comma-separated list of numbers fixed in code,
 * independent of PhasesFilter. Clone copies the flags and gives the clone its own list.
 */
using BSTO.Domain.Enums;
using System.Collections.Generic;

namespace BSTO.Domain.Filter.Base
{
    public class FilterFlightPhaseModel : MathCore.EF7.Enities.Base.Entity, System.ICloneable
    {
        #region private def values for private field for public property

        /// <summary>
        /// Backing fields; writing them directly bypasses the PhasesFilter sync done in the
        /// setters.
        /// </summary>
        bool gatedeparture;
        bool taxiout;
        bool initialize_takeoff;
        bool takeoff;
        bool departure;
        bool cruise;
        bool approach;
        bool landing;
        bool taxiin;
        bool gateArrival;
        bool gateDeparture_5_Minute_after_GateArrival;
        #endregion


        /// <summary>
        /// Gate Departure
        /// </summary>
        public bool GateDeparture
        {
            get => gatedeparture;
            set
            {
                gatedeparture = value;
                // The field is written before the sync, and the sync runs even when the value does
                // not change.
                OnFilterValueChanged(nameof(GateDeparture), value);
            }
        }

        /// <summary>
        /// Taxi Out
        /// </summary>
        public bool TaxiOut
        {
            get => taxiout;
            set
            {
                taxiout = value;
                OnFilterValueChanged(nameof(TaxiOut), value);
            }
        }

        /// <summary>
        /// Initial Take-off
        /// </summary>
        public bool InitialTakeOff
        {
            get => initialize_takeoff;
            set
            {
                initialize_takeoff = value;
                OnFilterValueChanged(nameof(InitialTakeOff), value);
            }
        }

        /// <summary>
        /// Take-off
        /// </summary>
        public bool TakeOff
        {
            get => takeoff;
            set
            {
                takeoff = value;
                OnFilterValueChanged(nameof(TakeOff), value);
            }
        }

        /// <summary>
        /// Departure
        /// </summary>
        public bool Departure
        {
            get => departure;
            set
            {
                departure = value;
                OnFilterValueChanged(nameof(Departure), value);
            }
        }

        /// <summary>
        /// Cruise
        /// </summary>
        public bool Cruise
        {
            get => cruise;
            set
            {
                cruise = value;
                OnFilterValueChanged(nameof(Cruise), value);
            }
        }

        /// <summary>
        /// Approach
        /// </summary>
        public bool Approach
        {
            get => approach;
            set
            {
                approach = value;
                OnFilterValueChanged(nameof(Approach), value);
            }
        }

        /// <summary>
        /// Landing
        /// </summary>
        public bool Landing
        {
            get => landing;
            set
            {
                landing = value;
                OnFilterValueChanged(nameof(Landing), value);
            }
        }

        /// <summary>
        /// Taxi In
        /// </summary>
        public bool TaxiIn
        {
            get => taxiin;
            set
            {
                taxiin = value;
                OnFilterValueChanged(nameof(TaxiIn), value);
            }
        }

        /// <summary>
        /// GateArrival
        /// </summary>
        public bool GateArrival
        {
            get => gateArrival;
            set
            {
                gateArrival = value;
                OnFilterValueChanged(nameof(GateArrival), value);
            }
        }

        /// <summary>
        /// GateDeparture
        /// </summary>
        public bool GateDeparture_5_Minute_after_GateArrival
        {
            get => gateDeparture_5_Minute_after_GateArrival;
            set
            {
                // This setter does not call OnFilterValueChanged, so the flag never changes
                // PhasesFilter, though GetActivePhases still reads it.
                gateDeparture_5_Minute_after_GateArrival = value;
            }
        }

        /// <summary>
        /// Сформированный запрос на выборку только определённых фаз полёта
        /// SELECT [FAULT].[ID],[FAULT].[STAMPINGTIME],[FAULT].[OCCURRENCE],[FAULT].[HEADERID], [FAULT].[MSID],[FAULT].[FAULTORIGIN1ST],[FAULT].[FAULTORIGIN2ND],[FAULT].[FAULTORIGIN3RT],[FAULT].[FAULTMODE],[FAULT].[FAULTCLASS],[FAULT].[FLIGHTPHASE],[FAULT].[FAULTSTATE]
        /// FROM [dbo].[FAULT]
        ///  INNER JOIN[dbo].[HEADER] ON[FAULT].[HEADERID] = [HEADER].[HEADERID]
        /// WHERE [HEADER].[FLIGHTPHASE] IN (0, 7, 8, 9, 11)
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public List<FlightPhaseEnum> PhasesFilter { get; set; } = new List<FlightPhaseEnum>();

        /// <summary>
        /// All flags start false and PhasesFilter starts empty.
        /// </summary>
        public FilterFlightPhaseModel() : base() { }
        /// <summary>
        /// MemberwiseClone copies the reference to PhasesFilter, so the clone takes a list of its
        /// own, and a setter on either changes only that one.
        /// </summary>
        public  FilterFlightPhaseModel Clone()
        {
            // The bool flags are copied by value here.
            var clone = (FilterFlightPhaseModel)MemberwiseClone();
            clone.PhasesFilter = new List<FlightPhaseEnum>(PhasesFilter);
            return clone;
        }

        /// <summary>
        /// Returns the same typed clone through the non-generic interface.
        /// </summary>
        object System.ICloneable.Clone() => Clone();

        /// <summary>
        /// Получить выбраные фазы полёта по параметрам фильтра
        /// </summary>
        /// <returns></returns>
        public string GetActivePhases()
        {
            // The numbers are hard-coded per flag, not taken from FlightPhaseEnum. For example,
            // TaxiOut and Cruise set give "2, 6, ", which is trimmed to "2, 6"; with no flag set
            // the result is an empty string.
            string entitys = string.Empty;
            if (GateDeparture) { entitys += "1, "; }
            if (TaxiOut) { entitys += "2, "; }
            if (InitialTakeOff) { entitys += "3, "; }
            if (TakeOff) { entitys += "4, "; }
            if (Departure) { entitys += "5, "; }
            if (Cruise) { entitys += "6, "; }
            if (Approach) { entitys += "7, "; }
            if (Landing) { entitys += "8, "; }
            if (TaxiIn) { entitys += "9, "; }
            if (GateArrival) { entitys += "10, "; }
            // This flag appends its own fixed text instead of a number.
            if (GateDeparture_5_Minute_after_GateArrival) { entitys += "1+5\", "; }
            // TrimEnd removes every trailing comma and space, so only the last separator goes.
            entitys = entitys.TrimEnd(',', ' ');
            return entitys;
        }

        private void OnFilterValueChanged(string name, bool value)
        {
            // The property name is parsed ignoring case; a name with no matching enum member
            // leaves the list unchanged.
            if (System.Enum.TryParse<FlightPhaseEnum>(name, true, out var phase))
            {
                // Checking Contains first means setting a phase true when it is already listed
                // adds nothing, and clearing an unlisted phase removes nothing.
                if (PhasesFilter.Contains(phase) && !value)
                    PhasesFilter.Remove(phase);
                else if (!PhasesFilter.Contains(phase) && value)
                    PhasesFilter.Add(phase);
            }
        }

        /// <summary>
        /// Sets ten flags through their setters so that PhasesFilter follows; the 5-minute flag is
        /// left unchanged.
        /// </summary>
        private void ChangeState(bool new_state)
        {
            GateDeparture = new_state;
            TaxiOut = new_state;
            InitialTakeOff = new_state;
            TakeOff = new_state;
            Departure = new_state;
            Cruise = new_state;
            Approach = new_state;
            Landing = new_state;
            TaxiIn = new_state;
            GateArrival = new_state;
        }
    }
}
