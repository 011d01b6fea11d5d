/*
 * Column state changes go through setters that return early on an unchanged value, so a
 * ColumnChanged event fires only for a real change. The action in each event tells CellsPresenter
 * what to do: rebuild the column's cells, reposition all cells, move only the dragged ones, raise
 * them above the others or remeasure. Offset and size are exposed through IReorderable, which lets
 * columns be reordered and laid out the same way as rows.
 */
using System.Windows;
using UI.Controls.TableEditor.Core.Services;

namespace UI.Controls.TableEditor.Core.Models;

/// <summary>
/// One column of the table. A DependencyObject, since its header binds XOffset and IsDragging into
/// it; each change raises the table's ColumnChanged.
/// </summary>
internal sealed class ColumnModel : DependencyObject, IComparable<ColumnModel>, IReorderable {
    /// <summary>
    /// A change of XOffset raises Drag only while IsDragging is true, so setting it outside a drag
    /// moves no cells.
    /// </summary>
    internal static readonly DependencyProperty XOffsetProperty = DependencyProperty.Register(
        nameof(XOffset), typeof(double), typeof(ColumnModel), new(0d, HandleXOffsetChanged));

    /// <summary>
    /// Turning true raises DragStarted, which lifts the column's cells above the others; turning
    /// false raises DragEnded, which animates every cell to its place.
    /// </summary>
    internal static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register(
        nameof(IsDragging), typeof(bool), typeof(ColumnModel), new(false, HandleIsDraggingChanged));

    /// <summary>
    /// Every column starts this wide, whatever its type.
    /// </summary>
    private const double DefaultWidth = 120.0;
    private readonly TableModel _table;
    private Type? _selectedType;
    private double _width = DefaultWidth;
    private bool _isResizing;

    internal ColumnModel(TableModel table, string name, Type selectedType, int index) {
        _table = table;
        _selectedType = selectedType;
        Name = name;
        Index = index;
    }

    public string Name { get; }

    /// <summary>
    /// A new type converts the column's values; those that don't convert are cleared.
    /// </summary>
    public Type? SelectedType {
        get => _selectedType;
        set {
            // A null assignment leaves the current type in place, so cells can still convert their
            // values to it.
            if (value is null || value == _selectedType) {
                return;
            }

            _selectedType = value;
            // Conversion runs before TypeChanged, so the cells CellsPresenter rebuilds for this
            // column already hold converted values, with nulls where conversion failed.
            _table.ColumnsRowsService.ConvertColumnCells(this);
            _table.RaiseColumnChanged(new TableColumnChangedEventArgs(TableColumnAction.TypeChanged, this));
        }
    }

    internal double Width {
        get => _width;
        set {
            // A resize step that reports the same width raises no WidthResize, so the cells are
            // not repositioned.
            if (value == _width) {
                return;
            }

            _width = value;
            _table.RaiseColumnChanged(new TableColumnChangedEventArgs(TableColumnAction.WidthResize, this));
        }
    }

    internal bool IsResizing {
        get => _isResizing;
        set {
            if (value == _isResizing) {
                return;
            }

            _isResizing = value;
            // CellsPresenter remeasures its total size on WidthResizeEnded; while the resize runs,
            // each WidthResize repositions the cells.
            _table.RaiseColumnChanged(new TableColumnChangedEventArgs(
                value ? TableColumnAction.WidthResizeStarted : TableColumnAction.WidthResizeEnded, this));
        }
    }

    /// <summary>
    /// Place in the display order, from 0.
    /// </summary>
    public int Index { get; set; }

    public double XOffset {
        get => (double)GetValue(XOffsetProperty);
        set => SetValue(XOffsetProperty, value);
    }

    public bool IsDragging {
        get => (bool)GetValue(IsDraggingProperty);
        set => SetValue(IsDraggingProperty, value);
    }

    /// <summary>
    /// The column just before this one in display order, or null for the first.
    /// </summary>
    internal ColumnModel? PreviousColumn => _table.Columns.FirstOrDefault(c => c.Index == Index - 1);

    /// <summary>
    /// Reordering and CellsPresenter read these to handle columns and rows alike along their own
    /// axis.
    /// </summary>
    double IReorderable.Offset => XOffset;
    double IReorderable.Size => Width;

    internal void Remove() {
        _table.ColumnsRowsService.RemoveColumn(this);
    }

    /// <summary>
    /// When other is null, int.CompareTo receives null and returns 1, so the column sorts after
    /// null.
    /// </summary>
    public int CompareTo(ColumnModel? other) => Index.CompareTo(other?.Index);

    private static void HandleXOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        var column = (ColumnModel)d;
        if (column.IsDragging) {
            column._table.RaiseColumnChanged(new TableColumnChangedEventArgs(TableColumnAction.Drag, column));
        }
    }

    private static void HandleIsDraggingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        var column = (ColumnModel)d;
        column._table.RaiseColumnChanged(new TableColumnChangedEventArgs(
            (bool)e.NewValue ? TableColumnAction.DragStarted : TableColumnAction.DragEnded, column));
    }
}
