/*
 * Holds the view shown in the main window and switches it between the menu and the wizard, raising
 * PropertyChanged so bindings refresh. Starting fresh first checks each table for rows and asks
 * for confirmation if any hold data. It then resets table statuses and settings, drops and
 * recreates every table, clears its in-memory data and vacuums the database. Any failure during
 * that reset shuts the application down. Restoring reads the saved wizard step from SQLite, builds
 * a new wizard view and asks its view model to load that step before showing it.
 */
using Shared.Enums;
using Shared.Helpers;
using System.ComponentModel;
using System.Linq;
using SyvaNix.Context;
using SyvaNix.Enums;
using SyvaNix.Services.Sqlite;
using SyvaNix.Views;

namespace SyvaNix.ViewModels
{
    public class WindowMainViewModel : INotifyPropertyChanged
    {
        private object _currentView;
        private readonly IntegrationContext _integrationContext;

        public WindowMainViewModel(IntegrationContext integrationContext)
        {
            _integrationContext = integrationContext;
            // The menu is the first view; MenuViewModel receives this instance so its commands
            // call back into the methods below.
            CurrentView = new MenuView(new MenuViewModel(this));
        }

        public object CurrentView
        {
            get { return _currentView; }
            set { _currentView = value; OnPropertyChanged(nameof(CurrentView)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void ShowWizard()
        {
            // A false result means either the user declined or the reset failed and shutdown was
            // already requested; in both cases the current view is kept.
            if (!ConfirmClearTables())
            {
                return;
            }

            CurrentView = new WizardView(_integrationContext);
        }

        public void ShowWizardFromSavedState()
        {
            var stepResult = _integrationContext.SqliteService.LoadStep();

            // A failed load, or any step at or before Welcome, counts as nothing to restore: the
            // user gets an info message and the view is not switched.
            if (stepResult.IsFailure || stepResult.Value <= WizardStep.Welcome)
            {
                _integrationContext.LogService.AddImportLog(
                    LogLevel.Info,
                    "Brak zapisanego stanu migracji. Rozpocznij nową migrację.",
                    showMessageBox: true);

                return;
            }

            var wizardView = new WizardView(_integrationContext);
            // If the DataContext is not a WizardViewModel, the block below is skipped and the
            // wizard is shown without restoring any step.
            var wizardViewModel = wizardView.DataContext as WizardViewModel;

            if (wizardViewModel is not null)
            {
                // Steps past Finish are rejected before LoadStepState is called, so the menu stays
                // visible.
                if (stepResult.Value > WizardStep.Finish)
                {
                    _integrationContext.LogService.AddImportLog(
                        LogLevel.Info,
                        "Nie można przywrócić zapisanego stanu kreatora, ponieważ wskazany etap jest nieprawidłowy.",
                        showMessageBox: true);

                    return;
                }

                var loadResult = wizardViewModel.LoadStepState(stepResult.Value);
                if (loadResult.IsFailure)
                {
                    _integrationContext.LogService.AddImportLog(
                        LogLevel.Warning,
                        $"Nie można przywrócić zapisanego stanu kreatora: {loadResult.Error}",
                        showMessageBox: true);
                    return;
                }
                
                // The step returned by LoadStepState, not the raw saved value, is the one made
                // current.
                wizardViewModel.CurrentStep = loadResult.Value;
            }

            CurrentView = wizardView;
        }

        public void CloseApplication()
        {
            System.Windows.Application.Current.Shutdown();
        }

        private bool ConfirmClearTables()
        {
            var tables = _integrationContext.Tables;
            var sqliteService = _integrationContext.SqliteService;

            // Any stops at the first table that reports rows; with no tables, or no rows anywhere,
            // no question is asked and the reset below still runs.
            var hasData = tables.Any(table => sqliteService.TableHasRows(table.Name));
            if (hasData)
            {
                var confirmed = MessageHelper.ShowQuestion(
                    "W bazie istnieją dane. Czy chcesz je usunąć i odświeżyć strukturę tabel (wszystkie dane zostaną utracone)?",
                    "Potwierdzenie");

                if (!confirmed)
                {
                    return false;
                }
            }

            // The reset runs whether or not data existed; if it fails the application is shut down
            // and false is returned so ShowWizard does not switch views.
            if (!ClearState(tables, sqliteService))
            {
                CloseApplication();
                return false;
            }

            return true;
        }

        private bool ClearState(
            System.Collections.Generic.IList<Shared.DataStructures.TableData> tables,
            SqliteService sqliteService)
        {
            // Steps run in a fixed order and stop at the first failure, which is shown through
            // LoggerHelper; earlier steps are not undone, so a failure mid-loop leaves earlier
            // tables recreated and later ones untouched.
            var resetStatuses = sqliteService.ClearAllTableStatuses();
            if (resetStatuses.IsFailure)
            {
                LoggerHelper.ErrorWithShow(resetStatuses.Error);
                return false;
            }

            var resetSettings = sqliteService.ClearSettings();
            if (resetSettings.IsFailure)
            {
                LoggerHelper.ErrorWithShow(resetSettings.Error);
                return false;
            }

            foreach (var table in tables)
            {
                var dropResult = sqliteService.DropTable(table.Name);
                if (dropResult.IsFailure)
                {
                    LoggerHelper.ErrorWithShow(dropResult.Error);
                    return false;
                }

                var createResult = sqliteService.CreateTableFromModel(table);
                if (createResult.IsFailure)
                {
                    LoggerHelper.ErrorWithShow(createResult.Error);
                    return false;
                }

                // In-memory table data is marked Empty and cleared only after its SQLite table was
                // recreated successfully.
                table.TableStatus = TableStatus.Empty;
                table.Clear();
            }

            // VACUUM runs once, after every table has been recreated.
            var vacuumResult = sqliteService.ExecuteVacuum();
            if (vacuumResult.IsFailure)
            {
                LoggerHelper.ErrorWithShow(vacuumResult.Error);
                return false;
            }

            return true;
        }
    }
}
