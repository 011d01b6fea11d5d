/*
 * Carries which column action happened and the column it concerns; both are set once in the
 * constructor and cannot change afterwards.
 */
using UI.Controls.TableEditor.Core.Models;

namespace UI.Controls.TableEditor.Core;

internal sealed class TableColumnChangedEventArgs
{
    internal TableColumnChangedEventArgs(TableColumnAction action, ColumnModel columnModel)
    {
        Action = action;
        ColumnModel = columnModel;
    }

    internal TableColumnAction Action { get; private set; }
    internal ColumnModel ColumnModel { get; private set; }
}
