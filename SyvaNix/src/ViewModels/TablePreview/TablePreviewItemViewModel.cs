/*
 * Wraps one table row for an editable preview grid: cell values live in a dictionary reached
 * through a string indexer, next to a snapshot of the values taken at construction. Each write
 * through the indexer is type-checked against the column definition, and a real change marks the
 * row edited and fires EditedChanged, which the owning table view model uses to update its save
 * state. Rows with an exported status report themselves as read-only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SyvaNix.Helpers;
using SyvaNix.ViewModels.Base;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Services.Validators;

namespace SyvaNix.ViewModels.TablePreview
{
    public class TablePreviewItemViewModel : ViewModelBase
    {
        private readonly Dictionary<string, object> _values;
        private readonly int _rowNumber;
        private readonly string _reasons;
        private readonly string _exportError;
        /// <summary>
        /// Column definitions used only by IsValidType; a column missing from this map accepts any
        /// value.
        /// </summary>
        private readonly Dictionary<string, ColumnType> _columnTypes;

        private RowStatus _rowStatus;
        private bool _isEdited;

        public event EventHandler? EditedChanged;

        public Dictionary<string, object> Values => _values;
        public Dictionary<string, object> OriginalValues { get; }

        public TablePreviewItemViewModel(
            Dictionary<string, object> values,
            Dictionary<string, ColumnType> columnTypes,
            RowStatus rowStatus,
            string? reasons,
            string? exportError,
            int rowNumber)
        {
            // The passed dictionary is kept, not copied, so edits land in it; OriginalValues is a
            // shallow copy made here and serves as the baseline for later change comparison.
            _values = values ?? new Dictionary<string, object>();
            OriginalValues = new Dictionary<string, object>(_values);
            _columnTypes = columnTypes;

            _rowStatus = rowStatus;
            _reasons = reasons ?? string.Empty;
            _exportError = exportError ?? string.Empty;
            _rowNumber = rowNumber;
        }

        public object? this[string columnName]
        {
            // Unknown columns read as null instead of throwing.
            get => _values.TryGetValue(columnName, out var value) ? value : null;
            set
            {
                // A rejected value is dropped silently: the cell keeps its old value and no
                // notification fires. IsValidType may also replace value with its parsed decimal
                // form.
                if (!IsValidType(columnName, ref value))
                    return;

                // Writing an equal value again does not mark the row edited.
                if (_values.ContainsKey(columnName) && Equals(_values[columnName], value))
                    return;

                _values[columnName] = value!;
                IsEdited = true;
                OnPropertyChanged($"[{columnName}]");
            }
        }

        public bool IsEdited
        {
            get => _isEdited;
            // Only ResetEdited can clear the flag from outside; setting the current value again
            // does nothing, and any real change fires EditedChanged.
            private set
            {
                if (SetProperty(ref _isEdited, value))
                {
                    OnPropertyChanged(nameof(IsEdited));
                    EditedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void ResetEdited()
        {
            IsEdited = false;
        }

        public int RowNumber => _rowNumber;

        public RowStatus RowStatus
        {
            get => _rowStatus;
            set
            {
                // RowStatusText depends on the status, so it is announced as changed too.
                if (SetProperty(ref _rowStatus, value))
                {
                    OnPropertyChanged(nameof(RowStatusText));
                }
            }
        }

        public string RowStatusText =>
            LocalizationHelper.GetRowStatusDisplayText(_rowStatus);

        public string Reasons => _reasons;
        public string ExportError => _exportError;

        public bool IsReadOnly =>
            _rowStatus == RowStatus.Exported ||
            _rowStatus == RowStatus.ExportedWithWarning;

        private bool IsValidType(string columnName, ref object? value)
        {
            if (!_columnTypes.TryGetValue(columnName, out var typeDef))
                return true;

            // Null passes only for nullable columns.
            if (value == null)
                return typeDef.IsNullable;

            var stringValue = value.ToString()!;

            switch (typeDef.ColumnDataType)
            {
                case ColumnDataType.SmallInt:
                case ColumnDataType.Integer:
                case ColumnDataType.Numeric when !(typeDef.Scale > 0):
                    // The integer kinds and a Numeric without a scale are checked with int, so a
                    // Numeric outside the Int32 range is rejected.
                    return int.TryParse(stringValue, out _);

                case ColumnDataType.Decimal:
                case ColumnDataType.Numeric:
                    // Comma becomes dot before parsing with the invariant culture, so "12,5" and
                    // "12.5" both pass; the parsed number is what gets stored.
                    stringValue = stringValue.Replace(',', '.');
                    if (!decimal.TryParse(
                        stringValue,
                        NumberStyles.Any,
                        CultureInfo.InvariantCulture,
                        out var number))
                        return false;
                    value = number;
                    return true;

                case ColumnDataType.Bit:
                    // Bit cells must read as "true" or "false" in any case, so "1" is rejected.
                    return bool.TryParse(stringValue, out _);

                case ColumnDataType.DateTime:
                    // Dates are only checked with the current culture; the original value, not a
                    // parsed DateTime, is stored.
                    return DateTime.TryParse(stringValue, out _);

                // Any other column data type is accepted unchecked.
                default:
                    return true;
            }
        }
    }
}
