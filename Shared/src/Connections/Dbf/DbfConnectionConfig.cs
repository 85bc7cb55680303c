/*
 * DBF connection settings, adding nothing to the shared file-based ones.
 */
namespace Shared.Connections.Dbf
{
    public class DbfConnectionConfig : BaseFileConnectionConfig
    {
    }
}
