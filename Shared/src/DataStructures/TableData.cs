using Shared.Enums;
using Shared.Services.Validators;
using Shared.Helpers;
using Shared.DataStructures.ExportQuery;
using Shared.DataStructures;

namespace Shared.DataStructures
{
    /// <summary>
    /// Zawiera strukturę oraz dane tabeli
    /// </summary>
    public class TableData
    {
        /// <summary>
        /// Nazwa tabeli
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Nazwa wyświetlana na przyciskach itp
        /// </summary>
        public string? DisplayName { get; set; }

        /// <summary>
        /// Opis tabeli
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Nazwa tabeli nadrzędnej
        /// </summary>
        public string? Parent { get; }

        /// <summary>
        /// Tabela główna (Police, Faktury, Stanowiska)
        /// </summary>
        public string? Root { get; }

        /// <summary>
        /// Pozycja tabeli we flowTable
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Status tabeli (Waiting, Success, Edit)
        /// </summary>
        public TableStatus TableStatus { get; set; }

        /// <summary>
        /// Lista kwerend używanych w eksporcie danych z systemu Ralsavel do tabeli
        /// </summary>
        public ExportQueryBatch? ExportQueryBatch { get; set; }

        /// <summary>
        /// Jeśli występuje to generator (przypisany do tej tablicy) zostanie wywołany po wygenerowaniu struktury tabeli i jeśli sql = '' a SourceCommandType = Object
        /// </summary>
        public string? DataGeneratorClassName { get; set; }

        /// <summary>
        /// Lista nazw tabel wymaganych do poprawnego działania (np. FROM RACH LEFT JOIN KONTRACH WHERE RACH.DATA &gt; '2024-01-0')
        /// </summary>
        public List<string> RequiredTables { get; set; } = new List<string>();

        /// <summary>
        /// Struktura tabeli (definicja kolumn i ich typów)
        /// </summary>
        public List<KeyValuePair<string, ColumnType>> StructureColumns { get; set; } = new List<KeyValuePair<string, ColumnType>>();

        /// <summary>
        /// Lista ograniczeń unikalności
        /// </summary>
        public List<List<string>> UniqueConstraints { get; set; } = new List<List<string>>();

        /// <summary>
        /// Dane tabeli (pobrane z bazy danych)
        /// </summary>
        public List<RowData> Rows { get; set; } = new List<RowData>();

        /// <summary>
        /// Lista walidatorów, które zostaną uruchomione podczas exportu tabeli - BeforeExport
        /// </summary>
        public List<IValidator> Validators { get; set; } = new List<IValidator>();

        /// <summary>
        /// Ilość zaimportowanych wierszy z systemu Ralsavel
        /// </summary>
        public int ImportedRows { get; set; }
        /// <summary>
        /// Ilość możliwych do naprawy wierszy, oznaczonych ścieżką znajdującą się w <see cref="RowData.RowStatusReasons"/>
        /// </summary>
        public int WarningRows { get; set; }

        /// <summary>
        /// Ilość wierszy, które pomyślnie przesłano do docelowej bazy (np. WAPROERP)
        /// </summary>
        public int ExportedRows { get; set; }

        /// <summary>
        /// Inicjalizuje nową instancję <see cref="TableData"/>, definiującą strukturę tabeli w module Init.
        /// </summary>
        /// <param name="name">Nazwa tabeli.</param>
        /// <param name="parent">Nazwa tabeli nadrzędnej.</param>
        /// <param name="root">
        /// Tabela główna przypisana do grupy tabel (np. „SLODEF”, „FAKTZAL”, „STAN”).
        /// </param>
        /// <param name="position">Pozycja tabeli w przepływie danych.</param>
        public TableData(string name, string? parent, string? root, int position = 0) 
        {
            Name = name;
            Parent = parent;
            Root = root;
            Position = position;

            AddSystemColumns();
        }

        /// <summary>
        /// Dodaje kolumny systemowe do struktury tabeli (wymagane przez moduł Init)
        /// </summary>
        /// <remarks>
        /// 1. idLocal – wewnętrzny identyfikator wiersza w pamięci lub SQLite.
        /// 2. idExport – identyfikator docelowy, uzupełniany w module Import po wygenerowaniu wierszy w WAPROERP.
        /// </remarks>
        private void AddSystemColumns()
        {
            StructureColumns.Insert(0, new KeyValuePair<string, ColumnType>(
                "idLocal",
                new ColumnType(
                    ColumnDataType.Integer,
                    null,
                    null,
                    null,
                    false,
                    true,
                    true,
                    null,
                    null)));

            StructureColumns.Insert(1, new KeyValuePair<string, ColumnType>(
              "idExport",
              new ColumnType(
                  ColumnDataType.Integer,
                  null,
                  null,
                  null,
                  true,
                  false,
                  false,
                  null,
                  null)));
        }

        /// <summary>
        /// Dodaje nowy wiersz do tabeli
        /// </summary>
        public void AddRow(RowData dataRow)
        {
            if (dataRow == null) 
                return;

            Rows.Add(dataRow);
        }

        /// <summary>
        /// Tworzy instancje RowDataBuilder do łatwego tworzenia nowych wierszy
        /// </summary>
        public RowDataBuilder CreateRow()
        {
            return new RowDataBuilder(this);
        }

        /// <summary>
        /// Czyści zawartość tabeli
        /// </summary>
        public void Clear()
        {
            Rows.Clear();
        }

        /// <summary>
        /// Tworzy kopię bieżącej instancji <see cref="TableData"/>, duplikując jej opis, definicję kolumn i dane tabeli.
        /// </summary>
        /// <returns>Nowa instancja <see cref="TableData"/> będąca kopią bieżącej.</returns>
        public TableData Clone()
        {
            var clone = new TableData(Name!, Parent, Root, Position)
            {
                DisplayName = DisplayName,
                Description = Description,
                TableStatus = TableStatus,
                StructureColumns = new List<KeyValuePair<string, ColumnType>>(StructureColumns.Count),
                UniqueConstraints = new List<List<string>>(UniqueConstraints.Count),
                Rows = new List<RowData>(Rows.Count),
                RequiredTables = new List<string>(RequiredTables),
                ExportQueryBatch = ExportQueryBatch != null ? ExportQueryBatch.Clone() : null,
                DataGeneratorClassName = DataGeneratorClassName,
                ImportedRows = ImportedRows,
                WarningRows = WarningRows,
                ExportedRows = ExportedRows,
                Validators = new List<IValidator>(Validators)
            };
            foreach (var kv in StructureColumns)
            {
                clone.StructureColumns.Add(new KeyValuePair<string, ColumnType>(
                    kv.Key,
                    kv.Value == null ? null! : kv.Value.Clone()
                ));
            }
            foreach (var constraint in UniqueConstraints)
                clone.UniqueConstraints.Add(new List<string>(constraint));
            foreach (var row in Rows)
                clone.Rows.Add(row == null ? null! : row.Clone());
            return clone;
        }

        /// <summary>
        /// Aktualizuje pozycję tabeli oraz listę wymaganych tabel poprzedzających.
        /// </summary>
        /// <param name="position">Nowa pozycja tabeli.</param>
        /// <param name="requiredTables">Lista nazw tabel wymaganych przed tą tabelą.</param>
        public void ApplyPositionAndRequiredTables(int position, List<string> requiredTables)
        {
            Position = position;
            if (requiredTables != null)
                RequiredTables = new List<string>(requiredTables);
        }
    }
}
