using CSharpFunctionalExtensions;

namespace SyvaNix.Services.Export.Api
{
    /// <summary>
    /// Eksporter danych do API
    /// </summary>
    public class ApiTableDataExporter : ITableDataExporter
    {
        /// <summary>
        /// Eksport danych do API - zwraca pustą listę wyeksportowanych wierszy
        /// </summary>
        /// <param name="context">Zmienna z danymi do eksportu</param>
        /// <returns></returns>
        public Result<List<ExportedRow>> Export(ExportContext context)
        {
            // Always succeeds with no rows, so no local row gets a new status from this exporter.
            return Result.Success(new List<ExportedRow>());
        }
    }
}
