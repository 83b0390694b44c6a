/*
 * Accepts only non-blank text that names an existing directory, and, unless AllowRelativePaths is
 * set, only a rooted path. Every failure gives the same message.
 */
using System.IO;
using System.Windows.Controls;

namespace DorroZa.Gui.ValidationRules
{
    public class DirectoryValidationRule : BaseValidationRule
    {
        protected override string DefaultErrorMessage => "Specify an existing and accessible directory";
        public bool AllowRelativePaths { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string str = value as string;
            if (string.IsNullOrWhiteSpace(str))
                return Error();

            try {
                if (!AllowRelativePaths && !Path.IsPathRooted(str))
                    return Error();

                // A relative path is resolved against the process's current directory.
                // Directory.Exists returns false, rather than throwing, for paths it cannot reach.
                return Directory.Exists(str) ? Ok() : Error();
            } catch {
                return Error();
            }

        }
    }
}
