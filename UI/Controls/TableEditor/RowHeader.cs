/*
 * A templated header for one table row: the vertical counterpart of the column header, without
 * resize thumbs. OnApplyTemplate attaches a RepositionBehavior to the drag part and limits it to
 * the Y axis. It then binds the behavior's offset and dragging state one-way into the RowModel.
 * The delete button asks the row model to remove its row.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using UI.Behaviors;
using UI.Controls.TableEditor.Core;
using UI.Controls.TableEditor.Core.Models;

namespace UI.Controls.TableEditor;

[TemplatePart(Name = ElementForDraggingPartName, Type = typeof(FrameworkElement))]
[TemplatePart(Name = DeleteButtonPartName, Type = typeof(Button))]
internal sealed class RowHeader : Control
{
    public static readonly DependencyProperty RowModelProperty = DependencyProperty.Register(
        nameof(RowModel), typeof(RowModel), typeof(RowHeader));
        
    private const string ElementForDraggingPartName = "PART_ElementForDragging";
    private const string DeleteButtonPartName = "PART_DeleteButton";

    private FrameworkElement? _elementForDragging;
    private Button? _deleteButton;

    static RowHeader()
    { 
        DefaultStyleKeyProperty.OverrideMetadata(typeof(RowHeader), new FrameworkPropertyMetadata(typeof(RowHeader)));
    }
        
    internal RowHeader(RowModel rowModel)
    { 
        RowModel = rowModel;
        // Exists from construction, so the presenter can set limits on it and call MoveTo at any
        // time.
        RepositionBehavior = new RepositionBehavior();
    }

    public RowModel RowModel
    {
        get => (RowModel)GetValue(RowModelProperty);
        set => SetValue(RowModelProperty, value);
    }
        
    internal RepositionBehavior RepositionBehavior { get; private set; }
        
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
            
        _elementForDragging = (FrameworkElement?)GetTemplateChild(ElementForDraggingPartName);
        _deleteButton = (Button?)GetTemplateChild(DeleteButtonPartName);

        _deleteButton.Click += DeleteButton_Click;
            
        RepositionBehavior.ElementForDragging = _elementForDragging;
        RepositionBehavior.AllowDragOnYAxis = true;
            
        Interaction.GetBehaviors(this).Add(RepositionBehavior);
        // Copies the stored offset into the behavior before binding, because the bindings run from
        // behavior to model and would otherwise replace the row's position with the behavior's
        // starting value.
        RepositionBehavior.YOffset = RowModel.YOffset;
            
        BindingHelper.Bind(RepositionBehavior, nameof(RepositionBehavior.YOffset), 
            RowModel, RowModel.YOffsetProperty);
        BindingHelper.Bind(RepositionBehavior, nameof(RepositionBehavior.IsDragging), 
            RowModel, RowModel.IsDraggingProperty);
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        RowModel.Remove();
    }
}
