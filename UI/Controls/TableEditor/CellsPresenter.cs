using System.Windows;
using System.Windows.Controls;
using UI.Controls.TableEditor.Cells;
using UI.Controls.TableEditor.Core;
using UI.Controls.TableEditor.Core.Models;
using UI.Controls.TableEditor.Core.Services;

namespace UI.Controls.TableEditor;

/// <summary>
/// Lays out one cell for each cell of the table, at the offset of its column and of its row in the
/// order of their Index, keeping the cells in step with the table model.
/// </summary>
internal sealed class CellsPresenter : Panel
{
    private TableModel? _table;
    private int _arrangeChildCount;
    private bool _wasColumnTypeChangedBeforeArrange;

    protected override Size MeasureOverride(Size availableSize)
    {
        foreach (UIElement child in Children)
            child.Measure(availableSize);

        return _table is null
            ? new Size()
            : new Size(_table.Columns.Sum(c => c.Width), _table.Rows.Sum(r => r.Height));
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // As with the headers, new cells and the cells of a retyped column jump straight to their
        // place; the others move animated.
        RepositionCells(Children.Count <= _arrangeChildCount && !_wasColumnTypeChangedBeforeArrange);
        _arrangeChildCount = Children.Count;
        _wasColumnTypeChangedBeforeArrange = false;

        return finalSize;
    }

    internal void SetTableModel(TableModel table)
    {
        _table = table;

        Children.Clear();
        foreach (var row in _table.Rows)
            AddCells(row.Cells);

        _table.ColumnChanged       += Table_ColumnChanged;
        _table.RowChanged          += Table_RowChanged;
        _table.ColumnsOrderChanged += Table_OrderChanged;
        _table.RowsOrderChanged    += Table_OrderChanged;
    }

    /// <summary>
    /// A cell of a dragged column or row follows its offset; every other cell goes to the place
    /// that the widths and heights of the columns and rows before it add up to. During a drag only
    /// the dragged cells move, so that the others finish the move an order change started.
    /// </summary>
    private void RepositionCells(bool isAnimated, bool isDraggedOnly = false)
    {
        if (_table is null)
            return;

        var columnStarts = StartOffsets(_table.Columns);
        var rowStarts = StartOffsets(_table.Rows);

        foreach (Cell cell in Children)
        {
            var column = cell.CellModel!.ColumnModel;
            var row = cell.CellModel.RowModel;
            if (isDraggedOnly && !column.IsDragging && !row.IsDragging)
                continue;

            cell.Width = column.Width;
            cell.Height = row.Height;
            cell.Arrange(new Rect(new Size(column.Width, row.Height)));

            var x = column.IsDragging ? column.XOffset : columnStarts[column];
            var y = row.IsDragging ? row.YOffset : rowStarts[row];
            cell.RepositionBehavior.MoveTo(x, y, isAnimated && !column.IsDragging && !row.IsDragging);
        }
    }

    /// <summary>
    /// Where each column or row starts: the sizes of those before it in Index order, added up.
    /// </summary>
    private static Dictionary<IReorderable, double> StartOffsets(IEnumerable<IReorderable> items)
    {
        var starts = new Dictionary<IReorderable, double>();
        var start = 0.0;

        foreach (var item in items.OrderBy(i => i.Index))
        {
            starts[item] = start;
            start += item.Size;
        }

        return starts;
    }

    private void AddCells(IEnumerable<CellModel> cells)
    {
        foreach (var cell in cells)
            Children.Add(CellFactory.Create(cell));
    }

    private void AddColumnCells(ColumnModel column)
    {
        AddCells(_table!.Rows.SelectMany(r => r.Cells).Where(c => c.ColumnModel == column));
    }

    private void RemoveCells(Func<CellModel, bool> isRemoved)
    {
        foreach (var cell in Children.Cast<Cell>().Where(c => isRemoved(c.CellModel!)).ToList())
            Children.Remove(cell);
    }

    /// <summary>
    /// Puts the cells of a dragged column or row above the others while they move.
    /// </summary>
    private void BringToFrontDraggableCells()
    {
        foreach (Cell cell in Children)
            SetZIndex(cell, cell.CellModel!.ColumnModel.IsDragging || cell.CellModel.RowModel.IsDragging ? 1 : 0);
    }

    private void Table_ColumnChanged(object? sender, TableColumnChangedEventArgs e)
    {
        switch (e.Action)
        {
            case TableColumnAction.Added:
                AddColumnCells(e.ColumnModel);
                break;
            case TableColumnAction.Removed:
                RemoveCells(c => c.ColumnModel == e.ColumnModel);
                break;
            case TableColumnAction.TypeChanged:
                // Another type needs cells of another kind.
                _wasColumnTypeChangedBeforeArrange = true;
                RemoveCells(c => c.ColumnModel == e.ColumnModel);
                AddColumnCells(e.ColumnModel);
                break;
            case TableColumnAction.WidthResize:
                RepositionCells(false);
                break;
            case TableColumnAction.Drag:
                RepositionCells(false, isDraggedOnly: true);
                break;
            case TableColumnAction.WidthResizeEnded:
                InvalidateMeasure();
                break;
            case TableColumnAction.DragStarted:
                BringToFrontDraggableCells();
                break;
            case TableColumnAction.DragEnded:
                RepositionCells(true);
                break;
        }
    }

    private void Table_RowChanged(object? sender, TableRowChangedEventArgs e)
    {
        switch (e.Action)
        {
            case TableRowAction.Added:
                AddCells(e.RowModel.Cells);
                break;
            case TableRowAction.Removed:
                RemoveCells(c => c.RowModel == e.RowModel);
                break;
            case TableRowAction.Drag:
                RepositionCells(false, isDraggedOnly: true);
                break;
            case TableRowAction.DragStarted:
                BringToFrontDraggableCells();
                break;
            case TableRowAction.DragEnded:
                RepositionCells(true);
                break;
        }
    }

    private void Table_OrderChanged(object? sender, EventArgs e)
    {
        RepositionCells(true);
    }
}
