/*
 * A row-status filter choice shown as text plus a bracketed count; a null Status means no
 * filtering.
 */
using Shared.Enums;

namespace SyvaNix.ViewModels.TablePreview
{
    public class StatusFilterOption
    {
        public RowStatus? Status { get; set; }

        public string DisplayText { get; set; } = "";

        public int Count { get; set; }

        public string Display => $"{DisplayText} ({Count})";
    }
}
