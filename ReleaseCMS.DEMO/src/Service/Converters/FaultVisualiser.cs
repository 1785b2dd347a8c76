/*
 * A WPF value converter that can also be used directly as a markup extension, because ProvideValue
 * returns the same instance. It shows a FaultInfo as its troubleshooting text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

using ReleaseCMS.DEMO.Classes.Fault;
using ReleaseCMS.DEMO.Classes.Filter;

namespace ReleaseCMS.DEMO.Service.Converters
{
    /// <summary>Визуализатор неисправностей</summary>
    internal class FaultVisualiser : MarkupExtension, IValueConverter
    {
        public FaultVisualiser() { }

        public override object ProvideValue(IServiceProvider sp) => this;

        #region Реализация IValueConverter

        public object Convert(object v, Type t, object p, CultureInfo c)
        {
            // A null TroubleShutingText falls back to the numeric FaultID. Other values use
            // ToString, and null stays null.
            return v is FaultInfo fault
                ? fault.TroubleShutingText ?? fault.FaultID.ToString()
                : v?.ToString();
        }

        /// <summary>
        /// The binding is one-way only.
        /// </summary>
        public object ConvertBack(object v, Type t, object p, CultureInfo c) => throw new NotSupportedException();

        #endregion
    }
}
