namespace UI.Controls.TableEditor.Core;

/// <summary>
/// What happened to a row.
/// </summary>
internal enum TableRowAction
{
    Added,
    Removed,
    DragStarted,
    Drag,
    DragEnded
}
