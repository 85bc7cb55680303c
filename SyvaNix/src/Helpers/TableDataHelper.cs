/*
 * Produces display text for tables and their statuses: a label numbered by the table's position,
 * and a localized name for each status.
 */
using Shared.DataStructures;
using Shared.Enums;
using SyvaNix.Properties;

namespace SyvaNix.Helpers;

public static class TableDataHelper
{
    public static string FormatName(TableData tableData)
    {
        if (string.IsNullOrEmpty(tableData.DisplayName))
        {
            // Runs only when DisplayName is null or empty. Underscores become spaces and the text
            // is lower-cased, then the first letter is upper-cased, so ABC_DEF at position 3 gives
            // "3. Abc def". An empty Name makes rawName[0] throw.
            var rawName = tableData.Name.Replace('_', ' ').ToLowerInvariant();
            return tableData.Position + ". " + char.ToUpperInvariant(rawName[0]) + rawName[1..];
        }

        return tableData.Position + ". " + tableData.DisplayName;
    }

    /// <summary>
    /// Maps each listed status to its resource text; any value without a case here shows the
    /// Unknown text instead of throwing.
    /// </summary>
    public static string GetStatusText(TableStatus status)
    {
        return status switch
        {
            TableStatus.Empty => Resources.TableStatus_Empty,
            TableStatus.Loaded => Resources.TableStatus_Loaded,
            TableStatus.Unavailable => Resources.TableStatus_Unavailable,
            TableStatus.Disabled => Resources.TableStatus_Disabled,
            TableStatus.Verified => Resources.TableStatus_Verified,
            TableStatus.WithWarnings => Resources.TableStatus_WithWarnings,
            TableStatus.Error => Resources.TableStatus_Error,
            TableStatus.PrerequisitesWithErrors => Resources.TableStatus_PrerequisitesWithErrors,
            TableStatus.ExportedPartially => Resources.TableStatus_ExportedPartially,
            TableStatus.Exported => Resources.TableStatus_Exported,
            TableStatus.ExportedWithErrors => Resources.TableStatus_ExportedWithErrors,
            TableStatus.NoRowsExported => Resources.TableStatus_NoRowsExported,
            TableStatus.NoMappedRows => Resources.TableStatus_NoMappedRows,
            _ => Resources.TableStatus_Unknown
        };
    }
}
