/*
 * Reports whether a parameter's values vary: false when there are no values, and true if any value
 * differs from the start value.
 */
using System.Linq;

namespace FendeVel.ContainerCore
{
    public static class ParameterExtension
    {
        public static bool MethodParameterWasChanged(this Parameter param)
        {
            var values = param.Values;
            if (values.ValuesCount == 0) return false;
            var first_value = values.StartValue;
            return values.Any(v => v.Value != first_value);
        }
    }
}
