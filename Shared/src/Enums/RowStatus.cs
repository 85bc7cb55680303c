/*
 * Per-row states for validation and export, with ExportedWithWarning variants paralleling
 * Exported, ExportedError, ExportedFilteredOut and NotMapped.
 */
namespace Shared.Enums
{
    public enum RowStatus
    {
        New,
        Critical,
        Skipped,
        Valid,
        Exported,
        ExportedError,
        ExportedFilteredOut,
        NotMapped,
        Warning,
        ExportedWithWarning,
        ExportedWithWarningError,
        ExportedWithWarningFilteredOut,
        ExportedWithWarningNotMapped,
    }
}
