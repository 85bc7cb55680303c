using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyvaNix.ViewModels.Base
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private bool _hasValidationError;

        /// <summary>
        /// Zdarzenie Property Changed zawierające informację o zmianie właściwości
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Informuje czy w właściwości wystąpił błąd
        /// </summary>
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
        /// Wywołanie zdarzenia Property Changed
        /// </summary>
        /// <param name="propertyName">Nazwa wywoływanej właściwości</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true only when the value changed; callers use it to raise dependent
        /// notifications.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // object.Equals is used, so reference types compare by their Equals and null equals
            // null.
            if (Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
