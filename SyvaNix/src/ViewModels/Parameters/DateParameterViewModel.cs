/*
 * Holds a date-only parameter: text defaults and untyped inputs are parsed with the current
 * culture and cut to midnight, and the untyped getter hands the date back as yyyy-MM-dd text, or
 * an empty string when none is set.
 */
using System;

namespace SyvaNix.ViewModels.Parameters
{
    public class DateParameterViewModel : ParameterViewModelBase<DateTime?>
    {
        private DateTime? _value;

        public DateParameterViewModel(
            string parameterId,
            string label,
            string defaultValue,
            string toolTipTitle,
            string toolTipText,
            bool required)
            : base(parameterId, label, toolTipTitle, toolTipText, required)
        {
            // Blank or unparsable default text leaves the date empty instead of throwing.
            if (!string.IsNullOrWhiteSpace(defaultValue) &&
                DateTime.TryParse(defaultValue, out var parsed))
            {
                _value = parsed.Date;
            }
            else
            {
                _value = null;
            }
        }

        public override DateTime? Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        protected override object? GetValueAsObject()
        {
            // Overrides the base getter so the object path yields text rather than a DateTime.
            return Value?.ToString("yyyy-MM-dd") ?? string.Empty;
        }

        protected override void SetValueFromObject(object? value)
        {
            // Any other type, or a string that does not parse, clears the date.
            if (value is DateTime dt)
            {
                Value = dt.Date;
            }
            else if (value is string s && DateTime.TryParse(s, out var parsedString))
            {
                Value = parsedString.Date;
            }
            else
            {
                Value = null;
            }
        }
    }
}
