using UI.Controls.TableEditor.Core.Models;

namespace UI.Controls.TableEditor.Core;

/// <summary>
/// Data for a row event: what happened and which row it happened to.
/// </summary>
internal sealed class TableRowChangedEventArgs
{
    internal TableRowChangedEventArgs(TableRowAction action, RowModel rowModel)
    {
        Action = action;
        RowModel = rowModel;
    }

    internal TableRowAction Action { get; private set; }
    internal RowModel RowModel { get; private set; }
}
