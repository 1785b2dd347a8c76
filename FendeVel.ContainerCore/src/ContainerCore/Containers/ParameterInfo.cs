/*
 * Flattens a Parameter and its group into a value snapshot. Each Russian and English text pair
 * goes into a LocalStr, and the recorded values are summarised in ValuesInfo as counts plus
 * minimum, maximum, first and last time/value points.
 */
using System;

namespace FendeVel.ContainerCore.Containers
{
    internal struct ParameterInfo
    {
        public Int32 Id { get; set; }
        public LocalStr Name { get; set; }
        public LocalStr Description { get; set; }
        public Int32 GroupId { get; set; }
        public LocalStr Group { get; set; }
        public Double Frequency { get; set; }
        public Double TimeStep { get; set; }
        public LocalStr PhUnit { get; set; }
        public ValuesInfo Values { get; set; }

        /// <summary>
        /// All fields are filled once here from strings and numbers, so later changes to the
        /// parameter do not reach this snapshot.
        /// </summary>
        public ParameterInfo(Parameter parameter, ParameterGroup ParameterGroup)
        {
            Id = parameter.ID;
            Name = new LocalStr(parameter.NameRus, parameter.NameEng);
            // Each slot takes the comment in its own language.
            Description = new LocalStr(parameter.CommentRus, parameter.CommentEng);
            GroupId = parameter.GroupID;
            // A null group leaves Group as default, so both its Ru and En are null rather than
            // empty strings.
            Group = ParameterGroup != null ? new LocalStr(ParameterGroup.NameRus, ParameterGroup.NameEng) : default;
            Frequency = parameter.Frequency;
            TimeStep = parameter.TimeStep;
            PhUnit = new LocalStr(parameter.PhUnitRus, parameter.PhUnitEng);
            Values = new ValuesInfo(parameter.Values);
        }

        public struct LocalStr
        {
            public String Ru { get; set; }
            public String En { get; set; }

            public LocalStr(String Ru, String En)
            {
                this.Ru = Ru;
                this.En = En;
            }
        }

        public struct ValuesInfo
        {
            public Int32 ValuesCount { get; set; }
            public int RegistredValuesCount { get; set; }
            public Double RegistrationCompressionLevel { get; set; }
            public ValueInfo Minimum { get; set; }
            public ValueInfo Maximum { get; set; }
            public ValueInfo Start { get; set; }
            public ValueInfo End { get; set; }

            public ValuesInfo(RegistrationSequence Values)
            {
                ValuesCount = Values.IndexesCount;
                RegistredValuesCount = Values.RegistredValues.Count;
                // The count is cast to Double so the division is not truncated: 250 registered
                // values out of 1000 give 0.25. With ValuesCount zero the result is NaN or
                // infinity rather than an exception.
                RegistrationCompressionLevel = (Double)RegistredValuesCount / ValuesCount;
                Minimum = new ValueInfo(Values.MinValueTime, Values.MinValue);
                Maximum = new ValueInfo(Values.MaxValueTime, Values.MaxValue);
                Start = new ValueInfo(Values.StartTime, Values.StartValue);
                End = new ValueInfo(Values.EndTime, Values.EndValue);
            }

            public struct ValueInfo
            {
                public Double Time { get; set; }
                public Double Value { get; set; }

                public ValueInfo(Double Time, Double Value)
                {
                    this.Time = Time;
                    this.Value = Value;
                }

                /// <summary>
                /// Narrows both values to Single, so digits beyond float precision are lost; for
                /// example, a time of 123456789.0 becomes 123456792.
                /// </summary>
                public void Deconstruct(out float time, out float value)
                {
                    time = (Single)Time;
                    value = (Single)Value;
                }
            }
        }
    }
}
