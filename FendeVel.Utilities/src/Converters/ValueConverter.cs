using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace FendeVel.Utilities.Converters;

/// <summary>A value converter that XAML can also use as a markup extension: {local:MyConverter}.</summary>
public abstract class ValueConverter : MarkupExtension, IValueConverter
{
    public override object ProvideValue(IServiceProvider Service) => this;

    public abstract object Convert(object v, Type t, object p, CultureInfo c);

    public virtual object ConvertBack(object v, Type t, object p, CultureInfo c) => throw new NotSupportedException();
}
