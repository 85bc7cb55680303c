/*
 * Presents one TableData object in the wizard's table list without copying it: properties read
 * from and write to the wrapped object, so changes made on that object elsewhere appear here once
 * Refresh is called. Refresh raises PropertyChanged for all seven displayed properties, because
 * edits made directly on the TableData raise no notification through this wrapper.
 */
using SyvaNix.Helpers;
using Shared.Enums;
using Shared.DataStructures;
using SyvaNix.ViewModels.Base;
using System.ComponentModel;

namespace SyvaNix.ViewModels.WizardSteps.Models
{
    public class TableDisplayItemViewModel : ViewModelBase
    {
        private readonly TableData _table;

        public string Name
        {
            // Reads go through TableDataHelper.FormatName, so the shown name may differ from the
            // raw _table.Name that the setter writes.
            get => TableDataHelper.FormatName(_table);
            set
            {
                if (Name != value)
                {
                    _table.Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Status
        {
            get => TableDataHelper.GetStatusText(_table.TableStatus);
            set
            {
                if(Status != value) OnPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// TableStatus has no setter; only Refresh announces its changes.
        /// </summary>
        public TableStatus TableStatus => _table.TableStatus;

        /// <summary>
        /// The counters write straight into the shared TableData, so other holders of that object
        /// see the new values.
        /// </summary>
        public int ImportedRows
        {
            get => _table.ImportedRows;
            set
            {
                if (_table.ImportedRows != value)
                {
                    _table.ImportedRows = value;
                    OnPropertyChanged(nameof(ImportedRows));
                }
            }
        }

        public int WarningRows
        {
            get => _table.WarningRows;
            set
            {
                if (_table.WarningRows != value)
                {
                    _table.WarningRows = value;
                    OnPropertyChanged(nameof(WarningRows));
                }
            }
        }

        public int ExportedRows
        {
            get => _table.ExportedRows;
            set
            {
                if (_table.ExportedRows != value)
                {
                    _table.ExportedRows = value;
                    OnPropertyChanged(nameof(ExportedRows));
                }
            }
        }

        public string Description
        {
            get => _table.Description;
            set
            {
                if (_table.Description != value)
                {
                    _table.Description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public TableData Table => _table;

        public TableDisplayItemViewModel(TableData table)
        {
            // The TableData is held by reference, so this wrapper and its other users share one
            // object.
            _table = table;
        }

        public void Refresh()
        {
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(TableStatus));
            OnPropertyChanged(nameof(ImportedRows));
            OnPropertyChanged(nameof(WarningRows));
            OnPropertyChanged(nameof(ExportedRows));
            OnPropertyChanged(nameof(Description));
        }
    }
}
