// Stand-in for DoubleUpDown of the outside package Extended.Wpf.Toolkit (not served here): only the
// members this product's files call, written from those callers; WPF's TextBox takes the input.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit;

/// <summary>
/// A number box: the text typed is read into <see cref="Value"/> (empty text is null), and the up
/// and down keys step the value by one.
/// </summary>
public class DoubleUpDown : TextBox
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double?), typeof(DoubleUpDown),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

    private bool _Updating;

    public double? Value
    {
        get => (double?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private static void OnValueChanged(DependencyObject D, DependencyPropertyChangedEventArgs E)
    {
        var box = (DoubleUpDown)D;
        if (box._Updating) return;
        box._Updating = true;
        box.Text = ((double?)E.NewValue)?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        box._Updating = false;
    }

    protected override void OnTextChanged(TextChangedEventArgs E)
    {
        base.OnTextChanged(E);
        if (_Updating) return;
        // Text that is not a number leaves the value as it was.
        double? value;
        if (string.IsNullOrWhiteSpace(Text)) value = null;
        else if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var number)) value = number;
        else return;
        _Updating = true;
        Value = value;
        _Updating = false;
    }

    protected override void OnPreviewKeyDown(KeyEventArgs E)
    {
        base.OnPreviewKeyDown(E);
        if (E.Key is not (Key.Up or Key.Down)) return;
        Value = (Value ?? 0) + (E.Key == Key.Up ? 1 : -1);
        E.Handled = true;
    }
}
