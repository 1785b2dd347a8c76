/*
 * Holds one filter's settings as a bindable view model, with every property setter routed through
 * the base class's SetValue. The three nullable TimeSpan properties are marked XmlIgnore, and each
 * has a nullable long twin that carries the same value as a tick count, so XML serialization
 * stores ticks. Clone builds a separate instance field by field and clones FlightPhase through its
 * own Clone, so the two filters do not share a flight-phase object.
 */
using System;
using System.Xml.Serialization;

namespace ReleaseCMS.DEMO.ViewModels.Filter
{
    public class FilterConfigurationModel : MathCore.ViewModels.ViewModel, ICloneable, IBaseFilterConfigurationModel
    {
        private int _FilterID;
        private int? _FaultLegID;
        private DateTime? _FaultDate;
        private TimeSpan? _FaultTime;
        private string _FlightNo;
        private TimeSpan? _StartTime;
        private TimeSpan? _EndTime;
        private string _Departure;
        private string _Destination;
        private string _MSName;
        private string _AtaCode;
        private int? _FaultID;
        private string _TroubleShutingText;
        private Classes.Fault.FaultStateEnum? _FaultState;
        /// <summary>
        /// Starts as a new instance because Clone calls FlightPhase.Clone() with no null check, so
        /// this property is expected to stay non-null.
        /// </summary>
        private FilterFlightPhaseModel _FlightPhase = new();
        private string _OriginStName;
        /// <summary>
        /// New filters start with FilterStatus true, and Clone carries the current value over.
        /// </summary>
        private bool _FilterStatus = true;
        private string _Description;

        public FilterConfigurationModel() : base(true) { }

        public int FilterID { get => _FilterID; set => SetValue(ref _FilterID, value); }

        public int? FaultLegID { get => _FaultLegID; set => SetValue(ref _FaultLegID, value); }

        public DateTime? FaultDate { get => _FaultDate; set => SetValue(ref _FaultDate, value); }

        [XmlIgnore] public TimeSpan? FaultTime { get => _FaultTime; set => SetValue(ref _FaultTime, value); }
        /// <summary>
        /// Serializable tick form of FaultTime: null maps to null both ways, and a value such as 1
        /// h 30 min reads as 54,000,000,000 ticks (5,400 s × 10,000,000). Setting it goes through
        /// FaultTime, so SetValue still runs on the underlying field.
        /// </summary>
        public long? FaultTimeSpan { get => FaultTime?.Ticks; set => FaultTime = !value.HasValue ? null : TimeSpan.FromTicks(value.Value); }

        public string FlightNo { get => _FlightNo; set => SetValue(ref _FlightNo, value); }

        [XmlIgnore] public TimeSpan? StartTime { get => _StartTime; set => SetValue(ref _StartTime, value); }
        /// <summary>
        /// Same tick mapping as FaultTimeSpan, applied here to StartTime and on the next lines to
        /// EndTime.
        /// </summary>
        public long? StartTimeSpan { get => StartTime?.Ticks; set => StartTime = !value.HasValue ? null : TimeSpan.FromTicks(value.Value); }
        [XmlIgnore] public TimeSpan? EndTime { get => _EndTime; set => SetValue(ref _EndTime, value); }
        public long? EndTimeSpan { get => EndTime?.Ticks; set => EndTime = !value.HasValue ? null : TimeSpan.FromTicks(value.Value); }

        public string Departure { get => _Departure; set => SetValue(ref _Departure, value); }

        public string Destination { get => _Destination; set => SetValue(ref _Destination, value); }

        public string MSName { get => _MSName; set => SetValue(ref _MSName, value); }

        public string ATACode { get => _AtaCode; set => SetValue(ref _AtaCode, value); }

        public int? FaultID { get => _FaultID; set => SetValue(ref _FaultID, value); }

        public string TroubleShutingText { get => _TroubleShutingText; set => SetValue(ref _TroubleShutingText, value); }

        public Classes.Fault.FaultStateEnum? FaultState { get => _FaultState; set => SetValue(ref _FaultState, value); }

        public FilterFlightPhaseModel FlightPhase { get => _FlightPhase; set => SetValue(ref _FlightPhase, value); }

        public string OriginSTName { get => _OriginStName; set => SetValue(ref _OriginStName, value); }

        public bool FilterStatus { get => _FilterStatus; set => SetValue(ref _FilterStatus, value); }

        public string Description { get => _Description; set => SetValue(ref _Description, value); }

        /// <summary>
        /// Copies the TimeSpan properties rather than their tick twins, because the tick properties
        /// are derived from them and need no separate copy.
        /// </summary>
        public FilterConfigurationModel Clone()
        {
            return new FilterConfigurationModel
            {
                ATACode = ATACode,
                Departure = Departure,
                Destination = Destination,
                EndTime = EndTime,
                FaultID = FaultID,
                FaultLegID = FaultLegID,
                FaultState = FaultState,
                FaultTime = FaultTime,
                FaultDate = FaultDate,
                FilterID = FilterID,
                FilterStatus = FilterStatus,
                FlightNo = FlightNo,
                MSName = MSName,
                FlightPhase = FlightPhase.Clone(),
                OriginSTName = OriginSTName,
                StartTime = StartTime,
                TroubleShutingText = TroubleShutingText,
                Description = Description
            };
        }

        /// <summary>
        /// The untyped ICloneable entry point returns the same object the typed Clone builds.
        /// </summary>
        object ICloneable.Clone() => Clone();
    }
}
