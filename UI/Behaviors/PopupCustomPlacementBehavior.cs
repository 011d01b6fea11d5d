/*
 * Places a Popup directly below its placement target, with the popup's right edge lined up with
 * the target's right edge. Attaching switches the popup to relative placement and hooks Opened.
 * Each time the popup opens, the offsets are recomputed from the rendered sizes of the target and
 * the popup's child at that moment.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace UI.Behaviors;

public class PopupCustomPlacementBehavior : Behavior<Popup> {

    public static readonly DependencyProperty PopupCustomPlacementProperty =
        DependencyProperty.Register(
            nameof(PopupCustomPlacement), typeof(PopupCustomPlacement), typeof(PopupCustomPlacementBehavior),
            new(PopupCustomPlacement.BottomRight));

    public PopupCustomPlacement PopupCustomPlacement {
        get => (PopupCustomPlacement)GetValue(PopupCustomPlacementProperty);
        set => SetValue(PopupCustomPlacementProperty, value);
    }

    protected override void OnAttached() {
        base.OnAttached();
        // Relative placement measures the offsets from the target's top-left corner, and the
        // arithmetic in AlignPopupToBottomRight relies on that.
        AssociatedObject.Placement = PlacementMode.Relative;
        AssociatedObject.Opened += HandlePopupOpened;
    }

    protected override void OnDetaching() {
        base.OnDetaching();
        AssociatedObject.Opened -= HandlePopupOpened;
    }

    private void HandlePopupOpened(object? sender, EventArgs e) {
        AlignPopup();
    }

    private void AlignPopup() {
        // Only BottomRight has an alignment routine; any other value leaves the offsets as they
        // were.
        if (PopupCustomPlacement == PopupCustomPlacement.BottomRight) {
            AlignPopupToBottomRight();
        }
    }

    private void AlignPopupToBottomRight() {
        var placementTarget = AssociatedObject.PlacementTarget;
        var popupChild = AssociatedObject.Child;
        // Without a target or a child, nothing is changed and the previous offsets stay.
        if (placementTarget is not null && popupChild is not null) {
            AssociatedObject.VerticalOffset = placementTarget.RenderSize.Height;
            // Example: a target 200 wide with a child 150 wide gives an offset of 50, so the right
            // edges meet; a child wider than the target gives a negative offset and reaches
            // further left.
            AssociatedObject.HorizontalOffset = placementTarget.RenderSize.Width - popupChild.RenderSize.Width;
        }
    }
}
