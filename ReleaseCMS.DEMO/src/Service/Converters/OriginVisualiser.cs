/*
 * A one-way WPF converter and markup extension that displays an OriginInfo by its Name.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

using ReleaseCMS.DEMO.Classes.Fault;
using ReleaseCMS.DEMO.Classes.Origins;

namespace ReleaseCMS.DEMO.Service.Converters
{
    /// <summary>Визуалайзер класса <see cref="OriginInfo"/></summary>
    [ValueConversion(typeof(OriginInfo), typeof(string))]
    internal class OriginVisualiser : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider sp) => this;

        #region Реализация IValueConverter

        /// <summary>
        /// Null gives null, and a null Name gives an empty string. Any non-null value must be an
        /// OriginInfo, because the cast throws InvalidCastException otherwise.
        /// </summary>
        public object Convert(object v, Type t, object p, CultureInfo c) => v is null ? null : ((OriginInfo)v).Name ?? "";

        public object ConvertBack(object v, Type t, object p, CultureInfo c) => throw new NotSupportedException();

        #endregion
    }
}
