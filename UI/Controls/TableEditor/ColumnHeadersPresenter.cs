/*
 * Lays out the headers of a TableModel's columns side by side and keeps them in step with the
 * model's column events. SetTableModel builds one ColumnHeader per column and subscribes to the
 * model. Measure sums column widths and sets each header's horizontal drag limits. Arrange places
 * headers in column Index order through each header's RepositionBehavior. Events choose between
 * animated moves, instant moves and a fresh measure pass.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using UI.Behaviors;
using UI.Controls.TableEditor.Core;
using UI.Controls.TableEditor.Core.Models;

namespace UI.Controls.TableEditor;

internal sealed class ColumnHeadersPresenter : Panel
{
    private TableModel? _table;
    /// <summary>
    /// Child count at the last arrange; a higher count now means headers were added, and that
    /// layout is not animated.
    /// </summary>
    private int _arrangeChildCount;
    /// <summary>
    /// Set by a column type change so the next arrange also moves headers without animation; that
    /// arrange clears it.
    /// </summary>
    private bool _wasColumnTypeChangedBeforeArrange;

    public ColumnHeadersPresenter()
    {
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var mySize = new Size();

        foreach (var child in Children)
            ((UIElement?)child)?.Measure(availableSize);

        if (_table is not null)
        {
            // Width is the sum of model column widths, not of header desired widths: columns of
            // 100, 50 and 80 give 230.
            mySize.Width = _table.Columns.Sum(c => c.Width);
            mySize.Height = Children.Count > 0 ? Children[0].DesiredSize.Height : 0.0;

            if (mySize.Height < MinHeight)
                mySize.Height = MinHeight;

            // After the clamp above, the height is at least MinHeight, so this raises MinHeight to
            // it. The header row can therefore grow but never shrink: a first child of 30 sets
            // MinHeight to 30, and a later child of 24 still yields 30.
            MinHeight = mySize.Height > MinHeight ? mySize.Height : MinHeight;
        }

        UpdateXOffsetConstraints(mySize);
            
        return mySize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // Animates only when no headers were added and no type change is pending. The first
        // arrange compares against zero, so the initial headers jump into place.
        RepositionItems(Children.Count <= _arrangeChildCount && !_wasColumnTypeChangedBeforeArrange);
        _arrangeChildCount = Children.Count;
        _wasColumnTypeChangedBeforeArrange = false;
            
        return finalSize;
    }

    private void RepositionItems(bool isAnimated)
    {
        var xOffset = 0.0;
            
        // Running offsets in Index order: widths 100, 50 and 80 give offsets 0, 100 and 150. A
        // header being dragged stays where the pointer holds it, but its width still advances the
        // offset, so the others leave its slot free.
        foreach (var child in Children
                     .Cast<ColumnHeader>()
                     .OrderBy(ch => ch.ColumnModel.Index))
        {
            if (!child.ColumnModel.IsDragging)
            {
                child.Width = child.ColumnModel.Width;
                // Arranged at the origin; the visible position comes from the behavior offset that
                // MoveTo sets.
                child.Arrange(new Rect(new Point(0.0, 0.0), 
                                       new Size(child.ColumnModel.Width, child.DesiredSize.Height)));

                child.RepositionBehavior.MoveTo(xOffset, 0.0, isAnimated);
            }
                
            xOffset += child.ColumnModel.Width;
        }
    }
        
    internal void SetTableModel(TableModel table)
    {
        _table = table;
            
        RefreshColumnHeaders();
            
        _table.ColumnChanged           += Table_ColumnChanged;
        _table.ColumnsOrderChanged     += Table_ColumnsOrderChanged;
    }

    private void RefreshColumnHeaders()
    {
        if (_table is null) 
            return;
            
        Children.Clear();
            
        for (var i = 0; i < _table.Columns.Count; i++)
            AddColumnHeader(_table.Columns[i]);
    }

    private void AddColumnHeader(ColumnModel column)
    {
        var columnHeader = new ColumnHeader(column);
        Children.Add(columnHeader);
    }
        
    private void RemoveColumnHeader(ColumnModel column)
    {
        var columnHeader = Children
            .Cast<ColumnHeader>()
            .FirstOrDefault(ch => ch.ColumnModel == column);

        if (columnHeader is not null)
            Children.Remove(columnHeader);
    }
        
    private void BringToFrontDraggableColumn()
    {
        foreach (ColumnHeader? child in Children)
        {
            if (child is null) continue;
                
            if (child.ColumnModel.IsDragging)
                SetZIndex(child, 1);
            else
                SetZIndex(child, 0);
        }
    }

    private void UpdateXOffsetConstraints(Size mySize)
    {
        foreach (ColumnHeader? child in Children)
        {
            if (child is null) 
                continue;

            // A header may move from 0 to the total width minus its own width, which keeps it
            // inside the row. With a total of 230, a 50-wide column gets a maximum of 180.
            var maxWidth = mySize.Width - child.ColumnModel.Width;
            
            child.RepositionBehavior.MinXOffset = 0.0;
            child.RepositionBehavior.MaxXOffset = maxWidth;
        }
    }
        
    private void RemoveXOffsetConstraints()
    {
        foreach (ColumnHeader? child in Children)
        {
            if (child is null)
                continue;
                
            child.RepositionBehavior.MinXOffset = 0.0;
            child.RepositionBehavior.MaxXOffset = double.PositiveInfinity;
        }
    }

    private void Table_ColumnChanged(object sender, TableColumnChangedEventArgs e)
    {
        switch (e.Action)
        {
            case TableColumnAction.Added:
                AddColumnHeader(e.ColumnModel);
                break;
            case TableColumnAction.Removed:
                RemoveColumnHeader(e.ColumnModel);
                break;
            case TableColumnAction.WidthResizeStarted:
                // Limits are lifted during a width drag so the changing total does not clamp
                // headers. The measure pass after WidthResizeEnded sets them again.
                RemoveXOffsetConstraints();
                break;
            case TableColumnAction.WidthResize:
                // Repositions instantly so neighbouring headers follow the pointer during a
                // resize.
                RepositionItems(false);
                break;
            case TableColumnAction.WidthResizeEnded:
                InvalidateMeasure();
                break;
            case TableColumnAction.DragStarted:
                BringToFrontDraggableColumn();
                break;
            case TableColumnAction.DragEnded:
                RepositionItems(true);
                break;
            case TableColumnAction.TypeChanged:
                _wasColumnTypeChangedBeforeArrange = true;
                InvalidateMeasure();
                break;
            case TableColumnAction.Drag:
                break;
        }
    }
        
    private void Table_ColumnsOrderChanged(object sender, EventArgs e)
    {
        RepositionItems(true);
    }
}
