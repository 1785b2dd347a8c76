/*
 * A WPF converter and markup extension that shows only the file name of an existing path, or a
 * message naming the path when the file is absent.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Markup;

namespace ReleaseCMS.DEMO.Service.Converters
{
    /// <summary>Конвертер пути файла в имя файла *</summary>
    [ValueConversion(typeof(string), typeof(string))]
    internal sealed class FilePath2FileNameConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider sp) => this;


        #region Реализация IValueConverter

        public object Convert(object v, Type t, object p, CultureInfo c)
        {
            // Null and non-string values give an empty string.
            if (v is not string path) return "";
            // The disk is checked on every conversion, e.g. an existing "C:\data\a.xlsx" shows
            // "a.xlsx".
            return File.Exists(path) ? Path.GetFileName(path) : $"File {path} is not exist";
        }

        public object ConvertBack(object v, Type t, object p, CultureInfo c) => throw new NotSupportedException();

        #endregion
    }
}
