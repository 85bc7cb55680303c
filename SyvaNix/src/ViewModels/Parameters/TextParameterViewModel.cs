/*
 * Holds a free-text parameter value and raises PropertyChanged only when the text changes under
 * ordinal string comparison.
 */
namespace SyvaNix.ViewModels.Parameters
{
    public class TextParameterViewModel : ParameterViewModelBase<string>
    {
        private string _value;

        public TextParameterViewModel(
            string parameterId,
            string label,
            string defaultValue,
            string toolTipTitle,
            string toolTipText,
            bool required)
            : base(parameterId, label, toolTipTitle, toolTipText, required)
        {
            // A null default is stored as an empty string.
            _value = defaultValue ?? string.Empty;
        }

        public override string Value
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
            // Untyped writes store the value's ToString text, with null becoming an empty string.
            Value = value?.ToString() ?? string.Empty;
        }
    }
}
