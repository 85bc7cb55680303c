/*
 * Holds one row's export outcome: local and export identifiers, resulting status, and any error
 * text.
 */
using Shared.Enums;

namespace SyvaNix.Services.Export
{
    public class ExportedRow
    {
        public object IdLocal { get; set; }
        public object? IdExport { get; set; }
        public RowStatus RowStatus { get; set; }
        public string? ExportError { get; set; }
    }
}
