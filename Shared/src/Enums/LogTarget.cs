/*
 * Identifies which log, import or table, a LogChanged event concerns.
 */
namespace Shared.Enums
{
    public enum LogTarget
    {
        Table,
        Import
    }
}
