using UI.Controls.TableEditor.Core.Models;

namespace UI.Controls.TableEditor.Core.Services;

internal sealed class ColumnsRepositionService {
    /// <summary>
    /// Puts the dragged column in the place its offset has reached.
    /// </summary>
    internal void ReorderColumns(TableModel table, out bool isReordered) {
        isReordered = Reordering.MoveDraggedItem(table.Columns);
    }
}
