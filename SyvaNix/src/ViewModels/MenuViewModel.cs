/*
 * Exposes three menu commands, and each one forwards to the main view model without a parameter.
 * One starts a fresh wizard, one restores the saved wizard step, and one shuts the application
 * down.
 */
using System.Windows.Input;
using SyvaNix.ViewModels.Base;

namespace SyvaNix.ViewModels
{
    public class MenuViewModel : ViewModelBase
    {
        /// <summary>
        /// This is the instance that created this view model, since WindowMainViewModel passes
        /// itself in.
        /// </summary>
        private readonly WindowMainViewModel _mainViewModel;

        public ICommand WizardCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand LoadCommand { get; }

        public MenuViewModel(WindowMainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;

            WizardCommand = new RelayCommand(_ => _mainViewModel.ShowWizard(), null);
            CloseCommand = new RelayCommand(_ => _mainViewModel.CloseApplication(), null);
            LoadCommand = new RelayCommand(_ => _mainViewModel.ShowWizardFromSavedState(), null);
        }
    }
}
