/*
 * Lists the outcomes of an export attempt, including rows filtered out.
 */
namespace SyvaNix.Enums
{
    public enum ExportResult
    {
        Success,
        FilteredOut,
        Error,
    }
}
