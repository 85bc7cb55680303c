/*
 * Describes a bindable parameter input with an id, a label, a tooltip, a required flag, an untyped
 * value and a settable validation-error flag, and it raises change notifications.
 */
using System.ComponentModel;

namespace SyvaNix.ViewModels.Parameters
{
    public interface IParameterViewModel : INotifyPropertyChanged
    {
        string ParameterId { get; }
        string Label { get; }
        object Value { get; set;  }
        string ToolTipTitle { get; }
        string ToolTipText { get; }
        bool Required { get; }
        public bool HasValidationError { get; set; }
    }
}
