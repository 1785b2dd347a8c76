/*
 * A WPF converter and markup extension that shows a FaultInfo by its MSName, falling back to MsID
 * when the name is null. Any other value uses ToString, and null stays null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

using ReleaseCMS.DEMO.Classes.Fault;

namespace ReleaseCMS.DEMO.Service.Converters
{
    /// <summary>Визуализатор неисправностей</summary>
    internal class MSidVisualiser : MarkupExtension, IValueConverter
    {
        public MSidVisualiser() { }

        /// <summary>
        /// Each markup use gets a new instance, unlike the other converters here, which return
        /// this.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) => new MSidVisualiser();

        #region Реализация IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is FaultInfo fault
                ? fault.MSName ?? fault.MsID.ToString()
                : value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        #endregion
    }
}
