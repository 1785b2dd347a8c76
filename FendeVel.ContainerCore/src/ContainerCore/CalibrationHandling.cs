/*
 * Evaluates a polynomial on a raw reading, with coefficients ordered from the constant term
 * upward; Clone passes them through CloneObject into a new instance.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Linq;

namespace FendeVel.ContainerCore
{
    public class CalibrationHandling : PostHandling
    {
        private readonly double[] Coefficients;

        public CalibrationHandling(params double[] coeffs)
        {
            Coefficients = coeffs;
        }

#pragma warning disable LZ103

        /// <summary>
        /// Coefficients {1, 2, 3} at input 2 give 1 + 4 + 12 = 17; an empty array gives 0.
        /// </summary>
        public override double Handle(double input) => Coefficients.Select((c, i) => c * Math.Pow(input, i)).Sum();
#pragma warning restore LZ103

        public override object Clone() => new CalibrationHandling(Coefficients.CloneObject());
    }
}
