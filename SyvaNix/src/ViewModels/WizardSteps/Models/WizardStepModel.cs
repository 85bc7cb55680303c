/*
 * Holds one wizard step's display state: its name, whether it is the current step, and whether it
 * is done. Name, IsActive and IsCompleted notify bound views only on a real change, while Step is
 * a plain property that raises no notification.
 */
using System.ComponentModel;
using SyvaNix.Enums;

namespace SyvaNix.ViewModels.WizardSteps.Models
{
    public class WizardStepModel : INotifyPropertyChanged
    {
        public WizardStep Step { get; set; }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if( _name != value )
                {
                    _name = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs( nameof(Name)) );
                }
            }
        }

        private bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if( _isActive != value )
                {
                    _isActive = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs( nameof(IsActive)) );
                }
            }
        }

        private bool _isCompleted;
        public bool IsCompleted
        {
            get => _isCompleted;
            set
            {
                if(_isCompleted != value)
                {
                    _isCompleted = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCompleted)));
                }
            }
        }
        /// <summary>
        /// Raised directly from each setter, since this class does not derive from ViewModelBase.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
