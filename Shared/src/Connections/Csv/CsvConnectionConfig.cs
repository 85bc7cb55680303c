/*
 * Configuration for CSV connections; it adds no members of its own to BaseFileConnectionConfig.
 */
using Shared.Connections.Dbf;

namespace Shared.Connections.Csv
{
    public class CsvConnectionConfig : BaseFileConnectionConfig
    {
    }
}
