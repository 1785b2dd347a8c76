/*
 * Accepts any text that parses as a date in the current culture, and optionally accepts empty
 * input.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using ReleaseCMS.DEMO.Properties;

namespace ReleaseCMS.DEMO.Validations;

public class SimpleDateValidationRule : ValidationRule
{
    public bool CanBeNull { get; set; }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        // With CanBeNull set, null or whitespace-only strings pass before parsing. Without it,
        // such input fails as an invalid date.
        if (CanBeNull && (value is null || value is string { } s && s.IsNullOrWhiteSpace()))
            return ValidationResult.ValidResult;

        // The parsed date is discarded; only whether the text parses is checked.
        if (!DateTime.TryParse((value ?? "").ToString(), CultureInfo.CurrentCulture, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out _))
            return new ValidationResult(false, Resources.Invalid_date);

        return ValidationResult.ValidResult;
    }
}
