/*
 * Exports rows from a context and reports failure through the returned Result.
 */
using CSharpFunctionalExtensions;

namespace SyvaNix.Services.Export;

public interface ITableDataExporter
{
    Result<List<ExportedRow>> Export(ExportContext context);
}
