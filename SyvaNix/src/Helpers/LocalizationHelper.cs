/*
 * Turns enum values into display text by looking up a resource key made of a prefix, an underscore
 * and the value's name in the current UI culture, and falls back to the value's own name when the
 * lookup finds no text.
 */
using System.Globalization;
using Shared.Enums;
using SyvaNix.Enums;
using SyvaNix.Properties;

namespace SyvaNix.Helpers
{
    public static class LocalizationHelper
    {
        public static string GetRowStatusDisplayText(RowStatus status)
        {
            var resourceKey = $"RowStatus_{status}";
            var localizedText = Resources.ResourceManager.GetString(resourceKey, CultureInfo.CurrentUICulture);
            // An undefined numeric value formats as its number, so its key matches no entry and
            // the number itself is shown.
            return string.IsNullOrEmpty(localizedText) ? status.ToString() : localizedText;
        }
        
        public static string GetLogLevelDisplayText(LogLevel logLevel)
        {
            var resourceKey = $"LogLevel_{logLevel}";
            var localizedText = Resources.ResourceManager.GetString(resourceKey, CultureInfo.CurrentUICulture);
            return string.IsNullOrEmpty(localizedText) ? logLevel.ToString() : localizedText;
        }
        
        public static string GetWizardStepDisplayText(WizardStep? wizardStep)
        {
            // A null step skips the lookup, because interpolating null would build the bare key
            // "WizardStep_".
            if (!wizardStep.HasValue)
                return Resources.WizardStep_Unknown;
                
            var resourceKey = $"WizardStep_{wizardStep}";
            var localizedText = Resources.ResourceManager.GetString(resourceKey, CultureInfo.CurrentUICulture);
            return string.IsNullOrEmpty(localizedText) ? wizardStep.ToString() : localizedText;
        }
    }
}
