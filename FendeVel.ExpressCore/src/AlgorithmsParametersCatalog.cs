/*
 * Resolves a fixed set of recorded flight parameters from a ParametersContainer by a text mark and
 * a numeric ID. Each result is kept both in its own field and in one list that is exposed
 * read-only. The constructor sends every lookup through AddParameter, which sets the field and
 * appends to the list in one step, so the list order is the call order. Flight and tail numbers
 * are stored one character per parameter, and GetFlightNumber and GetTailNumber read those
 * parameters at a time index and build an ASCII string from them. Dispose empties and drops the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using MathCore.Annotations;
using static System.Runtime.CompilerServices.MethodImplOptions;
using FendeVel.ContainerCore;

namespace FendeVel.ExpressCore
{
    public class AlgorithmsParametersCatalog : IDisposable
    {
        /// <summary>
        /// Only these first eight fields carry the NotNull annotation. The attribute is not checked
        /// at run time, so the constructor stores whatever GetParameterByMark returns for every
        /// field.
        /// </summary>
        [NotNull] public readonly Parameter Gear_not_Down;
        [NotNull] public readonly Parameter Nose_Gear_WOW;
        [NotNull] public readonly Parameter Left_Gear_WOW;
        [NotNull] public readonly Parameter Right_Gear_WOW;
        [NotNull] public readonly Parameter Gear_Handle_Up;
        [NotNull] public readonly Parameter Gear_Handle_Down;
        [NotNull] public readonly Parameter N1_Eng_L;
        [NotNull] public readonly Parameter N1_Eng_R;
        public readonly Parameter N2_Eng_L;
        public readonly Parameter Eng_L_Fail;
        public readonly Parameter Eng_R_Fail;
        public readonly Parameter ENG1_TR_DEPLOYED;
        public readonly Parameter ENG2_TR_DEPLOYED;
        public readonly Parameter N2_Eng_R;
        public readonly Parameter Fuel_Consumption_Eng_L;
        public readonly Parameter Fuel_Consumption_Eng_R;
        public readonly Parameter Throttle_Pos_L;
        public readonly Parameter Throttle_Pos_R;
        public readonly Parameter Fuel_Quantity;
        public readonly Parameter Left_Engine_SOV_Closed;
        public readonly Parameter Right_Engine_SOV_Closed;
        public readonly Parameter Elevator_Position_L;
        public readonly Parameter Stabilizer_Position_L;
        public readonly Parameter Slat_Position_L;
        public readonly Parameter Slat_Position_R;
        public readonly Parameter Flap_Position_L;
        public readonly Parameter Flap_Position_R;
        public readonly Parameter LH_Side_Stick_Pitch_Command;
        public readonly Parameter LH_Side_Stick_Roll_Command;
        public readonly Parameter RH_Side_Stick_Pitch_Command;
        public readonly Parameter RH_Side_Stick_Roll_Command;
        public readonly Parameter Slat_or_Flap_Lever_Position;
        public readonly Parameter Selected_Baro_Pressure_L;
        public readonly Parameter Hbaro_L;
        public readonly Parameter Vi_L;
        public readonly Parameter Vi_R;
        public readonly Parameter Total_Air_Temperature;
        public readonly Parameter Angle_of_Attack_L;
        public readonly Parameter Heading_Selection;		
		public readonly Parameter Heading;
        public readonly Parameter ny;
        public readonly Parameter Pitch_Angle;
        public readonly Parameter Roll_Angle;
		public readonly Parameter nx, nz;
        public readonly Parameter Wind_Speed;
        public readonly Parameter Wind_Direction;
        public readonly Parameter GroundSpeed;
        public readonly Parameter Gross_Weight;
        public readonly Parameter Flight_Path_Angle;
		public readonly Parameter UTC_Hours;
        public readonly Parameter UTC_Minutes;
        public readonly Parameter UTC_Seconds;
        public readonly Parameter Date_Day;
        public readonly Parameter Date_Month;
        public readonly Parameter Date_Year;
        public readonly Parameter Radio_Altitude_1;
        public readonly Parameter Radio_Altitude_2;
        public readonly Parameter Latitude;
        public readonly Parameter Longitude;
        /// <summary>
        /// These four fields are not readonly, so other code can replace them after construction.
        /// The list behind Parameters keeps the instance resolved in the constructor and is not
        /// updated when a field is reassigned.
        /// </summary>
        public Parameter LatitudeSmooth;
        public Parameter LongitudeSmooth;
        public Parameter LatitudeFiltred;
        public Parameter LongitudeFiltred;
        public readonly Parameter Frame_Counter;
        public readonly Parameter G_Aircraft_from_Attributes;
        public readonly Parameter Static_Pressure;
        public readonly Parameter QPR;
        public readonly Parameter Mach;
        public readonly Parameter Ambient_Temperature;
        public readonly Parameter Xt;
        public readonly Parameter Hr1_filtred;
        public readonly Parameter V2;
        public readonly Parameter Localizer_1_Deviation;
        public readonly Parameter Localizer_2_Deviation;
        public readonly Parameter Glideslope_1_Deviation;
        public readonly Parameter Glideslope_2_Deviation;
        public readonly Parameter Localizer_Deviation;
        public readonly Parameter Glideslope_Deviation;
        public readonly Parameter Go_around_mode_engaged;
        public readonly Parameter FlightPhase;
        public readonly Parameter Vy;
        public readonly Parameter ADC_Disagree_12;
        public readonly Parameter ADC_Disagree_23;
        public readonly Parameter ADC_Disagree_13;
        public readonly Parameter CAS_1;
        public readonly Parameter CAS_2;
        public readonly Parameter CAS_3;
        public readonly Parameter Ang_Nwhl;
        public readonly Parameter AP;
        public readonly Parameter Hgeometric;

        /// <summary>
        /// Each parameter holds one character of an identifier: eight for the flight number and
        /// nine for the tail number. The numeric suffix gives the character position.
        /// </summary>
        public readonly Parameter Flight_Num1, Flight_Num2, Flight_Num3, Flight_Num4, Flight_Num5, Flight_Num6, Flight_Num7, Flight_Num8;
        public readonly Parameter Tail_Num1, Tail_Num2, Tail_Num3, Tail_Num4, Tail_Num5, Tail_Num6, Tail_Num7, Tail_Num8, Tail_Num9;

        /// <summary>
        /// A new array is built on every access. Its element order is the character order GetString
        /// uses, so reordering it scrambles the flight number.
        /// </summary>
        public Parameter[] FlightNumberParameters => new[]
        {
            Flight_Num1, Flight_Num2, Flight_Num3, Flight_Num4, Flight_Num5, Flight_Num6, Flight_Num7, Flight_Num8
        };

        /// <summary>
        /// Same as FlightNumberParameters but with nine positions. A new array is allocated on each
        /// read.
        /// </summary>
        public Parameter[] TailNumberParameters => new[]
        {
            Tail_Num1, Tail_Num2, Tail_Num3, Tail_Num4, Tail_Num5, Tail_Num6, Tail_Num7, Tail_Num8, Tail_Num9
        };

        /// <summary>
        /// Overwrites the given array in place and returns that same array. Every byte at or below
        /// 47 or at or above 123 becomes 32, a space. For example {0, 65, 66, 49, 255} becomes {32,
        /// 65, 66, 49, 32}.
        /// </summary>
        private static Byte[] ClearNonAlphabetChars(Byte[] chars)
        {
            for (var i = 0; i < chars.Length; i++)
            {
                var ch = chars[i];
                // The kept range, 48 to 122, covers digits and both letter cases. It also keeps
                // the symbols in between, such as ':', '@', '[' and '_', so those can still appear
                // in the result.
                if (ch <= 47 || ch >= 123)
                    chars[i] = 32;
            }
            return chars;
        }

        /// <summary>
        /// Builds one byte per parameter from its value at Time, maps out-of-range bytes to spaces
        /// and decodes as ASCII. For example, values 65, 66, 49 and 0 give "AB1 ", which trims to
        /// "AB1".
        /// </summary>
        private static string GetString(Int32 Time, params Parameter[] parameters)
        {
            var bytes = new Byte[parameters.Length];
            for (var i = 0; i < bytes.Length; i++)
            {
                var parameter = parameters[i];
                // A single empty-placeholder parameter anywhere in the sequence makes the whole
                // result null. This holds even when earlier positions were already filled.
                if (parameter == ParametersContainer.EmptyParameter)
                    return null;
                // Reading is refused rather than falling back to default values. The parameter's
                // data must have been loaded before either number getter is called, or an
                // InvalidOperationException naming its ID and name is thrown.
                if (!parameter.WasAlreadyRead)
                    throw new InvalidOperationException($"Данные параметра [id:{parameter.ID}]\"{parameter.Name}\" не были загружены из файла");
                // The value at Time is cast to Byte, so each parameter contributes exactly one
                // character code.
                bytes[i] = (Byte) parameter[Time];
            }
            // Trim removes the leading and trailing spaces produced by ClearNonAlphabetChars, so
            // padding characters disappear. Spaces between characters remain.
            return System.Text.Encoding.ASCII.GetString(ClearNonAlphabetChars(bytes)).Trim();
        }

        public string GetFlightNumber(Int32 Time) => GetString(Time, FlightNumberParameters);

        public string GetTailNumber(Int32 Time) => GetString(Time, TailNumberParameters);

        /// <summary>
        /// Wraps the list on each access. After Dispose the list is null, so this property can only
        /// be used before disposal.
        /// </summary>
        [NotNull, ItemNotNull] public IEnumerable<Parameter> Parameters => _Parameters.AsReadOnly();

        /// <summary>
        /// The constructor makes 108 AddParameter calls, so the list grows once past this initial
        /// capacity.
        /// </summary>
        private List<Parameter> _Parameters = new List<Parameter>(100);

        /// <summary>
        /// Every field is assigned through AddParameter in the order below, which is also the
        /// enumeration order of Parameters. A null container is rejected before any lookup happens.
        /// </summary>
        public AlgorithmsParametersCatalog([NotNull] ParametersContainer Container)
        {
            if (Container is null)
                throw new ArgumentNullException(nameof(Container));

            // AP is registered second although its ID is larger than the IDs that follow. Code
            // that depends on list positions must follow this call order, not ID order.
            AddParameter(Container, out Gear_not_Down, "Gear_not_Down", 1);
            AddParameter(Container, out AP, "AP", 199);
            AddParameter(Container, out Nose_Gear_WOW, "Nose_Gear_WOW", 3);
            AddParameter(Container, out Left_Gear_WOW, "Left_Gear_WOW", 4);
            AddParameter(Container, out Right_Gear_WOW, "Right_Gear_WOW", 5);
            AddParameter(Container, out Gear_Handle_Up, "Gear_Handle_Up", 6);
            AddParameter(Container, out Gear_Handle_Down, "Gear_Handle_Down", 7);
            AddParameter(Container, out Ang_Nwhl, "Ang_Nwhl", 11);
            AddParameter(Container, out N1_Eng_L, "N1_Eng_L", 59);
            AddParameter(Container, out N1_Eng_R, "N1_Eng_R", 60);
            AddParameter(Container, out N2_Eng_L, "N2_Eng_L", 63);
            AddParameter(Container, out N2_Eng_R, "N2_Eng_R", 64);
            AddParameter(Container, out Eng_L_Fail, "Eng_L_Fail", 87);
            AddParameter(Container, out Eng_R_Fail, "Eng_R_Fail", 88);
            AddParameter(Container, out Fuel_Consumption_Eng_L, "Fuel_Consumption_Eng_L", 71);
            AddParameter(Container, out Fuel_Consumption_Eng_R, "Fuel_Consumption_Eng_R", 72);
            AddParameter(Container, out Throttle_Pos_L, "Throttle_Pos_L", 89);
            AddParameter(Container, out Throttle_Pos_R, "Throttle_Pos_R", 90);
            AddParameter(Container, out Fuel_Quantity, "Fuel_Quantity", 113);
            AddParameter(Container, out Left_Engine_SOV_Closed, "Left_Engine_SOV_Closed", 115);
            AddParameter(Container, out Right_Engine_SOV_Closed, "Right_Engine_SOV_Closed", 116);
            AddParameter(Container, out Elevator_Position_L, "Elevator_Position_L", 119);
            AddParameter(Container, out Stabilizer_Position_L, "Stabilizer_Position_L", 121);
            AddParameter(Container, out Slat_Position_L, "Slat_Position_L", 147);
            AddParameter(Container, out Slat_Position_R, "Slat_Position_R", 148);
            AddParameter(Container, out Flap_Position_L, "Flap_Position_L", 149);
            AddParameter(Container, out Flap_Position_R, "Flap_Position_R", 150);
            // The mark passed to the container is not always the field name. Here and for
            // GroundSpeed, Hgeometric and Go_around_mode_engaged, the container sees "SS_…",
            // "Groundspeed", "H_Geometric" and "Go_around". A search by field name will not find
            // these marks.
            AddParameter(Container, out LH_Side_Stick_Pitch_Command, "SS_Pitch_Pos_L", 151);
            AddParameter(Container, out LH_Side_Stick_Roll_Command, "SS_Roll_Pos_L", 152);
            AddParameter(Container, out RH_Side_Stick_Pitch_Command, "SS_Pitch_Pos_R", 153);
            AddParameter(Container, out RH_Side_Stick_Roll_Command, "SS_Roll_Pos_R", 154);
            AddParameter(Container, out Slat_or_Flap_Lever_Position, "Slat_or_Flap_Lever_Position", 156);
            AddParameter(Container, out Selected_Baro_Pressure_L, "Selected_Baro_Pressure_L", 250);
            AddParameter(Container, out Hbaro_L, "Hbaro_L", 257);
            AddParameter(Container, out Vi_L, "Vi_L", 259);
            AddParameter(Container, out Vi_R, "Vi_R", 260);
            AddParameter(Container, out Total_Air_Temperature, "Total_Air_Temperature", 261);
            AddParameter(Container, out Angle_of_Attack_L, "Angle_of_Attack_L", 262);
            AddParameter(Container, out Heading_Selection, "Heading_Selection", 266);
            AddParameter(Container, out Heading, "Heading", 267);
            AddParameter(Container, out ny, "ny", 268);
            AddParameter(Container, out Pitch_Angle, "Pitch_Angle", 269);
            AddParameter(Container, out Roll_Angle, "Roll_Angle", 270);
            AddParameter(Container, out nx, "nx", 271);
            AddParameter(Container, out nz, "nz", 272);
            AddParameter(Container, out Wind_Speed, "Wind_Speed", 277);
            AddParameter(Container, out Wind_Direction, "Wind_Direction", 278);
            AddParameter(Container, out GroundSpeed, "Groundspeed", 279);
            AddParameter(Container, out UTC_Hours, "UTC_Hours", 280);
            AddParameter(Container, out UTC_Minutes, "UTC_Minutes", 281);
            AddParameter(Container, out UTC_Seconds, "UTC_Seconds", 282);
            AddParameter(Container, out Date_Day, "Date_Day", 284);
            AddParameter(Container, out Date_Month, "Date_Month", 829);
            AddParameter(Container, out Date_Year, "Date_Year", 830);
            AddParameter(Container, out Radio_Altitude_1, "Radio_Altitude_1", 359);
            AddParameter(Container, out Radio_Altitude_2, "Radio_Altitude_2", 360);
            AddParameter(Container, out Latitude, "Latitude", 399);
            AddParameter(Container, out Longitude, "Longitude", 400);
            // These four non-readonly fields are resolved the same way as the readonly ones. Only
            // the instance fetched here enters the list.
            AddParameter(Container, out LatitudeSmooth, "LatitudeSmooth", 9016);
            AddParameter(Container, out LongitudeSmooth, "LongitudeSmooth", 9017);
            AddParameter(Container, out LatitudeFiltred, "LatitudeFiltred", 9018);
            AddParameter(Container, out LongitudeFiltred, "LongitudeFiltred", 9019);
            AddParameter(Container, out Frame_Counter, "Frame_Counter", 412);
            AddParameter(Container, out Gross_Weight, "Gross_Weight", 456);
            AddParameter(Container, out Flight_Path_Angle, "Flight_Path_Angle", 457);
            AddParameter(Container, out G_Aircraft_from_Attributes, "G_Aircraft_from_Attributes", 500);
            AddParameter(Container, out Static_Pressure, "Static_Pressure", 501);
            AddParameter(Container, out QPR, "QPR", 502);
            AddParameter(Container, out Mach, "Mach", 503);
            AddParameter(Container, out Ambient_Temperature, "Ambient_Temperature", 504);
            AddParameter(Container, out Xt, "Xt", 506);
            // Hr1_filtred uses exactly the same mark and ID as Radio_Altitude_1. Parameters
            // therefore holds two entries from the identical lookup.
            AddParameter(Container, out Hr1_filtred, "Radio_Altitude_1", 359);
            AddParameter(Container, out Hgeometric, "H_Geometric", 0);
            AddParameter(Container, out V2, "V2", 9219);
            AddParameter(Container, out Localizer_1_Deviation, "Localizer_1_Deviation", 285);
            AddParameter(Container, out Localizer_2_Deviation, "Localizer_2_Deviation", 286);
            AddParameter(Container, out Glideslope_1_Deviation, "Glideslope_1_Deviation", 287);
            AddParameter(Container, out Glideslope_2_Deviation, "Glideslope_2_Deviation", 288);
            AddParameter(Container, out Localizer_Deviation, "Localizer_Deviation", 9220);
            AddParameter(Container, out Glideslope_Deviation, "Glideslope_Deviation", 9221);
            AddParameter(Container, out Flight_Num1, "Flight_Num1", 521);
            AddParameter(Container, out Flight_Num2, "Flight_Num2", 522);
            AddParameter(Container, out Flight_Num3, "Flight_Num3", 523);
            AddParameter(Container, out Flight_Num4, "Flight_Num4", 524);
            AddParameter(Container, out Flight_Num5, "Flight_Num5", 525);
            AddParameter(Container, out Flight_Num6, "Flight_Num6", 526);
            AddParameter(Container, out Flight_Num7, "Flight_Num7", 527);
            AddParameter(Container, out Flight_Num8, "Flight_Num8", 528);
            AddParameter(Container, out Tail_Num1, "Tail_Num1", 1860);
            AddParameter(Container, out Tail_Num2, "Tail_Num2", 1861);
            AddParameter(Container, out Tail_Num3, "Tail_Num3", 1862);
            AddParameter(Container, out Tail_Num4, "Tail_Num4", 1863);
            AddParameter(Container, out Tail_Num5, "Tail_Num5", 1864);
            AddParameter(Container, out Tail_Num6, "Tail_Num6", 1865);
            AddParameter(Container, out Tail_Num7, "Tail_Num7", 1866);
            AddParameter(Container, out Tail_Num8, "Tail_Num8", 1867);
            AddParameter(Container, out Tail_Num9, "Tail_Num9", 1868);
            AddParameter(Container, out Go_around_mode_engaged, "Go_around", 224);
            AddParameter(Container, out FlightPhase, "FlightPhase", 1783);
            AddParameter(Container, out ADC_Disagree_12, "ADC_Disagree_12", 1059);
            AddParameter(Container, out ADC_Disagree_23, "ADC_Disagree_23", 1060);
            AddParameter(Container, out ADC_Disagree_13, "ADC_Disagree_13", 1061);
            AddParameter(Container, out CAS_1, "CAS_1", 3014);
            AddParameter(Container, out CAS_2, "CAS_2", 3015);
            AddParameter(Container, out CAS_3, "CAS_3", 3016);
            AddParameter(Container, out ENG1_TR_DEPLOYED, "ENG1_TR_DEPLOYED", 0);
            AddParameter(Container, out ENG2_TR_DEPLOYED, "ENG2_TR_DEPLOYED", 0);
            AddParameter(Container, out Vy, "Vy", 9225);
        }

        /// <summary>
        /// Assigning inside the Add call makes the field and the list entry the same reference. A
        /// readonly field may be passed as out only from within the constructor, so for readonly
        /// fields this helper can only be called there.
        /// </summary>
        [MethodImpl(AggressiveInlining)]
        private void AddParameter([NotNull] ParametersContainer container, [NotNull] out Parameter param, [NotNull] String mark, Int32 ID) => _Parameters.Add(param = container.GetParameterByMark(mark, ID));

        /// <summary>
        /// Set once Dispose has run, so repeated calls leave the object unchanged.
        /// </summary>
        private bool _Disposed;
        public void Dispose()
        {
            // A second Dispose returns here before touching the list, which would already be null.
            if (_Disposed) return;
            _Parameters.Clear();
            // From here on, Parameters throws when read, because AsReadOnly is called on a null
            // list. The fields themselves are left as they were by this step.
            _Parameters = null;
            var parameter_type = typeof(Parameter);
            foreach (var property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => parameter_type.IsAssignableFrom(p.PropertyType)))
                property.SetValue(this, null);
            _Disposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
