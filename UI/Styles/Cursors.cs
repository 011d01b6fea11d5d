using System.Windows;

namespace UI.Styles;

/// <summary>
/// Resource keys of the cursors that Themes/Generic.xaml holds.
/// </summary>
public static class Cursors {
    /// <summary>
    /// Cursor while an element is held for dragging.
    /// </summary>
    public static readonly ComponentResourceKey GrabCursor = new(typeof(Cursors), nameof(GrabCursor));

    /// <summary>
    /// Cursor over an element that can be dragged.
    /// </summary>
    public static readonly ComponentResourceKey DragCursor = new(typeof(Cursors), nameof(DragCursor));
}
