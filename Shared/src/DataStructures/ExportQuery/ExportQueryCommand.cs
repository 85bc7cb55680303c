/*
 * Pairs a query text with its source and an optional parameters string, all settable after
 * construction.
 */
namespace Shared.DataStructures.ExportQuery
{
    public class ExportQueryCommand(ExportQuerySource source, string query, string? parameters = null)
    {
        public ExportQuerySource Source { get; set; } = source;
        public string Query { get; set; } = query;
        public string? Parameters { get; set; } = parameters;
    }
}
