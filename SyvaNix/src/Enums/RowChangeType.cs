/*
 * Names the two kinds of row change: modification or deletion.
 */
namespace SyvaNix.Enums;

public enum RowChangeType
{
    Modified,
    Deleted,
}
