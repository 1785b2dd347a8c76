/*
 * Declares a cloneable per-reading transform, shallow-copied by default, and a decoder for three
 * packed BCD digits.
 */
using System;

namespace FendeVel.ContainerCore
{
    public abstract class PostHandling :ICloneable
    {
        public abstract double Handle(double input);

        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class BCDHandling : PostHandling
    {
        public override double Handle(double input)
        {
            // Truncates to int; 0x123 (291) decodes to 123, and bits above the low twelve are
            // dropped.
            int x = (int)input;
            int dig1 = x & 0xF;
            int dig10 = (x & 0xF0) >> 0x4;
            int dig100 = (x & 0xF00) >> 0x8;
            return dig100 * 100 + dig10 * 10 + dig1;
        }
    }
}
