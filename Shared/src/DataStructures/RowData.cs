/*
 * Stores one table row as positional column values, together with its validation status, the
 * validators behind that status and any export error. Values are appended with Add in column order
 * and read or replaced by index. Clone copies the row so it can be edited on its own.
 */
using Shared.Enums;
using Shared.Services.Validators;

namespace Shared.DataStructures
{
    public class RowData
    {
        public RowStatus RowStatus { get; set; }
        public List<IValidator> RowStatusReasons { get; set; } = new List<IValidator>();
        public string? ExportError { get; set; }

        private readonly List<object> columns;
        public RowData(int countColumn)
        {
            // The count only sets capacity and the list starts empty, so the indexer throws until
            // Add has filled that position.
            columns = new List<object>(countColumn);
        }

        public object this[int index]
        {
            get => columns[index];
            set => columns[index] = value;
        }

        public override string ToString()
        {
            return string.Join(", ", columns.Select(c => c?.ToString() ?? "null"));
        }

        public void Add(object value)
        {
            columns.Add(value);
        }

        public int Count()
        {
            return columns.Count;
        }

        /// <summary>
        /// Tworzy kopię bieżącej instancji <see cref="RowData"/>, duplikując jej strukturę i dane.
        /// </summary>
        /// <returns>Nowa instancja <see cref="RowData"/> będąca kopią bieżącej.</returns>
        public RowData Clone()
        {
            var clone = new RowData(columns.Count);

            foreach (var item in columns)
            {
                // Values that implement ICloneable are cloned. Anything else is shared by
                // reference with the copy.
                if (item is ICloneable cloneable)
                {
                    clone.columns.Add(cloneable.Clone());
                }
                else
                {
                    clone.columns.Add(item);
                }
            }

            clone.RowStatus = RowStatus;
            // The list is new, but it holds the same validator instances.
            clone.RowStatusReasons = new List<IValidator>(RowStatusReasons);
            clone.ExportError = ExportError;

            return clone;
        }
    }
}
