using Microsoft.Data.SqlClient;
using Shared.DataStructures;

namespace Shared.PluginCore.TableDefinition
{
    /// <summary>
    /// Interfejs reprezentujący definicję tabeli wejściowej.
    /// </summary>
    public interface ISqlTableDefinition : ITableDefinition
    {
        /// <summary>
        /// Zapytanie SQL służące do pobrania danych z bazy.
        /// </summary>
        string SelectSql { get; }

        /// <summary>
        /// Mapowanie danych z odczytanego wiersza na model docelowy.
        /// </summary>
        /// <param name="reader">Obiekt SqlDataReader z danymi wiersza.</param>
        /// <param name="tableData">Dane tabeli.</param>
        /// <returns>Dane tabeli.</returns>
        TableData MapRow(SqlDataReader reader, TableData tableData);
    }
}
