/*
 * The three connection kinds a plugin reports, each carrying its display text in a Description
 * attribute.
 */
using System.ComponentModel;

namespace Shared.Enums
{
    public enum ConnectionType
    {
        [Description("Plik lokalny CSV")]
        FileCsv,
        [Description("Plik lokalny DBF")]
        FileDbf,
        [Description("Microsoft SQL Server")]
        MsSql,
    }
}
