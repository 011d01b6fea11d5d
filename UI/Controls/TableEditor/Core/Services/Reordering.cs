namespace UI.Controls.TableEditor.Core.Services;

/// <summary>
/// A column or a row as the reposition services see it: its place in the display order, and its
/// offset and size along the axis it is dragged on.
/// </summary>
internal interface IReorderable {
    int Index { get; set; }
    bool IsDragging { get; }
    double Offset { get; }
    double Size { get; }
}

internal static class Reordering {
    /// <summary>
    /// Gives the dragged item the place that its offset has reached: it passes a neighbour once its
    /// near edge passes the middle of that neighbour. The indexes are renumbered from 0.
    /// </summary>
    /// <returns>Whether the order changed.</returns>
    internal static bool MoveDraggedItem(IEnumerable<IReorderable> items) {
        var ordered = items.OrderBy(i => i.Index).ToList();
        var dragged = ordered.FirstOrDefault(i => i.IsDragging);
        if (dragged is null) {
            return false;
        }

        var start = 0.0;
        var newIndex = 0;
        foreach (var item in ordered) {
            if (item != dragged) {
                // An item before the dragged one stays before it until the dragged one's start
                // passes its middle; an item after it comes before once the dragged one's end does.
                var middle = start + item.Size / 2;
                var isBefore = item.Index < dragged.Index
                    ? dragged.Offset > middle
                    : dragged.Offset + dragged.Size > middle;
                if (isBefore) {
                    newIndex++;
                }
            }

            start += item.Size;
        }

        if (newIndex == ordered.IndexOf(dragged)) {
            return false;
        }

        ordered.Remove(dragged);
        ordered.Insert(newIndex, dragged);
        for (var i = 0; i < ordered.Count; i++) {
            ordered[i].Index = i;
        }

        return true;
    }
}
