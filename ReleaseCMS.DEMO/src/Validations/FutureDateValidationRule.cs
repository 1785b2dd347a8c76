/*
 * Validates a bound value as a date strictly after today, comparing calendar dates only.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using ReleaseCMS.DEMO.Properties;

namespace ReleaseCMS.DEMO.Validations;

public class FutureDateValidationRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        // Parsing uses the current culture rather than the supplied cultureInfo; null becomes an
        // empty string and fails as an invalid date.
        if (!DateTime.TryParse((value ?? "").ToString(), CultureInfo.CurrentCulture, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out var date))
            return new ValidationResult(false, Resources.Invalid_date);

        // Only the date part counts, so any time today is rejected and tomorrow passes.
        return date.Date > DateTime.Now.Date
            ? ValidationResult.ValidResult
            : new ValidationResult(false, Resources.Future_date_required);
    }
}
