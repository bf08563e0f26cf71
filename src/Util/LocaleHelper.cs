/*
 * The user interface language: IsEnglish is true when the current UI culture is English.
 */
using System.Globalization;

namespace Form
{
    public static class LocaleHelper
    {
        public static bool IsEnglish => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en";
    }
}
