using Shared.DataStructures;

namespace Shared.Helpers
{
    public class RowDataBuilder
    {
        private readonly TableData _tableData;
        private readonly object[] _values;
        private readonly bool[] _filled;

        /// <summary>
        /// Inicjalizuje builder dla podanej tabeli danych
        /// </summary>
        /// <param name="tableData">Struktura tabeli, do której tworzony jest wiersz</param>
        public RowDataBuilder(TableData tableData)
        {
            _tableData = tableData;
            _values = new object[_tableData.StructureColumns.Count];
            _filled = new bool[_tableData.StructureColumns.Count];
        }

        /// <summary>
        /// Ustawia wartość wskazanej kolumny w tworzonym wierszu
        /// </summary>
        /// <param name="columnName">Nazwa kolumny zgodna z definicją w <see cref="TableData"/></param>
        /// <param name="value">Wartość przypisywana do kolumny</param>
        /// <returns>Bieżąca instancja <see cref="RowDataBuilder"/> do dalszego użycia w fluent API</returns>
        /// <exception cref="ArgumentException">Zgłaszany, gdy kolumna nie istnieje w definicji tabeli</exception>
        public RowDataBuilder AddColumn(string columnName, object? value)
        {
            var index = _tableData.StructureColumns.FindIndex(c => c.Key == columnName);
            if (index == -1)
            {
                throw new ArgumentException($"Kolumna {columnName} nie istnieje.");
            }

            _values[index] = value!;
            _filled[index] = true;

            return this;
        }

        /// <summary>
        /// Tworzy wiersz danych na podstawie wcześniej ustawionych wartości i dodaje go do tabeli
        /// </summary>
        /// <returns>Utworzony wiersz danych</returns>
        /// <exception cref="InvalidOperationException">
        /// Zgłaszany, gdy brakuje wartości dla kolumny oznaczonej <see cref="ColumnType.IsNullable"/> = false
        /// </exception>
        public RowData Insert()
        {
            ValidateRequiredColumns();

            var rowData = new RowData(_values.Length);
            foreach (var val in _values)
                rowData.Add(val);

            _tableData.AddRow(rowData);

            return rowData;
        }

        /// <summary>
        /// Sprawdza, czy wszystkie kolumny wymagane (IsNullable = false) zostały wypełnione
        /// </summary>
        /// <exception cref="InvalidOperationException">Zgłaszany, gdy brakuje wymaganych wartości</exception>
        private void ValidateRequiredColumns()
        {
            for (int i = 0; i < _tableData.StructureColumns.Count; i++)
            {
                var columnName = _tableData.StructureColumns[i].Key;
                var colType = _tableData.StructureColumns[i].Value;

                if (columnName == "idLocal" || 
                    columnName == "idExport" ||
                    colType.IsNullable || 
                    _filled[i])
                {
                    continue;
                }

                throw new InvalidOperationException(
                    $"Kolumna {_tableData.StructureColumns[i].Key} jest wymagana (IsNullable = false) i nie została ustawiona.");
            }
        }
    }
}
