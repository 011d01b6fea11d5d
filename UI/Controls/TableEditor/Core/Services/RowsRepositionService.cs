using UI.Controls.TableEditor.Core.Models;

namespace UI.Controls.TableEditor.Core.Services;

internal sealed class RowsRepositionService {
    /// <summary>
    /// Puts the dragged row in the place its offset has reached; the empty row stays last.
    /// </summary>
    internal void ReorderRows(TableModel table, out bool isReordered) {
        isReordered = Reordering.MoveDraggedItem(table.Rows.Where(r => !r.IsEmpty));
    }
}
