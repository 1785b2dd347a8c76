/*
 * Converts in both directions between Visibility and a nullable bool. Convert and ConvertBack
 * share ConvertValue, which picks the direction from the runtime type of the value, so one
 * converter instance serves both binding directions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ReleaseCMS.DEMO.Service.Converters
{
    /// <summary>Конвертер из видимости в <see cref="bool"/>? значение</summary>
    [ValueConversion(typeof(Visibility), typeof(bool?))]
    internal class Visibility2BoolConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider sp) => this;

        #region Реализация IValueConverter

        public object Convert(object v, Type t, object p, CultureInfo c) => ConvertValue(v);

        /// <summary>
        /// Visible gives true, Hidden gives false and Collapsed gives null. A bool true gives
        /// Visible and false gives Hidden. Anything else, including a boxed null bool?, gives
        /// Collapsed, so null and Collapsed round-trip.
        /// </summary>
        private static object ConvertValue(object value)
        {
            switch (value)
            {
                // The default case can come first because C# switch case order here does not
                // affect which pattern is matched.
                default: return Visibility.Collapsed;
                case Visibility visibility:
                    return visibility switch
                    {
                        Visibility.Visible => true,
                        Visibility.Hidden => false,
                        Visibility.Collapsed => null,
                        _ => throw new ArgumentOutOfRangeException()
                    };
                case bool b:
                    return b ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public object ConvertBack(object v, Type t, object p, CultureInfo c) => ConvertValue(v);

        #endregion
    }
}
