using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SyvaNix.ViewModels.WizardSteps;
using SyvaNix.Views.Dialogs;

namespace SyvaNix.Views.WizardSteps
{
    /// <summary>
    /// MS SQL connection step, for the source or the target. Answers the view model's
    /// SelectDatabaseRequested with the database picker.
    /// </summary>
    public partial class MsSqlConfigView : UserControl
    {
        /// <summary>
        /// The view model whose event this view listens to. The wizard builds a new view each time
        /// the step is shown, over the same view model, so the handler is held only while the view
        /// is loaded; a dropped view would otherwise open a second picker.
        /// </summary>
        private MsSqlConfigViewModel? _viewModel;

        public MsSqlConfigView()
        {
            InitializeComponent();
            Loaded += (_, _) => Subscribe(DataContext as MsSqlConfigViewModel);
            Unloaded += (_, _) => Subscribe(null);
            DataContextChanged += (_, e) =>
            {
                if (IsLoaded)
                    Subscribe(e.NewValue as MsSqlConfigViewModel);
            };
        }

        private void Subscribe(MsSqlConfigViewModel? viewModel)
        {
            if (_viewModel != null)
                _viewModel.SelectDatabaseRequested -= OnSelectDatabaseRequested;

            _viewModel = viewModel;

            if (_viewModel != null)
                _viewModel.SelectDatabaseRequested += OnSelectDatabaseRequested;
        }

        /// <summary>
        /// The current database is preselected; Cancel leaves it unchanged.
        /// </summary>
        private void OnSelectDatabaseRequested(IReadOnlyList<string> databases)
        {
            var viewModel = _viewModel;
            if (viewModel == null)
                return;

            var picker = new MsSqlDatabasePickerWindow(databases, viewModel.Database)
            {
                Owner = Window.GetWindow(this)
            };

            if (picker.ShowDialog() == true)
                viewModel.Database = picker.SelectedDatabase ?? string.Empty;
        }
    }
}
