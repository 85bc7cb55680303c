/*
 * Two enums listing SQL Server login modes and connection encryption modes.
 */
using Shared.Connections.Dbf;

namespace Shared.Connections.MsSql
{
    public enum MsSqlAuthenticationMode
    {
        Windows,
        Sql
    }

    public enum MsSqlEncryptionMode
    {
        Optional,
        Mandatory,
        Strict
    }
}
