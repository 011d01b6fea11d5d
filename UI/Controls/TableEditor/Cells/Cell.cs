/*
 * Base class for table-editor cell controls. Each cell holds the CellModel it shows and creates
 * its own RepositionBehavior, so the cell can be moved through that behavior's transform.
 */
using System.Windows;
using UI.Controls.TableEditor.Core.Models;
using UI.Behaviors;
using Microsoft.Xaml.Behaviors;

namespace UI.Controls.TableEditor.Cells;
internal abstract class Cell : System.Windows.Controls.Control {
        
    public static readonly DependencyProperty CellModelProperty = DependencyProperty.Register(
        nameof(CellModel), typeof(CellModel), typeof(Cell), new(null));

    public CellModel? CellModel {
        get => (CellModel)GetValue(CellModelProperty);
        set => SetValue(CellModelProperty, value);
    }
        
    static Cell() {
        // Overriding the default style key makes WPF look up a style keyed by this type.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Cell), new FrameworkPropertyMetadata(typeof(Cell)));
    }

    internal Cell(CellModel cellModel) {
        CellModel = cellModel;
        RepositionBehavior = new RepositionBehavior();
        // Adding the behavior to the collection attaches it, which replaces the cell's
        // RenderTransform.
        Interaction.GetBehaviors(this).Add(RepositionBehavior);
    }
    
    internal RepositionBehavior RepositionBehavior { get; private set; }
}
