/*
 * Splits a recorded ARINC 717 parameter stream into flight sections and copies a chosen section's
 * raw subframes into a separate file. EnumFlightsLocations walks the merged values of several
 * parameters in a single pass: the subframe counter, WOW and AZS, position, date and time, and the
 * flight and tail number characters. It closes a section whenever the counter breaks off or the
 * AZS value rises, and yields a FileLocationInfo for each section that passes its WOW and length
 * checks. The frame numbers in such a record feed CutToFileAsync, which turns them into byte
 * offsets in the container's data file and, for an inverted record, wraps past the end of the file
 * to its start. FramesSequenceExists and GetFrameCounterInfo are lighter single-pass probes of the
 * same counter and clock parameters.
 */
namespace FendeVel.ContainerCore.Algorithms
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;

    using MathCore;
    using FendeVel.ContainerCore;
    using static System.Math;

    /// <summary>
    /// Every public member is an extension of ParametersContainer, and parameters are looked up by
    /// fixed numbers: 412 for the counter, and 280 to 284, 829 and 830 for the clock fields.
    /// </summary>
    public static class Flights
    {
        /// <summary>
        /// A section must span more than this many seconds (15 minutes) of data time, between its
        /// first and last counter change, before EnumFlightsLocations reports it.
        /// </summary>
        private const Int32 __MinFlightLengthInSeconds  = 15 * 60;
        /// <summary>
        /// Minimum gap of 5 minutes between the first and the latest WOW change that a section
        /// closed by an AZS rise must show.
        /// </summary>
        private const Int32 __MinGearDeltaTimeInSeconds = 5 * 60;

        /// <summary>
        /// Returns true once counter parameter 412 shows SequenceLength consecutive normal steps.
        /// Returns false if the parameter is absent, is not an ARINC 717 parameter, or never steps
        /// regularly for that long.
        /// </summary>
        public static Boolean FramesSequenceExists(this ParametersContainer DPC, Int32 SequenceLength = 20)
        {
            if (!(DPC[412, "N_subframe"] is Arinc717Parameter FrameCounter)) return false;

            var SequenceCount = 0;
            // Starting at -1 makes the first value count as a step when it is 0, 1 or 2; any other
            // first value leaves the count at zero.
            var LastValue     = -1;
            foreach (var (time, value) in DPC.EnumValuesAll(FrameCounter))
            {
                var iValue = (Int32)value;
                var dValue = iValue - LastValue;
                // Steps of 1 to 3 count as normal, and -4095 is the wrap from 4095 to 0; any other
                // difference, including a repeated value, restarts the run. Example: 4094, 4095,
                // 0, 1 gives steps 1, -4095 and 1.
                if (dValue is 1 or 2 or 3 or -4095) SequenceCount++;
                else SequenceCount = 0;

                // The check comes before LastValue is updated, which does not matter because the
                // method returns at once.
                if (SequenceCount >= SequenceLength) return true;

                LastValue = iValue;
            }

            return false;
        }
        /// <summary>
        /// Builds a clock value from the two-digit year and the other fields, turning any
        /// impossible combination into DateTime.MinValue instead of an exception. Callers keep
        /// unread fields at -1, so a missing month, day, hour, minute or second always ends in
        /// MinValue, which they treat as no time.
        /// </summary>
        private static DateTime GetTimeValue(Int32 Year, Int32 Month, Int32 Day, Int32 Hour, Int32 Minute, Int32 Second)
        {
            try
            {
                return new DateTime(Year + 2000, Month, Day, Hour, Minute, Second);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// One flight section found in the data: its position in seconds of data time (also used as
        /// frame numbers), its start and end coordinates, its identification strings and its clock
        /// times.
        /// </summary>
        public readonly struct FileLocationInfo
        {
            /// <summary>Время начала секции полёта</summary>
            public Single StartTimeSec { get; init; }

            /// <summary>Время окончания секции полёта</summary>
            public Single EndTimeSec { get; init; }

            public Single StartLat { get; init; }
            public Single StartLon { get; init; }

            public Single EndLat { get; init; }
            public Single EndLon { get; init; }

            public String FlightNumber { get; init; }
            public String TailNumber { get; init; }

            /// <summary>
            /// True when the section's start lies after its end, as for the wrap-around section
            /// that EnumFlightsLocations yields last; LengthTime and FramesCount are then negative.
            /// </summary>
            public Boolean IsInverted => StartTimeSec > EndTimeSec;

            public TimeSpan StartTime => TimeSpan.FromSeconds(StartTimeSec);
            public TimeSpan EndTime => TimeSpan.FromSeconds(EndTimeSec);

            public TimeSpan LengthTime => EndTime - StartTime;

            /// <summary>
            /// Frame numbers are the seconds truncated, so one frame is taken as one second of data
            /// time; 125.9 s gives frame 125.
            /// </summary>
            public Int32 StartFrame => (Int32)StartTimeSec;
            public Int32 EndFrame => (Int32)EndTimeSec;
            public Int32 FramesCount => EndFrame - StartFrame;

            public DateTime StartTimeUTC { get; init; }
            public DateTime EndTimeUTC { get; init; }

            /// <summary>
            /// Formats seconds as hours:minutes:seconds with milliseconds, with hours not wrapped
            /// at 24; 3725.5 gives "1:02:05.500".
            /// </summary>
            private static String T(Double t) => $"{(Int32)(t / 3600.0)}:{(Int32)(t/60.0)%60:00}:{t%60:00.000}";
            /// <summary>
            /// The tail number is shown in parentheses only when it is non-empty, and "(I)" marks
            /// an inverted section.
            /// </summary>
            public override String ToString() =>
                $"{FlightNumber}{(TailNumber is { Length: > 0 } ? "(" + TailNumber + ")" : null)}{(IsInverted ? "(I)" : null)}" +
                $"{T(StartTime.TotalSeconds)} - {T(EndTime.TotalSeconds)} ({LengthTime:hh\\:mm\\:ss}) " +
                $"frames: {StartFrame} - {EndFrame} ({FramesCount})" +
                $"UTC {StartTimeUTC:dd.MM.yyyy HH:mm:ss} - {EndTimeUTC: dd.MM.yyyy HH:mm:ss}";
        }

        /// <summary>
        /// A state machine over one merged pass of all needed parameters, yielding each section as
        /// soon as it is closed. A section closes when the counter resumes normal stepping after a
        /// break, or when the AZS value rises above zero. It is reported only if WOW went from 1 to
        /// 0, the section lasted over 15 minutes and both clock times were readable. With no break
        /// inside the data the whole file is one section. A last section that continues at the
        /// file's start is reported as an inverted record. The casts fail for a parameter of
        /// another type.
        /// </summary>
        public static IEnumerable<FileLocationInfo> EnumFlightsLocations(this ParametersContainer DPC)
        {
            var frameCounterParameter = (Arinc717Parameter)DPC[412, "N_subframe"];
            var wowParameter          = (Arinc717Parameter)DPC[4, "LG_WOW"];
            var azsParameter          = (Arinc717Parameter)DPC[115];
            var latLsdParameter       = (Arinc717Parameter)DPC["φ_LSD"];
            var latMsdParameter       = (Arinc717Parameter)DPC["φ_MSD"];
            // Of the two latitude halves, the one at the higher word index is the one on whose
            // values the latitude sum lat1 is recomputed further down; longitude is chosen the
            // same way.
            var latParameter          = new[] { latLsdParameter, latMsdParameter }.GetMax(p => p.Words.Max());
            var lonLsdParameter       = (Arinc717Parameter)DPC["λ_LSD"];
            var lonMsdParameter       = (Arinc717Parameter)DPC["λ_MSD"];
            var lonParameter          = new[] { lonLsdParameter, lonMsdParameter }.GetMax(p => p.Words.Max());

            // Nine tail number characters come from ids 1860 to 1868, and eight flight number
            // characters from ids 403 to 410. Ids that are not ARINC 717 parameters are dropped,
            // and each character buffer gets one element per remaining parameter, indexed like the
            // parameter array.
            var tailNumberParams   = Enumerable.Range(1860, 9).Select(id => DPC[id]).OfType<Arinc717Parameter>().ToArray();
            var tailNumber         = tailNumberParams.ToArray(p => ' ');
            var flightNumberParams = Enumerable.Range(403, 8).Select(id => DPC[id]).OfType<Arinc717Parameter>().ToArray();
            var flightNumber       = flightNumberParams.ToArray(p => ' ');

            var lat_lsd = 0.0F;
            var lat_msd = 0.0F;
            var lon_lsd = 0.0F;
            var lon_msd = 0.0F;

            var day_parameter    = (Arinc717Parameter)DPC[284];
            var month_parameter  = (Arinc717Parameter)DPC[829];
            var year_parameter   = (Arinc717Parameter)DPC[830];
            var hour_parameter   = (Arinc717Parameter)DPC[280];
            var minute_parameter = (Arinc717Parameter)DPC[281];
            var second_parameter = (Arinc717Parameter)DPC[282];

            // The *_last_value fields hold the first valid clock reading of the current section,
            // and the *_value fields hold the latest one. GetStartTime and GetEndTime build the
            // section's start and end times from them, and -1 means not read yet.
            Int32 day_last_value                = -1;
            var   day_value                     = -1;
            var   month_value                   = -1;
            var   month_last_value              = -1;
            var   year_value                    = -1;
            var   year_last_value               = -1;
            var   hour_value                    = -1;
            var   hour_last_value               = -1;
            var   minute_value                  = -1;
            var   minute_last_value             = -1;
            var   second_value                  = -1;
            var   second_last_value             = -1;
            var   takeoff_time                  = default(Single?);
            var   landing_time                  = default(Single?);
            var   last_break_frame_index        = -1;
            var   current_frame_number          = -1;
            var   previous_frame_number         = -1;
            var   before_previous_frame_number  = -1;
            var   dataTimeEnd                   = 0.0F;
            // Data time at which the current section begins; -1 until the first value of any
            // parameter arrives.
            var   dataTimeBegin                 = -1.0F;
            var   wow_start_value               = -1;
            var   wow_end_value                 = -1;
            var   wow_end_time                  = 0.0F;
            var   wow_value                     = -1;
            var   wow_time                      = 0.0F;
            // Snapshot taken at the first counter break: its time, WOW value, position and start
            // clock. After the loop it closes the last section when the recording wraps around.
            var   first_break_time              = -1.0F;
            var   first_frame_number            = -1;
            var   first_break_wow               = 0;
            var   first_break_lat               = float.NaN;
            var   first_break_lon               = float.NaN;
            var   lat                           = float.NaN;
            var   lat1                          = float.NaN;
            var   lon                           = float.NaN;
            var   lon1                          = float.NaN;
            // Starts at -1 because the beginning of the counter stream itself registers as a
            // break. With first values 700 and 701, the second step is normal, while the previous
            // step, 700 - (-1) = 701, and the three-frame span, 701 - (-1) = 702, are not. So 0
            // after the loop means no break and no AZS rise inside the data.
            var   breaks_count                  = -1;
            // WOW changes are ignored while the last AZS value is 1 or more, and clock fields
            // while it is above 0. Starting at 1 applies both rules from the start, and a first
            // AZS value of 1 is not counted as a rise.
            var   last_azs_value                = 1.0F;
            var   first_break_utc               = DateTime.MinValue;
            // Clock, identification and position captured at each abnormal counter step, used as
            // the end of the section closed by the break that follows.
            var   section_end                   = (FlightNumber: "", TailNumber: "", UTC: DateTime.MinValue, Lat: float.NaN, Lon: float.NaN);

            // All parameters are read in one enumeration, so the branches below see their values
            // interleaved with the counter changes.
            var all_parameters = flightNumberParams
               .AppendLast(tailNumberParams)
               .AppendFirst(new[] { year_parameter, month_parameter, day_parameter, hour_parameter, minute_parameter, second_parameter })
               .AppendFirst(new[] { frameCounterParameter, wowParameter, latMsdParameter, latLsdParameter, lonMsdParameter, lonLsdParameter, azsParameter });

            // The enumerator is disposed with the iterator, so a caller that stops taking sections
            // early also releases it.
            using var parametersEnumerator = DPC.EnumValuesAll(all_parameters, 0, -1).GetEnumerator();
            while (parametersEnumerator.MoveNext())
            {
                var (parameter, (time, value)) = parametersEnumerator.Current;
                // Holds the integer value of whichever parameter arrived, not only of the counter.
                var frame_number = (Int32)value;
                if (dataTimeBegin < 0) dataTimeBegin = time;

                // Repeated counter values are skipped, so the deltas compare distinct successive
                // counter readings.
                if (parameter == frameCounterParameter && frame_number != current_frame_number)
                {
                    if (first_frame_number < 0) first_frame_number = frame_number;
                    var three_frames_delta      = frame_number - before_previous_frame_number;
                    var last_frame_number_delta = current_frame_number - previous_frame_number;
                    var frame_number_delta      = frame_number - current_frame_number;
                    // A counter step of 1 to 3 (or a wrap from 4095/4096 back to a small value) is
                    // a normal advance; a break is registered only when the stream resumes normal
                    // stepping after an abnormal step, and the step two frames back was not normal
                    // either. This keeps single glitches from splitting a flight. By then the subframe of
                    // the abnormal step, the first of the next section, has been read, so the values
                    // before each abnormal step are kept as the end of the section.
                    if (frame_number_delta is not (1 or 2 or 3 or -4095 or -4094))
                        section_end = (new(flightNumber), new(tailNumber), GetEndTime(), lat1, lon1);
                    // Example of a real break: counter 100, 101, 102, 500, 501. At 500 the step of
                    // 398 is abnormal and section_end is captured. At 501 the step is 1, while the
                    // previous step 398 and the span 501 - 101 = 400 are abnormal, so a break is
                    // counted. With 100, 101, 100, 103 the span 103 - 100 = 3 is normal, and no
                    // break is counted.
                    if (frame_number_delta is 1 or 2 or 3 or -4095 or -4094
                        && last_frame_number_delta is not (1 or 2 or 3 or -4095 or -4094)
                        && three_frames_delta is not (3 or 4 or 5 or -4093 or -4092))
                    {
                        breaks_count++;
                        // Only the first break of the stream is snapshotted.
                        if (first_break_time < 0)
                        {
                            first_break_time = time;
                            first_break_wow  = wow_value;
                            first_break_lat  = lat1;
                            first_break_lon  = lon1;
                            first_break_utc  = GetStartTime();
                        }

                        // The section just closed is reported only if it began after time 0 and
                        // its first two WOW changes were 1 then 0. The last WOW value must also be
                        // 1 or the timing alternative must hold, and more than 15 minutes of data
                        // time must have passed.
                        if (dataTimeBegin > 0
                         && wow_start_value == 1
                         && wow_end_value == 0
                         && (wow_value == 1 || wow_time - time > 0 && wow_time - time < 1)
                         && dataTimeEnd - dataTimeBegin > __MinFlightLengthInSeconds)
                        {
                            if (dataTimeBegin < 1) dataTimeBegin = 0;
                            var timeBegin = GetStartTime();
                            // The end clock comes from section_end, the values before the abnormal
                            // step, because the current clock fields already belong to the next
                            // section.
                            var timeEnd   = section_end.UTC;
                            if (timeBegin != DateTime.MinValue && timeEnd != DateTime.MinValue)
                            {
                                var length = timeEnd - timeBegin;
                                // A further check on the clock: sections of 10 minutes or less by
                                // UTC are dropped, even when they passed the 15-minute data-time
                                // test.
                                if (length.TotalMinutes > 10)
                                {
                                    yield return new()
                                    {
                                        StartTimeSec = dataTimeBegin,
                                        EndTimeSec   = dataTimeEnd,
                                        StartLat     = lat,
                                        StartLon     = lon,
                                        EndLat       = section_end.Lat,
                                        EndLon       = section_end.Lon,
                                        FlightNumber = section_end.FlightNumber,
                                        TailNumber   = section_end.TailNumber,
                                        StartTimeUTC = timeBegin,
                                        EndTimeUTC   = timeEnd
                                    };
                                }
                            }
                        }

                        // Reset clears the date/time and takeoff state; the next section starts at the
                        // subframe of the abnormal step, whose clock and position are its first values.
                        var clock = (day_value, month_value, year_value, hour_value, minute_value, second_value);
                        Reset();
                        (day_last_value, month_last_value, year_last_value, hour_last_value, minute_last_value, second_last_value) = clock;
                        wow_start_value = -1;
                        wow_end_value   = -1;
                        wow_value       = -1;
                        // current_frame_number is still -1 only when the break comes at the very
                        // first counter value (0 or 1); otherwise the new section begins at
                        // dataTimeEnd, the time of the abnormal step's subframe.
                        dataTimeBegin   = current_frame_number < 0 ? time : dataTimeEnd;
                        // The new section's start position is the latest known one; an AZS break
                        // clears it instead.
                        lat             = lat1;
                        lon             = lon1;
                        flightNumber.Initialize(' ');
                    }

                    last_break_frame_index       = -1;
                    dataTimeEnd                  = time;
                    before_previous_frame_number = previous_frame_number;
                    previous_frame_number        = current_frame_number;
                    current_frame_number         = frame_number;
                }
                else if (parameter == wowParameter && frame_number != wow_value && last_azs_value < 1.0)
                {
                    // Only while the last AZS value is below 1: the first reading sets
                    // wow_start_value, the next change sets wow_end_value and its time, and later
                    // changes only move wow_value and wow_time.
                    wow_time  = time;
                    wow_value = frame_number;
                    if (wow_start_value < 0)
                        wow_start_value = frame_number;
                    else if (wow_end_value < 0)
                    {
                        wow_end_value = frame_number;
                        wow_end_time  = time;
                    }

                    if (takeoff_time == null && wow_start_value == 1 && wow_end_value == 0)
                        takeoff_time = time;

                    if (time - takeoff_time > 60 && wow_start_value == 0 && wow_end_value == 1)
                        landing_time = time;
                }
                else if (parameter == latLsdParameter)
                    lat_lsd = value;
                else if (parameter == latMsdParameter)
                    lat_msd = value;
                else if (parameter == lonLsdParameter)
                    lon_lsd = value;
                else if (parameter == lonMsdParameter)
                    lon_msd = value;
                else if (parameter == azsParameter)
                {
                    // An AZS value that changes to anything above zero closes the section, which
                    // is reported under the same WOW and 15-minute rules plus the 5-minute gap
                    // between WOW changes. Falling to zero only records the value.
                    if (last_azs_value != value && value > 0)
                    {
                        breaks_count++;
                        if (dataTimeBegin > 0
                         && wow_start_value == 1
                         && wow_end_value == 0
                         && (wow_value == 1 || wow_time - time < 1)
                         && dataTimeEnd - dataTimeBegin > __MinFlightLengthInSeconds
                         && wow_time - wow_end_time > __MinGearDeltaTimeInSeconds)
                        {
                            // Here the end clock and position are the current ones, because no
                            // abnormal counter step has handed them to a new section.
                            var timeBegin = GetStartTime();
                            var timeEnd   = GetEndTime();
                            if (timeBegin != DateTime.MinValue && timeEnd != DateTime.MinValue)
                            {
                                yield return new()
                                {
                                    StartTimeSec = dataTimeBegin,
                                    EndTimeSec   = dataTimeEnd,
                                    StartLat     = lat,
                                    StartLon     = lon,
                                    EndLat       = lat1,
                                    EndLon       = lon1,
                                    FlightNumber = new(flightNumber),
                                    TailNumber   = new(tailNumber),
                                    StartTimeUTC = timeBegin,
                                    EndTimeUTC   = timeEnd
                                };
                            }
                        }

                        Reset();
                        wow_start_value = -1;
                        wow_end_value   = -1;
                        wow_value       = -1;
                        // The next section starts at this AZS change. Its position is cleared so
                        // that the next latitude and longitude sums become its start point, and
                        // its clock stays empty until read again.
                        dataTimeBegin   = time;
                        lat             = float.NaN;
                        lon             = float.NaN;
                        flightNumber.Initialize(' ');
                    }

                    last_azs_value = value;
                }
                else if (parameter == second_parameter)
                {
                    // Clock readings are taken only while the last AZS value is zero or below, and
                    // out-of-range values are dropped. continue also skips the position update
                    // below, which never applies to clock parameters.
                    if (last_azs_value > 0 || frame_number < 0 || frame_number >= 60) continue;
                    second_value = frame_number;
                    if (second_last_value < 0) second_last_value = second_value;
                }
                else if (parameter == minute_parameter)
                {
                    if (last_azs_value > 0 || frame_number < 0 || frame_number >= 60) continue;
                    minute_value = frame_number;
                    if (minute_last_value < 0) minute_last_value = minute_value;
                }
                else if (parameter == hour_parameter)
                {
                    if (last_azs_value > 0 || frame_number < 0 || frame_number >= 24) continue;
                    hour_value = frame_number;
                    if (hour_last_value < 0) hour_last_value = hour_value;
                }
                else if (parameter == day_parameter)
                {
                    // Days 1 to 31 pass here; impossible dates such as 31 February still fail
                    // later in GetTimeValue.
                    if (last_azs_value > 0 || frame_number < 1 || frame_number > 31) continue;
                    day_value = frame_number;
                    if (day_last_value < 0) day_last_value = day_value;
                }
                else if (parameter == month_parameter)
                {
                    if (last_azs_value > 0 || frame_number < 1 || frame_number > 12) continue;
                    month_value = frame_number;
                    if (month_last_value < 0) month_last_value = month_value;
                }
                else if (parameter == year_parameter)
                {
                    // Years 0 to 35 are accepted, giving 2000 to 2035 once GetTimeValue adds 2000.
                    if (last_azs_value > 0 || frame_number < 0 || frame_number > 35) continue;
                    year_value = frame_number;
                    if (year_last_value < 0)
                        year_last_value = year_value;
                }
                else
                {
                    // Any remaining parameter is a flight or tail number character, stored at that
                    // parameter's index in its character buffer.
                    var index = Array.IndexOf(flightNumberParams, parameter as Arinc717Parameter);
                    if (index >= 0)
                        flightNumber[index] = (Char)frame_number;
                    else
                    {
                        var ind = Array.IndexOf(tailNumberParams, parameter as Arinc717Parameter);
                        if (ind >= 0)
                            tailNumber[ind] = (Char)frame_number;
                    }
                }

                // Each position sum adds the latest values of both halves, and the first sum after
                // a reset also becomes the section's start position.
                if (parameter == latParameter)
                {
                    lat1 = lat_lsd + lat_msd;
                    if (float.IsNaN(lat))
                        lat = lat1;
                }
                else if (parameter == lonParameter)
                {
                    lon1 = lon_lsd + lon_msd;
                    if (float.IsNaN(lon))
                        lon = lon1;
                }
            }

            // With no inner break, the whole file from second 0 to DPC.MaxSeconds is one section.
            // It gets no WOW or length checks and is reported if its start and end clocks are
            // valid.
            if (breaks_count == 0)
            {
                var timeBegin = GetStartTime();
                var timeEnd   = GetEndTime();
                if (timeBegin != DateTime.MinValue && timeEnd != DateTime.MinValue)
                {
                    yield return new()
                    {
                        StartTimeSec = 0,
                        EndTimeSec   = (Single)DPC.MaxSeconds,
                        StartLat     = lat,
                        StartLon     = lon,
                        EndLat       = lat1,
                        EndLon       = lon1,
                        FlightNumber = new(flightNumber),
                        TailNumber   = new(tailNumber),
                        StartTimeUTC = timeBegin,
                        EndTimeUTC   = timeEnd
                    };
                }

                yield break;
            }

            // The last section is joined to the file's start only when the last counter value
            // directly precedes the first one, as in a recording that wrapped: first 700 and last
            // 699 give 1, and first 0 and last 4095 give -4095.
            var pos = first_frame_number - current_frame_number;
            if (pos != 1 && pos != -4095)
                yield break;

            // It must also show WOW 1 then 0, and WOW at the first break must have been 1.
            if (wow_start_value != 1 || wow_end_value != 0 || first_break_wow != 1)
                yield break;

            var last_time_utc = GetStartTime();
            if (last_time_utc != DateTime.MinValue && first_break_utc != DateTime.MinValue)
            {
                // StartTimeSec lies after EndTimeSec here, so the record is inverted and covers
                // the file's tail followed by its head, up to the first break.
                yield return new()
                {
                    StartTimeSec = dataTimeBegin,
                    EndTimeSec   = first_break_time,
                    StartLat     = lat,
                    StartLon     = lon,
                    EndLat       = first_break_lat,
                    EndLon       = first_break_lon,
                    FlightNumber = new(flightNumber),
                    TailNumber   = new(tailNumber),
                    StartTimeUTC = last_time_utc,
                    EndTimeUTC   = first_break_utc
                };
            }

            // Clears the clock and takeoff state at every section boundary. The WOW values, start
            // time and position are reset by the callers, because the two kinds of break set them
            // differently.
            void Reset()
            {
                day_last_value         = -1;
                day_value              = -1;
                month_value            = -1;
                month_last_value       = -1;
                year_value             = -1;
                year_last_value        = -1;
                hour_value             = -1;
                hour_last_value        = -1;
                minute_value           = -1;
                minute_last_value      = -1;
                second_value           = -1;
                second_last_value      = -1;
                takeoff_time           = default;
                landing_time           = default;
                last_break_frame_index = -1;
            }

            // Start time from the first clock readings since the last reset; MinValue if a needed
            // field is missing.
            DateTime GetStartTime() => GetTimeValue(year_last_value, month_last_value, day_last_value, hour_last_value, minute_last_value, second_last_value);

            // End time from the latest clock readings.
            DateTime GetEndTime() => GetTimeValue(year_value, month_value, day_value, hour_value, minute_value, second_value);
        }

        /// <summary>
        /// Yields the time spans in which the counter in FrameCounter steps by 1 or wraps from 4095
        /// to 0, skipping short runs between breaks.
        /// </summary>
        private static IEnumerable<Interval> GetTimeIntervals(Parameter FrameCounter)
        {
            var sequence          = FrameCounter.Values;
            var values            = sequence.RegistredValues;
            var start_index       = 1;
            var start_frame_index = (Int32)sequence.StartValue;
            var cycle_delta       = start_frame_index - (Int32)sequence.EndValue;
            // When the end value directly precedes the start value (start minus end is 1 or
            // -4095), the scan begins at the first non-normal step. The run at the start of the
            // data is then handled as the continuation of the run at the end.
            if (cycle_delta is 1 or -4095)
                for (var i = 1; i < values.Count; i++)
                {
                    var delta = (Int32)values[i].Value - (Int32)values[i - 1].Value;
                    if (delta != 1 && delta != -4095)
                    {
                        start_index = i;
                        break;
                    }
                }

            var interval_start = -1.0F;
            var last_break     = start_index;
            for (var i = start_index; i < values.Count; i++)
            {
                var delta = (Int32)values[i].Value - (Int32)values[i - 1].Value;
                if (delta is 1 or -4095)
                {
                    if (interval_start < 0)
                        interval_start = values[i - 1].Time;
                }
                else
                {
                    // A run is yielded only if more than three values have passed since the
                    // previous break, so short fragments between breaks are dropped.
                    if (i - last_break > 3)
                        yield return new Interval(interval_start, values[i - 1].Time);
                    last_break     = i;
                    interval_start = -1;
                }
            }

            if (start_frame_index == 1) yield break;

            // The open run at the end is completed only if the last step is exactly 1 and a run is
            // still open.
            if ((Int32)values[values.Count - 1].Value - (Int32)values[values.Count - 2].Value != 1 || interval_start < 0)
                yield break;

            yield return new Interval(interval_start, values[start_frame_index - 1].Time);
        }

        /// <summary>
        /// Cuts the frames of a found section into the file at DestFilePath.
        /// </summary>
        public static Task<FileInfo> CutToFileAsync(this ParametersContainer DPC,
                                                    FileLocationInfo Flight,
                                                    String DestFilePath,
                                                    IProgress<Double> Progress = null,
                                                    CancellationToken Cancel = default) =>
            DPC.CutToFileAsync(Flight.StartFrame, Flight.FramesCount, new FileInfo(DestFilePath), Progress, Cancel);

        /// <summary>
        /// Cuts the frames of a found section into DestFile.
        /// </summary>
        public static Task<FileInfo> CutToFileAsync(this ParametersContainer DPC,
                                                    FileLocationInfo Flight,
                                                    FileInfo DestFile,
                                                    IProgress<Double> Progress = null,
                                                    CancellationToken Cancel = default) =>
            DPC.CutToFileAsync(Flight.StartFrame, Flight.FramesCount, DestFile, Progress, Cancel);


        /// <summary>
        /// Cuts FramesCount frames, starting at StartFrame, into the file at DestFilePath.
        /// </summary>
        public static Task<FileInfo> CutToFileAsync(this ParametersContainer DPC,
                                                    Int32 StartFrame,
                                                    Int32 FramesCount,
                                                    String DestFilePath,
                                                    IProgress<Double> Progress = null,
                                                    CancellationToken Cancel = default) =>
            DPC.CutToFileAsync(StartFrame, FramesCount, new FileInfo(DestFilePath), Progress, Cancel);

        /// <summary>
        /// Copies raw subframes from the container's data file to DestFile and returns DestFile.
        /// Positions are counted in subframes of WordsInSubframe two-byte words. A negative
        /// FramesCount, as from an inverted section, becomes a copy that runs to the end of the
        /// file and continues from its start.
        /// </summary>
        public static async Task<FileInfo> CutToFileAsync(this ParametersContainer DPC,
                                                          Int32 StartFrame,
                                                          Int32 FramesCount,
                                                          FileInfo DestFile,
                                                          IProgress<Double> Progress = null,
                                                          CancellationToken Cancel = default)
        {
            var SourceFile = DPC.DataFile;
            if (SourceFile is null) throw new InvalidOperationException("Фай данных не загружен в контейнер");

            using var file   = SourceFile.OpenRead();
            // Example: with 256 words per subframe, a subframe is 512 bytes, so frame 100 starts
            // at byte 51200.
            var       start  = DPC.WordsInSubframe * 2 * StartFrame;
            if (file.Seek(start, SeekOrigin.Begin) != start) throw new InvalidOperationException($"Невозможно в файле данных полёта найти положение {start}");
            // Creates the target folder if it is missing; DirectoryInfo.Create does nothing when
            // the folder exists.
            DestFile.Directory.Create();
            using var dest         = DestFile.Create();
            var       buffer_size  = DPC.WordsInSubframe * 2;
            var       copy_length  = FramesCount * buffer_size;
            // For a negative count, the length becomes the file length minus the byte span. A
            // 1000-frame file with StartFrame 900 and FramesCount -800 copies 200 frames: 100 from
            // frame 900 to the end, then 100 from the start.
            if (copy_length < 0) copy_length = (Int32)(file.Length + copy_length);
            var       tail_length  = file.Length - file.Position;
            var       buffer       = new Byte[buffer_size];
            // If the copy fits before the end of the file it is done in one pass; otherwise the
            // tail is copied first and the rest from the file's start.
            if (tail_length > copy_length)
                await file.CopyToAsync(dest, buffer, copy_length, Progress, Cancel).ConfigureAwait(false);
            else
            {
                await file.CopyToAsync(dest, buffer, tail_length, Progress, Cancel).ConfigureAwait(false);
                file.Seek(0, SeekOrigin.Begin);
                await file.CopyToAsync(dest, buffer, copy_length - tail_length, Progress, Cancel).ConfigureAwait(false);
            }
            return DestFile;
        }
        /// <summary>
        /// Reads the clock parameters and counter 412 once. Returns the first and the latest valid
        /// counter values with clocks built from the first and the latest valid readings, plus the
        /// data time of the last value read. If any first reading is missing, every member of the
        /// result is left at its default.
        /// </summary>
        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public static ((Int32 Milliseconds, DateTime Value) DateTime, (Int32 Milliseconds, DateTime Value, Single Sec) Result) GetFrameCounterInfo(this ParametersContainer dpc)
        {
            var Day_p       = (Arinc717Parameter)dpc[284];
            var Month_p     = (Arinc717Parameter)dpc[829];
            var Year_p      = (Arinc717Parameter)dpc[830];
            var Hour_p      = (Arinc717Parameter)dpc[280];
            var Minute_p    = (Arinc717Parameter)dpc[281];
            var Second_p    = (Arinc717Parameter)dpc[282];
            var Frame_Index = (Arinc717Parameter)dpc[412];

            // The first_* variables keep the first in-range reading of each field and the plain
            // names keep the latest; -1 means not read.
            var first_day    = -1;
            var day          = -1;
            var month        = -1;
            var first_month  = -1;
            var year         = -1;
            var first_year   = -1;
            var hour         = -1;
            var first_hour   = -1;
            var minute       = -1;
            var first_minute = -1;
            var second       = -1;
            var first_second = -1;
            var last_ms      = -1;
            var first_ms     = -1;
            var DataTime     = -1.0F;

            foreach (var (p, (time, value)) in dpc.EnumValuesAll(Day_p, Month_p, Year_p, Hour_p, Minute_p, Second_p, Frame_Index))
            {
                // DataTime ends as the time of the last value of any of these parameters, not only
                // the counter.
                DataTime = time;
                var intValue = (Int32)value;
                if (p == Frame_Index)
                {
                    // Counter values from 0 through 4096 are accepted.
                    if (intValue >= 0 && intValue <= 4096)
                    {
                        last_ms = intValue;
                        if (first_ms < 0) first_ms = intValue;
                    }
                }
                else if (p == Second_p)
                {
                    if (intValue >= 0 && intValue < 60)
                    {
                        second = intValue;
                        if (first_second < 0) first_second = intValue;
                    }
                }
                else if (p == Minute_p)
                {
                    if (intValue >= 0 && intValue < 60)
                    {
                        minute = intValue;
                        if (first_minute < 0) first_minute = intValue;
                    }
                }
                else if (p == Hour_p)
                {
                    if (intValue >= 0 && intValue < 24)
                    {
                        hour = intValue;
                        if (first_hour < 0) first_hour = intValue;
                    }
                }
                else if (p == Day_p)
                {
                    if (intValue >= 1 && intValue <= 31)
                    {
                        day = intValue;
                        if (first_day < 0) first_day = intValue;
                    }
                }
                else if (p == Month_p)
                {
                    if (intValue >= 1 && intValue <= 12)
                    {
                        month = intValue;
                        if (first_month < 0) first_month = intValue;
                    }
                }
                else if (p == Year_p && intValue >= 0 && intValue <= 35)
                {
                    year = intValue;
                    if (first_year < 0) first_year = intValue;
                }
            }

            if (first_year < 0 || first_month < 0 || first_day < 0 || first_hour < 0 || first_minute < 0 || first_second < 0 || first_ms < 0) return default;

            DateTime DateTime_min, DateTime_max;
            // Once every first reading exists, each latest field also holds an in-range value,
            // because both are set together. Only impossible dates, such as 30 February, make
            // these fall back to MinValue.
            try
            {
                DateTime_min = new DateTime(first_year + 2000, first_month, first_day, first_hour, first_minute, first_second);
            }
            catch (ArgumentOutOfRangeException)
            {
                DateTime_min = System.DateTime.MinValue;
            }

            try
            {
                DateTime_max = new DateTime(year + 2000, month, day, hour, minute, second);
            }
            catch (ArgumentOutOfRangeException)
            {
                DateTime_max = System.DateTime.MinValue;
            }

            // The Milliseconds members carry the counter values.
            return ((first_ms, DateTime_min), (last_ms, DateTime_max, DataTime));
        }
    }
}
