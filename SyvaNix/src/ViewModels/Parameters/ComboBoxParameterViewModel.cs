/*
 * Keeps the selected key of a drop-down parameter among key/display pairs; Value is just another
 * name for SelectedKey, so the typed and untyped paths both end in the same field and the same
 * SelectedKey notification.
 */
using System.Collections.Generic;

namespace SyvaNix.ViewModels.Parameters
{
    public class ComboBoxParameterViewModel : ParameterViewModelBase<string>
    {
        private string _selectedKey;

        public ComboBoxParameterViewModel(
            string parameterId,
            string label,
            IEnumerable<KeyValuePair<string, string>> items,
            string defaultValue,
            string toolTipTitle,
            string toolTipText,
            bool required)
            : base(parameterId, label, toolTipTitle, toolTipText, required)
        {
            Items = new List<KeyValuePair<string, string>>(items);
            // A null or empty default leaves nothing selected.
            _selectedKey = !string.IsNullOrEmpty(defaultValue) ? defaultValue : null;
        }

        public List<KeyValuePair<string, string>> Items { get; }

        public string SelectedKey
        {
            get => _selectedKey;
            set
            {
                if (_selectedKey != value)
                {
                    _selectedKey = value;
                    OnPropertyChanged(nameof(SelectedKey));
                }
            }
        }

        public override string Value
        {
            get => SelectedKey;
            // Setting Value raises PropertyChanged for SelectedKey, not for Value.
            set => SelectedKey = value;
        }

        protected override void SetValueFromObject(object? value)
        {
            // A null value is stored as an empty string rather than null.
            Value = value?.ToString() ?? string.Empty;
        }
    }
}
