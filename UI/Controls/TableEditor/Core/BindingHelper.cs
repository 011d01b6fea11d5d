/*
 * Sets a one-way binding so the target dependency property follows the named property on the
 * source object, overwriting the target each time the source changes.
 */
using System.Windows;
using System.Windows.Data;

namespace UI.Controls.TableEditor.Core;

internal static class BindingHelper
{
    internal static void Bind(object source, string sourceProperty, DependencyObject target, DependencyProperty targetProperty)
    {
        var binding = new Binding
        {
            Source = source,
            Path = new PropertyPath(sourceProperty),
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };

        BindingOperations.SetBinding(target, targetProperty, binding);
    }
}
