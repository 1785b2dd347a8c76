/*
 * Keeps a set of flight-phase check boxes in step with a list of FlightPhaseEnum values. Each flag
 * setter stores its value and then calls OnFilterValueChanged with a property name. That name is
 * parsed as an enum value, which is added to or removed from PhasesFilter. The constructor must
 * create that list before any setter runs. GetActivePhases renders the set flags as phase numbers
 * for display, and a bound command sets or clears the ten main phases at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MathCore.ViewModels;
using FendeVel.Utilities.Commands;
using BSTO.Domain.Enums;

namespace ReleaseCMS.DEMO.ViewModels.Filter
{
    /// <summary>
    /// Flight-phase flags of a filter; PhasesFilter follows them, one enum value per flag.
    /// </summary>
    [Serializable]
    public class FilterFlightPhaseModel : ViewModel, ICloneable
    {
        private bool _GateDeparture;
        public bool GateDeparture
        {
            get => _GateDeparture;
            set
            {
                Set(ref _GateDeparture, value);
                // Passing value || the 5-minute flag keeps GateDeparture in PhasesFilter while the
                // 5-minute flag is still set, so clearing GateDeparture alone leaves that enum
                // value in the list.
                OnFilterValueChanged(nameof(GateDeparture), value || GateDeparture_5_Minute_after_GateArrival);
            }
        }

        private bool _TaxiOut;
        public bool TaxiOut
        {
            get => _TaxiOut;
            set
            {
                Set(ref _TaxiOut, value);
                OnFilterValueChanged(nameof(TaxiOut), value);
            }
        }

        private bool _InitialTakeOff;
        public bool InitialTakeOff
        {
            get => _InitialTakeOff;
            set
            {
                Set(ref _InitialTakeOff, value);
                OnFilterValueChanged(nameof(InitialTakeOff), value);
            }
        }

        private bool _TakeOff;
        public bool TakeOff
        {
            get => _TakeOff;
            set
            {
                Set(ref _TakeOff, value);
                OnFilterValueChanged(nameof(TakeOff), value);
            }
        }

        private bool _Departure;
        public bool Departure
        {
            get => _Departure;
            set
            {
                Set(ref _Departure, value);
                OnFilterValueChanged(nameof(Departure), value);
            }
        }

        private bool _Cruise;
        public bool Cruise
        {
            get => _Cruise;
            set
            {
                Set(ref _Cruise, value);
                OnFilterValueChanged(nameof(Cruise), value);
            }
        }

        private bool _Approach;
        public bool Approach
        {
            get => _Approach;
            set
            {
                Set(ref _Approach, value);
                OnFilterValueChanged(nameof(Approach), value);
            }
        }

        private bool _Landing;
        public bool Landing
        {
            get => _Landing;
            set
            {
                Set(ref _Landing, value);
                OnFilterValueChanged(nameof(Landing), value);
            }
        }

        private bool _TaxiIn;
        public bool TaxiIn
        {
            get => _TaxiIn;
            set
            {
                Set(ref _TaxiIn, value);
                OnFilterValueChanged(nameof(TaxiIn), value);
            }
        }

        private bool _GateArrival;
        public bool GateArrival
        {
            get => _GateArrival;
            set
            {
                Set(ref _GateArrival, value);
                OnFilterValueChanged(nameof(GateArrival), value);
            }
        }

        /// <summary>
        /// Phase 1 (gate departure) 5 minutes after the gate arrival: faults are matched on their
        /// phase, so it puts GateDeparture into PhasesFilter, as the GateDeparture flag does. It is
        /// left untouched by the select/clear-all command.
        /// </summary>
        private bool _GateDeparture_5_Minute_after_GateArrival;
        public bool GateDeparture_5_Minute_after_GateArrival
        {
            get => _GateDeparture_5_Minute_after_GateArrival;
            set
            {
                Set(ref _GateDeparture_5_Minute_after_GateArrival, value);
                // Uses GateDeparture's name because the 5-minute flag maps to the same phase;
                // while either flag is true the phase stays listed, and it is removed only when
                // both are false.
                OnFilterValueChanged(nameof(GateDeparture), value || GateDeparture);
            }
        }

        public FilterFlightPhaseModel() : base(true)
        {
            // The list is created before any setter can run, because OnFilterValueChanged reads
            // it. Clone's object initializer also depends on this, since its assignments run after
            // the constructor and fill the new list.
            PhasesFilter = new List<FlightPhaseEnum>();
            EnableDiasbleAllCommand = new LambdaCommand<bool?>(OnEnableDiasbleAllCommandExecuted);
        }

        private List<FlightPhaseEnum> _PhasesFilter;
        /// <summary>
        /// Derived from the flags and excluded from XML. Assigning a different list here does not
        /// change any flag, and later flag changes edit whichever list is current.
        /// </summary>
        [XmlIgnore]
        public List<FlightPhaseEnum> PhasesFilter 
        { 
            get => _PhasesFilter;
            set => Set(ref _PhasesFilter, value);
        }

        private void OnFilterValueChanged(string name, bool value)
        {
            // Matching ignores case, and names that are not FlightPhaseEnum members change
            // nothing. The Contains checks keep each phase in the list at most once, so setting
            // the same value twice has no further effect.
            if (!Enum.TryParse(name, true, out FlightPhaseEnum phaseState)) return;
            if (PhasesFilter.Contains(phaseState) && !value)
                PhasesFilter.Remove(phaseState);
            else if (!PhasesFilter.Contains(phaseState) & value)
                PhasesFilter.Add(phaseState);
        }

        /// <summary>A copy of the flags with its own PhasesFilter and command</summary>
        public FilterFlightPhaseModel Clone() => new()
        {
            GateDeparture = GateDeparture, TaxiOut = TaxiOut, InitialTakeOff = InitialTakeOff, TakeOff = TakeOff, Departure = Departure, Cruise = Cruise,
            Approach = Approach, Landing = Landing, TaxiIn = TaxiIn, GateArrival = GateArrival,
            GateDeparture_5_Minute_after_GateArrival = GateDeparture_5_Minute_after_GateArrival
        };

        /// <summary>
        /// The non-generic interface member forwards to the typed Clone, so both return the same
        /// kind of independent copy.
        /// </summary>
        object ICloneable.Clone() => Clone();

        public string GetActivePhases()
        {
            var phases = string.Empty;
            if (GateDeparture) phases += "1, ";
            if (TaxiOut) phases += "2, ";
            if (InitialTakeOff) phases += "3, ";
            if (TakeOff) phases += "4, ";
            if (Departure) phases += "5, ";
            if (Cruise) phases += "6, ";
            if (Approach) phases += "7, ";
            if (Landing) phases += "8, ";
            if (TaxiIn) phases += "9, ";
            if (GateArrival) phases += "10, ";
            if (GateDeparture_5_Minute_after_GateArrival) phases += "1+5\", ";
            // Only the trailing separator is trimmed. For example, GateDeparture and Cruise give
            // "1, 6, " and then "1, 6". With no flag set, the result is an empty string.
            phases = phases.TrimEnd(',',' ');

            return phases;
        }
        #region [SelectDiasbleAll]
        /// <summary>Команда выбрать/отменить все</summary>
        public System.Windows.Input.ICommand EnableDiasbleAllCommand { get; }

        /// <summary>Логика выполнения команды - выбрать/отменить все</summary>
        private void OnEnableDiasbleAllCommandExecuted(bool? check)
        {
            // A null state, as from an indeterminate three-state box, counts as false, so only
            // true selects all.
            var new_state = check != null ? check != false : false;
            ChangeState(new_state);

        }

        private void ChangeState(bool new_state)
        {
            // If the 5-minute flag is set, clearing all still leaves GateDeparture in
            // PhasesFilter, because this setter ORs in that flag.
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

        #endregion
    }
}
