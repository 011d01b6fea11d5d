using System.Windows;
using UI.Controls.TableEditor.Core.Services;

namespace UI.Controls.TableEditor.Core.Models;

/// <summary>
/// One row of the table, with a cell for each column. A DependencyObject, since its header binds
/// YOffset and IsDragging into it; each change raises the table's RowChanged. The empty row, always
/// last, takes new input.
/// </summary>
internal sealed class RowModel : DependencyObject, IComparable<RowModel>, IReorderable {
    internal static readonly DependencyProperty YOffsetProperty = DependencyProperty.Register(
        nameof(YOffset), typeof(double), typeof(RowModel), new(0d, HandleYOffsetChanged));

    internal static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register(
        nameof(IsDragging), typeof(bool), typeof(RowModel), new(false, HandleIsDraggingChanged));

    private readonly TableModel _table;

    internal RowModel(TableModel table, int index, bool isEmpty) {
        _table = table;
        Index = index;
        IsEmpty = isEmpty;
    }

    internal double Height { get; } = 30.0;

    /// <summary>
    /// Place in the display order, from 0.
    /// </summary>
    public int Index { get; set; }

    internal bool IsEmpty { get; set; }

    internal List<CellModel> Cells { get; } = new();

    public double YOffset {
        get => (double)GetValue(YOffsetProperty);
        set => SetValue(YOffsetProperty, value);
    }

    public bool IsDragging {
        get => (bool)GetValue(IsDraggingProperty);
        set => SetValue(IsDraggingProperty, value);
    }

    /// <summary>
    /// The row just before this one in display order, or null for the first.
    /// </summary>
    internal RowModel? PreviousRow => _table.Rows.FirstOrDefault(r => r.Index == Index - 1);

    double IReorderable.Offset => YOffset;
    double IReorderable.Size => Height;

    internal void Remove() {
        _table.ColumnsRowsService.RemoveRow(this);
    }

    public int CompareTo(RowModel? other) => Index.CompareTo(other?.Index);

    private static void HandleYOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        var row = (RowModel)d;
        if (row.IsDragging) {
            row._table.RaiseRowChanged(new TableRowChangedEventArgs(TableRowAction.Drag, row));
        }
    }

    private static void HandleIsDraggingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        var row = (RowModel)d;
        row._table.RaiseRowChanged(new TableRowChangedEventArgs(
            (bool)e.NewValue ? TableRowAction.DragStarted : TableRowAction.DragEnded, row));
    }
}
