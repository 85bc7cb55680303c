/*
 * Shared base for typed parameter view models: it stores the fixed descriptive fields, tracks a
 * validation flag, and bridges the non-generic IParameterViewModel.Value to the typed Value. Reads
 * go through GetValueAsObject, which returns Value unless a subclass overrides it; writes go
 * through SetValueFromObject, which each subclass must implement to convert the incoming object.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyvaNix.ViewModels.Parameters
{
    public abstract class ParameterViewModelBase<T> : IParameterViewModel, INotifyPropertyChanged
    {
        protected ParameterViewModelBase(
            string parameterId,
            string label,
            string toolTipTitle,
            string toolTipText,
            bool required)
        {
            ParameterId = parameterId;
            Label = label;
            // Missing tooltip texts become empty strings, so these properties are not null.
            ToolTipTitle = toolTipTitle ?? string.Empty;
            ToolTipText = toolTipText ?? string.Empty;
            Required = required;
        }

        public string ParameterId { get; }
        public string Label { get; }
        public string ToolTipTitle { get; }
        public string ToolTipText { get; }
        public bool Required { get; }

        /// <summary>
        /// Label suffix: " *" for required parameters, empty otherwise.
        /// </summary>
        public string RequiredLabel => Required ? " *" : string.Empty;

        private bool _hasValidationError;
        public bool HasValidationError
        {
            get => _hasValidationError;
            set
            {
                if (_hasValidationError != value)
                {
                    _hasValidationError = value;
                    OnPropertyChanged(nameof(HasValidationError));
                }
            }
        }

        /// <summary>
        /// Explicit implementation, so code holding only the interface gets the converted object
        /// instead of the typed property.
        /// </summary>
        object IParameterViewModel.Value
        {
            get => GetValueAsObject();
            set => SetValueFromObject(value);
        }
        public abstract T Value { get; set; }

        protected abstract void SetValueFromObject(object? value);

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual object? GetValueAsObject() => Value;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
