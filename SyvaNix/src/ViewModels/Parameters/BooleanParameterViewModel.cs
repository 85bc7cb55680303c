/*
 * Holds a yes/no parameter value: the text default is parsed once at construction, and untyped
 * writes arrive through the base class's object-valued Value.
 */
using System;

namespace SyvaNix.ViewModels.Parameters
{
    public class BooleanParameterViewModel : ParameterViewModelBase<bool>
    {
        private bool _value;

        public BooleanParameterViewModel(
            string parameterId,
            string label,
            string defaultValue,
            string toolTipTitle,
            string toolTipText,
            bool required)
            : base(parameterId, label, toolTipTitle, toolTipText, required)
        {
            // The default is true for "1" or for "true" in any letter case; anything else,
            // including null, gives false.
            _value = defaultValue == "1" || (defaultValue?.ToLower() == "true");
        }

        public override bool Value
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

        protected override void SetValueFromObject(object? value)
        {
            // A bool is taken as is; any other value is true only when its text is "true" in any
            // case, so "1" or null gives false here.
            Value = value is bool b
                ? b
                : value?.ToString()?.ToLower() == "true";
        }
    }
}
