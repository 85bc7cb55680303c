/*
 * Common settings for file-based connections: a base folder, a root, a map of tables to files and
 * a field separator.
 */
using System.Collections.Generic;

namespace Shared.Connections
{
    public abstract class BaseFileConnectionConfig : IConnectionConfig
    {
        public string? BaseFolder { get; set; }
        public string? Root { get; set; }
        public Dictionary<string, string>? TableFiles { get; set; }
        public char Separator { get; set; }
    }
}
