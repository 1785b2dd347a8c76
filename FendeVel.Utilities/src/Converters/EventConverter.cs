using System.Globalization;
using System.Windows.Data;

namespace FendeVel.Utilities.Converters;

public class ConverterEventArgs : EventArgs
{
    public object Value { get; }
    public Type TargetType { get; }
    public object Parameter { get; }
    public CultureInfo Culture { get; }

    /// <summary>The handler's result; left unset, the target keeps its value.</summary>
    public object ConvertedValue { get; set; } = Binding.DoNothing;

    public ConverterEventArgs(object Value, Type TargetType, object Parameter, CultureInfo Culture)
    {
        this.Value = Value;
        this.TargetType = TargetType;
        this.Parameter = Parameter;
        this.Culture = Culture;
    }
}

/// <summary>
/// A converter whose work is done by a handler in code-behind:
/// &lt;fv:EventConverter x:Key="..." Converting="ProgressStateConverter"/&gt;.
/// </summary>
public class EventConverter : ValueConverter
{
    public event EventHandler<ConverterEventArgs> Converting;

    public override object Convert(object v, Type t, object p, CultureInfo c)
    {
        var args = new ConverterEventArgs(v, t, p, c);
        Converting?.Invoke(this, args);
        return args.ConvertedValue;
    }
}
