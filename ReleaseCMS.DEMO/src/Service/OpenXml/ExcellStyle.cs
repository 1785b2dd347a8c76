/*
 * Wraps one spreadsheet cell format with its font, fill and border parts, and exposes the bold
 * state and the fill's pattern colors as WPF colors. Each color is parsed from the fill's hex ARGB
 * string on first request and then cached in a nullable field, so later reads skip the parsing.
 */
using System.Globalization;
using System.Windows.Media;
using SS = DocumentFormat.OpenXml.Spreadsheet;

namespace ReleaseCMS.DEMO.Service.OpenXml
{
    public class ExcellStyle
    {
        private readonly StyleCollection _Styles;
        private readonly SS::CellFormat _Format;
        private readonly SS::Font _Font;
        private readonly SS::Fill _Fill;
        private readonly SS::Border _Border;

        private Color? _BackgroundColor;
        private Color? _ForegroundColor;

        /// <summary>
        /// Bold counts as set whenever the font has a Bold element at all, whatever its value.
        /// </summary>
        public bool FontBold => _Font.Bold is not null;

        public Color? BackgroundColor
        {
            get
            {
                if (_BackgroundColor is { } backgroundColor)
                    return backgroundColor;

                // When the pattern fill's background color has no RGB attribute, the result is
                // null and nothing is cached, so each later call checks again.
                if (_Fill.PatternFill.BackgroundColor?.Rgb is not { } bgcolor)
                    return default;

                // The hex string is read as one 32-bit value with alpha in the top byte:
                // "FF336699" gives A=0xFF, R=0x33, G=0x66, B=0x99 through shifts of 24, 16, 8 and
                // 0.
                var color_data = uint.Parse(bgcolor.Value!, NumberStyles.AllowHexSpecifier);
                var @byte  = (byte)( color_data         & 0xFF);
                var @byte1 = (byte)((color_data >>  8) & 0xFF);
                var @byte2 = (byte)((color_data >> 16) & 0xFF);
                var @byte3 = (byte)((color_data >> 24) & 0xFF);

                return _BackgroundColor = Color.FromArgb(@byte3, @byte2, @byte1, @byte);
            }
        }

        public Color? ForegroundColor
        {
            get
            {
                if (_ForegroundColor is { } backgroundColor)
                    return backgroundColor;

                // This uses the same parsing and caching as BackgroundColor, but reads the pattern
                // fill's foreground color instead.
                if (_Fill.PatternFill.ForegroundColor?.Rgb is not { } bgcolor)
                    return default;

                var color_data = uint.Parse(bgcolor.Value!, NumberStyles.AllowHexSpecifier);
                var @byte  = (byte)( color_data         & 0xFF);
                var @byte1 = (byte)((color_data >>  8) & 0xFF);
                var @byte2 = (byte)((color_data >> 16) & 0xFF);
                var @byte3 = (byte)((color_data >> 24) & 0xFF);

                return _ForegroundColor = Color.FromArgb(@byte3, @byte2, @byte1, @byte);
            }
        }

        /// <summary>
        /// The constructor only stores the given parts, and the color getters read the fill later,
        /// on first access.
        /// </summary>
        public ExcellStyle(
            StyleCollection styles, 
            SS::CellFormat Format, 
            SS::Font Font,
            SS::Fill Fill, 
            SS::Border Border)
        {
            _Styles = styles;
            _Format = Format;
            _Font = Font;
            _Fill = Fill;
            _Border = Border;
        }
    }
}
