/*
 * Carries a request for a parameter's value, identified by its name and by its name in an
 * algorithm, optionally at a given time. A handler answers by setting Value.
 */
using System;

namespace FendeVel.ContainerCore.Parameters
{
    public class ParameterValueRequestEventArgs : EventArgs
    {
        public String ParameterName { get;  }
        public String AlgorithmParameterName { get; }
        public Double Time { get; }
        /// <summary>
        /// Value and Time both start as NaN, marking that no answer or no time was given.
        /// </summary>
        public Double Value { get; set; } = Double.NaN;

        public ParameterValueRequestEventArgs(String ParameterName, String AlgorithmParameterName)
        {
            this.ParameterName = ParameterName;
            this.AlgorithmParameterName = AlgorithmParameterName;
            Time = Double.NaN;
        }

        public ParameterValueRequestEventArgs(String ParameterName, String AlgorithmParameterName, Double Time)
        {
            this.ParameterName = ParameterName;
            this.AlgorithmParameterName = AlgorithmParameterName;
            this.Time = Time;
        }
    }
}
