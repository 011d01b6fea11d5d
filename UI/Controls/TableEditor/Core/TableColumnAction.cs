namespace UI.Controls.TableEditor.Core;

/// <summary>
/// What happened to a column.
/// </summary>
internal enum TableColumnAction
{
    Added,
    Removed,
    WidthResizeStarted,
    WidthResize,
    WidthResizeEnded,
    DragStarted,
    Drag,
    DragEnded,
    TypeChanged
}
