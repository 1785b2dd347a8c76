/*
 * Binding converter that passes on only the parameter groups with at least one parameter, so empty
 * groups are hidden; input that is not a sequence of groups yields null.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

using FendeVel.ContainerCore;
using FendeVel.Utilities.Converters;

namespace FendeVel.Export.Converters;

[ValueConversion(typeof(IEnumerable<ParameterGroup>), typeof(IEnumerable<ParameterGroup>))]
[MarkupExtensionReturnType(typeof(ParameterGroupWithParameters))]
public class ParameterGroupWithParameters : ValueConverter
{
    public override object Convert(object v, Type t, object p, CultureInfo c)
    {
        if (!(v is IEnumerable<ParameterGroup> GroupS))
        {
            return null;
        }

        return GroupS.Where(g =>g.Parameters.Any());


    }

    /// <summary>
    /// Conversion is one-way only; converting back throws.
    /// </summary>
    public override object ConvertBack(object v, Type t, object p, CultureInfo c) => throw new NotSupportedException();
}
