using Shared.PluginCore;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SmallBusinessCyvatixImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Klasa <c>KasyFirmy</c> reprezentuje definicję tabeli zawierającej kasy firmy.
    /// Implementuje interfejsy <see cref="IDbfTableDefinition"/> oraz <see cref="IFileTableDefinition"/>.
    /// Dane do tej tabeli znajdują się w pliku "KasaFirmy".
    /// </summary>
    public class KasyFirmy : IDbfTableDefinition, IFileTableDefinition, ITableDefinition
    {
        /// <inheritdoc />
        public string Name => "KASY_FIRMY";

        /// <inheritdoc />
        public string NameFile => "KasaFirmy";

        /// <inheritdoc />
        public bool IsMultiFile => false;

        /// <inheritdoc />
        public List<object[]> ProcessRows(
            List<object[]> rows,
            Dictionary<string, int> columnIndex,
            List<FileColumnType> columnDefinitions,
            Dictionary<string, object> importContext)
        {
            // Registering the virtual columns first gives ID_FIRMY an index, and expanding the
            // rows gives it a slot, before SetCompanyId writes into it.
            ReaderDbfHelper.RegisterVirtualColumns(columnIndex, VirtualColumns);
            ReaderDbfHelper.ExpandRowsForVirtualColumns(rows, VirtualColumns.Length);

            for (int i = 0; i < rows.Count; i++)
            {
                ReaderDbfHelper.SetCompanyId(rows[i], columnIndex);
                ReaderDbfHelper.AssignRowId(rows[i], columnIndex, i);
                SetNazwa(rows[i], columnIndex, columnDefinitions);
                // Passes the zero-based loop index, so the symbol prefix follows row order in the
                // list.
                SetSymbol(rows[i], columnIndex, columnDefinitions, i);
            }

            return rows;
        }

        private static void SetNazwa(
            object[] row,
            Dictionary<string, int> columnIndex,
            List<FileColumnType> columnDefinitions)
        {
            int nameSourceIndex = columnIndex["NR_KP"];
            int nameFallbackIndex = columnIndex["NR_KW"];

            string? primaryName = row[nameSourceIndex]?.ToString();
            string fallbackName = row[nameFallbackIndex]?.ToString() ?? string.Empty;

            // A null, empty or whitespace-only NR_KP falls back to NR_KW; if both are null the
            // name becomes an empty string.
            string source = string.IsNullOrWhiteSpace(primaryName) ? fallbackName : primaryName;
            int maxLength = ReaderDbfHelper.GetMaxLength(columnDefinitions, "NAZWA");
            // The result overwrites NR_KP in place because Columns maps NR_KP to NAZWA.
            row[nameSourceIndex] = ReaderDbfHelper.TruncateToLength(source, maxLength);
        }

        private static void SetSymbol(
            object[] row,
            Dictionary<string, int> columnIndex,
            List<FileColumnType> columnDefinitions,
            int rowIndex)
        {
            int typeIndex = columnIndex["TYP"];
            string symbolBase = row[typeIndex]?.ToString() ?? string.Empty;

            int maxLength = ReaderDbfHelper.GetMaxLength(columnDefinitions, "SYMBOL");
            // The number is one-based, so the first row with TYP "KP" becomes "1_KP". The whole
            // symbol, prefix included, is cut to the SYMBOL length.
            row[typeIndex] = ReaderDbfHelper.TruncateToLength($"{rowIndex + 1}_{symbolBase}", maxLength);
        }

        /// <summary>
        /// Pobiera definicję kolumn dla tabeli KASY_FIRMY.
        /// Przyjmuje dane z pliku KasaFirmy.
        /// </summary>
        public List<FileColumnType> Columns { get; } = new()
        {
            new("LP", "ID_KASY", null),
            new("ID_FIRMY", "ID_FIRMY", null),
            new("TYP", "SYMBOL", null),
            new("NR_KP", "NAZWA", null),
        };

        /// <summary>
        /// ID_FIRMY is absent from the KasaFirmy file and is filled per row by SetCompanyId.
        /// </summary>
        private static readonly string[] VirtualColumns = { "ID_FIRMY" };
    }
}
