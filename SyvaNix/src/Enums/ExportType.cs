/*
 * Names the export target kinds: an MS SQL database or an API.
 */
namespace SyvaNix.Enums
{
    public enum ExportType
    {
        MsSql,
        Api,
    }
}
