/*
 * A templated header for one table column that turns pointer gestures into changes on its
 * ColumnModel. The left thumb resizes the preceding column and the right thumb resizes this one,
 * and each marks the resized column as resizing while the drag lasts. Horizontal moves go through
 * a RepositionBehavior that OnApplyTemplate attaches. Bindings copy the behavior's offset and
 * dragging state into the model. The delete button asks the model to remove its column.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;
using UI.Behaviors;
using UI.Controls.TableEditor.Core;
using UI.Controls.TableEditor.Core.Models;

namespace UI.Controls.TableEditor;

[TemplatePart(Name = LeftResizeThumbPartName, Type = typeof(Thumb))]
[TemplatePart(Name = RightResizeThumbPartName, Type = typeof(Thumb))]
[TemplatePart(Name = ElementForDraggingPartName, Type = typeof(FrameworkElement))]
[TemplatePart(Name = DeleteButtonPartName, Type = typeof(Button))]
internal sealed class ColumnHeader : Control
{
    public static readonly DependencyProperty ColumnModelProperty = DependencyProperty.Register(
        nameof(ColumnModel), typeof(ColumnModel), typeof(ColumnHeader));
        
    private const string LeftResizeThumbPartName = "PART_LeftResizeThumb";
    private const string RightResizeThumbPartName = "PART_RightResizeThumb";
    private const string ElementForDraggingPartName = "PART_ElementForDragging";
    private const string DeleteButtonPartName = "PART_DeleteButton";
        
    private Thumb? _leftResizeThumb;
    private Thumb? _rightResizeThumb;
    private FrameworkElement? _elementForDragging;
    private Button? _deleteButton;

    static ColumnHeader()
    { 
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ColumnHeader), new FrameworkPropertyMetadata(typeof(ColumnHeader)));
    }
        
    internal ColumnHeader(ColumnModel columnModel)
    { 
        ColumnModel = columnModel;
        // Created with the header rather than in OnApplyTemplate, so the property is never null
        // and a panel can set offset limits and call MoveTo on it.
        RepositionBehavior = new RepositionBehavior();
    }

    public ColumnModel ColumnModel
    {
        get => (ColumnModel)GetValue(ColumnModelProperty);
        set => SetValue(ColumnModelProperty, value);
    }

    internal RepositionBehavior RepositionBehavior { get; private set; }
        
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        
        _leftResizeThumb = (Thumb?)GetTemplateChild(LeftResizeThumbPartName);
        _rightResizeThumb = (Thumb?)GetTemplateChild(RightResizeThumbPartName);
        _elementForDragging = (FrameworkElement?)GetTemplateChild(ElementForDraggingPartName);
        _deleteButton = (Button?)GetTemplateChild(DeleteButtonPartName);

        _leftResizeThumb.DragStarted += LeftResizeThumb_DragStarted;
        _rightResizeThumb.DragStarted += RightResizeThumb_DragStarted;

        _leftResizeThumb.DragDelta += LeftResizeThumb_DragDelta;
        _rightResizeThumb.DragDelta += RightResizeThumb_DragDelta;

        _leftResizeThumb.DragCompleted += LeftResizeThumb_DragCompleted;
        _rightResizeThumb.DragCompleted += RightResizeThumb_DragCompleted;

        _deleteButton.Click += DeleteButton_Click;
            
        RepositionBehavior.ElementForDragging = _elementForDragging;
        // Only horizontal dragging is enabled, since column headers sit in a single row.
        RepositionBehavior.AllowDragOnXAxis = true;
            
        Interaction.GetBehaviors(this).Add(RepositionBehavior);
        // The model's offset is copied into the behavior before the bindings are set because the
        // bindings run from behavior to model. Binding first would push the behavior's starting
        // offset into the model and lose the column's stored position.
        RepositionBehavior.XOffset = ColumnModel.XOffset;
            
        // One-way bindings with the behavior as source: ColumnModel.XOffset and
        // ColumnModel.IsDragging follow the behavior's values.
        BindingHelper.Bind(RepositionBehavior, nameof(RepositionBehavior.XOffset), 
            ColumnModel, ColumnModel.XOffsetProperty);
        BindingHelper.Bind(RepositionBehavior, nameof(RepositionBehavior.IsDragging), 
            ColumnModel, ColumnModel.IsDraggingProperty);
    }

    private void LeftResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
    {
        if (ColumnModel.PreviousColumn is not null)
            ColumnModel.PreviousColumn.IsResizing = true;
    }

    private void RightResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
    {
        ColumnModel.IsResizing = true;
    }
        
    /// <summary>
    /// Resizes the preceding column by the pointer movement and ignores any result of zero or less.
    /// For example, width 80 with a change of -100 gives -20, which is dropped, so the width stays
    /// 80. The first column has no predecessor, so its left thumb changes nothing.
    /// </summary>
    private void LeftResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
    {
        var previousColumn = ColumnModel.PreviousColumn;

        if (previousColumn is null)
            return;
            
        var width = previousColumn.Width + e.HorizontalChange;
                
        if (width > 0.0)
            previousColumn.Width = width;
    }

    /// <summary>
    /// Same rule applied to this column's own width: width 60 with a change of 15 becomes 75.
    /// </summary>
    private void RightResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
    {
        var width = ColumnModel.Width + e.HorizontalChange;

        if (width > 0.0)
            ColumnModel.Width = width;
    }

    private void LeftResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
    {
        if (ColumnModel.PreviousColumn is not null)
            ColumnModel.PreviousColumn.IsResizing = false;
    }

    private void RightResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
    {
        ColumnModel.IsResizing = false;
    }
        
    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        ColumnModel.Remove();
    }
}
