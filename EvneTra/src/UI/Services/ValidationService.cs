using System.Text.RegularExpressions;
using EvneTra.UI.Controls;
using Xamarin.Forms;

namespace EvneTra.UI.Services
{
    /// <summary>
    /// Checks the login and profile fields on their trimmed text. Each check marks its editor with
    /// SetVerifyState; on failure err names the field and format, when given, says what is expected.
    /// Names and e-mail are optional, so an empty one passes.
    /// </summary>
    public static class ValidationService
    {
        /// <summary>
        /// The prefix is a country code such as +49; the number follows it without the leading 0.
        /// </summary>
        public static bool VerifyHandyNummer(DataEditor prefix, DataEditor number, Label err, Label format)
        {
            return Verify(prefix, @"^\+[1-9][0-9]{0,3}$", err, LanguageDefinitions.Handynummer, format, LanguageDefinitions.LoginDialogHandyNummer)
                && Verify(number, @"^[1-9][0-9]{5,13}$", err, LanguageDefinitions.Handynummer, format, LanguageDefinitions.LoginDialogHandyNummer);
        }

        /// <summary>
        /// A letter and nine digits, e.g. A123456789.
        /// </summary>
        public static bool VerifyVersicherungsNummer(DataEditor editor, Label err, Label format)
        {
            return Verify(editor, "^[A-Za-z][0-9]{9}$", err, LanguageDefinitions.Versichertennummer, format, LanguageDefinitions.LoginDialogVerifyVersicherungsNummer);
        }

        /// <summary>
        /// Letters, with spaces, hyphens, apostrophes and dots between them. The editor's
        /// placeholder names the field, as the same check serves first and last name.
        /// </summary>
        public static bool VerifyName(DataEditor editor, Label err, Label format = null)
        {
            return Verify(editor, @"^$|^\p{L}[\p{L} .'-]*$", err, editor.Placeholder, format, LanguageDefinitions.Login2Optional);
        }

        public static bool VerifyEmail(DataEditor editor, Label err, Label format = null)
        {
            return Verify(editor, @"^$|^[^@\s]+@[^@\s]+\.[^@\s.]+$", err, LanguageDefinitions.Login2EMailAdresse, format, LanguageDefinitions.Login2Optional);
        }

        static bool Verify(DataEditor editor, string pattern, Label err, string errText, Label format, string formatText)
        {
            bool valid = Regex.IsMatch((editor.Text ?? string.Empty).Trim(), pattern);
            editor.SetVerifyState(valid);
            if (!valid)
            {
                err.Text = errText;
                if (format != null)
                    format.Text = formatText;
            }
            return valid;
        }
    }
}
