/*
 * Stacks headers for a TableModel's rows vertically and keeps them in step with row events. A row
 * whose IsEmpty is true never gets a header. Measure sums all row heights and sets each header's
 * vertical drag limits. Arrange places headers in row Index order through each RepositionBehavior
 * and animates only when no headers were added since the last arrange.
 */
using System.Windows;
using System.Windows.Controls;
using UI.Behaviors;
using UI.Controls.TableEditor.Core;
using UI.Controls.TableEditor.Core.Models;

namespace UI.Controls.TableEditor;

internal sealed class RowHeadersPresenter : Panel
{
    private TableModel? _table;
    private int _arrangeChildCount;

    public RowHeadersPresenter()
    {
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var mySize = new Size();

        foreach (var child in Children)
            ((UIElement?)child)?.Measure(availableSize);

        if (_table is not null)
        {
            mySize.Width = Children.Count > 0 ? Children[0].DesiredSize.Width : 0.0;
            // Height counts every row in the model, including empty rows that have no header.
            mySize.Height = _table.Rows.Sum(r => r.Height);
        }

        UpdateYOffsetConstraints(mySize);
            
        return mySize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // The first arrange compares against zero, so the initial headers are placed without
        // animation.
        RepositionItems(Children.Count <= _arrangeChildCount);
        _arrangeChildCount = Children.Count;
            
        return finalSize;
    }

    private void RepositionItems(bool isAnimated)
    {
        var yOffset = 0.0;
            
        // Running offsets in Index order: heights 30, 40 and 30 give offsets 0, 30 and 70. A
        // dragged header keeps its pointer position but still advances the offset, which leaves
        // its slot free.
        foreach (var child in Children
                     .Cast<RowHeader>()
                     .OrderBy(rh => rh.RowModel.Index))
        {
            if (!child.RowModel.IsDragging)
            {
                child.Height = child.RowModel.Height;
                child.Arrange(new Rect(new Point(0.0, 0.0), 
                                       new Size(child.DesiredSize.Width, child.RowModel.Height)));

                child.RepositionBehavior.MoveTo(0.0, yOffset, isAnimated);
            }
                
            yOffset += child.RowModel.Height;
        }
    }

    internal void SetTableModel(TableModel table)
    {
        _table = table;
            
        RefreshRowHeaders();
            
        _table.RowChanged           += Table_RowChanged;
        _table.RowsOrderChanged     += Table_RowsOrderChanged;
    }

    private void RefreshRowHeaders()
    {
        if (_table is null) 
            return;
            
        Children.Clear();
            
        for (var i = 0; i < _table.Rows.Count; i++)
        {
            var row = _table.Rows[i];
                
            if (!row.IsEmpty)
                AddRowHeader(row);
        }
    }

    private void AddRowHeader(RowModel row)
    {
        var rowHeader = new RowHeader(row);
        Children.Add(rowHeader);
    }
        
    private void RemoveRowHeader(RowModel row)
    {
        // Empty rows never received a header, so there is nothing to remove.
        if (row.IsEmpty)
            return;
            
        var rowHeader = Children
            .Cast<RowHeader>()
            .FirstOrDefault(rh => rh.RowModel == row);
            
        if (rowHeader is not null)
            Children.Remove(rowHeader);
    }
        
    private void BringToFrontDraggableRow()
    {
        foreach (RowHeader? child in Children)
        {
            if (child is null) continue;
                
            if (child.RowModel.IsDragging)
                SetZIndex(child, 1);
            else
                SetZIndex(child, 0);
        }
    }

    private void UpdateYOffsetConstraints(Size mySize)
    {
        // The first empty row, if any; its height is also kept out of reach below the headers.
        var lastRow = _table?.Rows
            .FirstOrDefault(r => r.IsEmpty);

        foreach (RowHeader? child in Children)
        {
            if (child is null) 
                continue;

            // The maximum offset is the total height minus this row's height and minus the empty
            // row's height. For example, three 30-high rows plus a 30-high empty row total 120, so
            // each header can move from 0 to 60, the top of the last real slot.
            var maxHeight = mySize.Height - child.RowModel.Height;
            
            if (lastRow is not null)
                maxHeight -= lastRow.Height;
            
            child.RepositionBehavior.MinYOffset = 0.0;
            child.RepositionBehavior.MaxYOffset = maxHeight;
        }
    }
        
    private void RemoveYOffsetConstraints()
    {
        foreach (RowHeader? child in Children)
        {
            if (child is null) 
                continue;
                
            child.RepositionBehavior.MinYOffset = 0.0;
            child.RepositionBehavior.MaxYOffset = double.PositiveInfinity;
        }
    }

    private void Table_RowChanged(object sender, TableRowChangedEventArgs e)
    {
        switch (e.Action)
        {
            // An Added event creates a header for the added row's PreviousRow, not for the added
            // row itself. It does nothing when there is no previous row.
            case TableRowAction.Added when e.RowModel.PreviousRow is not null:
                AddRowHeader(e.RowModel.PreviousRow);
                break;
            case TableRowAction.Removed:
                RemoveRowHeader(e.RowModel);
                break;
            case TableRowAction.DragStarted:
                BringToFrontDraggableRow();
                break;
            case TableRowAction.DragEnded:
                RepositionItems(true);
                break;
            case TableRowAction.Drag:
                break;
        }
    }
        
    private void Table_RowsOrderChanged(object sender, EventArgs e)
    {
        RepositionItems(true);
    }
}
