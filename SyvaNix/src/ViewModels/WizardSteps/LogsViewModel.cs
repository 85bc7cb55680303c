/*
 * Shows the log service's import entries in a bindable collection, newest first. It copies them at
 * construction and on each LogChanged event, and changes the collection only on the UI dispatcher
 * thread.
 */
using CSharpFunctionalExtensions;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Services.Logging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SyvaNix.ViewModels.Base;

namespace SyvaNix.ViewModels.WizardSteps
{
    public class LogsViewModel : ViewModelBase
    {
        private readonly ILogService _logService;
        public ObservableCollection<LogItem> ImportLogs { get; }

        public LogsViewModel(ILogService logService)
        {
            _logService = logService;
            ImportLogs = new ObservableCollection<LogItem>();
            UpdateLogs();
            _logService.LogChanged += OnLogChanged;
        }

        /// <summary>
        /// Empties only this view; the next log change re-adds every entry the service still
        /// returns, because copying restarts at index zero.
        /// </summary>
        public void ClearLogs()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                ImportLogs.Clear();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => ImportLogs.Clear());
            }
        }

        private void OnLogChanged(LogTarget target, TableData TableData)
        {
            UpdateLogs();
        }

        private void UpdateLogs()
        {
            var logs = _logService.GetImportLogs().ToList();
            if (Application.Current.Dispatcher.CheckAccess())
            {
                AddNewLogs(logs);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => AddNewLogs(logs));
            }
        }

        /// <summary>
        /// Copies only the entries past the current count, inserting each at the top. With 3 shown
        /// and 5 returned, the fourth and then the fifth go in, so the fifth ends up first.
        /// </summary>
        private void AddNewLogs(IList<LogItem> logs)
        {
            for (int i = ImportLogs.Count; i < logs.Count; i++)
            {
                ImportLogs.Insert(0, logs[i]);
            }
        }
    }
}
