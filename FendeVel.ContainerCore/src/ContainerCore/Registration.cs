using System.Runtime.InteropServices;

namespace FendeVel.ContainerCore
{
    /// <summary>
    /// One registered value of a parameter: 8 bytes, {float Time, float Value}, the record layout
    /// of the zip archive's .data files and of RegistrationSequence.SaveTo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public readonly struct Registration : IEquatable<Registration>
    {
        public static readonly Registration NaN = new Registration(float.NaN, float.NaN);

        /// <summary>Время регистрации, с</summary>
        public readonly float Time;

        /// <summary>Значение</summary>
        public readonly float Value;

        public Registration(double Time, double Value)
        {
            this.Time = (float)Time;
            this.Value = (float)Value;
        }

        public void Deconstruct(out float time, out float value)
        {
            time = Time;
            value = Value;
        }

        public static implicit operator double(Registration r) => r.Value;

        public bool Equals(Registration other) => Time.Equals(other.Time) && Value.Equals(other.Value);

        public override bool Equals(object obj) => obj is Registration r && Equals(r);

        public override int GetHashCode() => HashCode.Combine(Time, Value);

        public override string ToString() => $"{Time}:{Value}";
    }
}
