/*
 * Keeps a standalone ScrollBar and a ScrollViewer in step in both directions. The bar's range is
 * bound one-way to the viewer's scrollable extent and viewport along the bar's orientation. When
 * the viewer scrolls, its offset is copied into the bar's Value; when the user scrolls the bar,
 * the viewer scrolls. Subscriptions are redone whenever the behavior attaches or the ScrollViewer
 * property changes, removing handlers before adding them so none are doubled.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace UI.Behaviors;

public sealed class ScrollBarSyncBehavior : Behavior<ScrollBar>  {
    #region Properties
    public static readonly DependencyProperty ScrollViewerProperty = DependencyProperty.Register(
        nameof(ScrollViewer), typeof(ScrollViewer), typeof(ScrollBarSyncBehavior), new(null, ScrollViewerPropertyChanged));

    public ScrollViewer ScrollViewer {
        get => (ScrollViewer)GetValue(ScrollViewerProperty);
        set => SetValue(ScrollViewerProperty, value);
    }
    #endregion

    #region Constructors
    public ScrollBarSyncBehavior() { }
    #endregion

    protected override void OnAttached() {
        base.OnAttached();
        AssociatedObject.Minimum = 0;
        // These are fixed steps: a track click pages by 242 and an arrow click moves by 16,
        // whatever the viewport size.
        AssociatedObject.LargeChange = 242;
        AssociatedObject.SmallChange = 16;
        // Removing first prevents a second subscription when the property callback has already
        // subscribed the viewer before attach.
        UnsubscribeFromEvents();
        SubscribeToEvents();
        UpdateBindings();
    }

    protected override void OnDetaching() {
        base.OnDetaching();
        UnsubscribeFromEvents();
    }

    #region Methods
    private static void ScrollViewerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        if (d is not ScrollBarSyncBehavior scrollBarSyncBehavior) {
            return;
        }

        // ScrollViewer already holds the new value, so the old viewer's handler is removed through
        // the old value.
        if (e.OldValue is ScrollViewer oldScrollViewer) {
            oldScrollViewer.ScrollChanged -= scrollBarSyncBehavior.ScrollViewer_ScrollChanged;
        }

        // Removing a handler that was never added is a no-op, so this reset is harmless on the
        // first call.
        scrollBarSyncBehavior.UnsubscribeFromEvents();
        scrollBarSyncBehavior.SubscribeToEvents();
        scrollBarSyncBehavior.UpdateBindings();
    }

    /// <summary>
    /// Maximum follows ScrollableWidth or ScrollableHeight (extent minus viewport), so Value covers
    /// exactly the viewer's valid offsets, and ViewportSize sizes the thumb. Orientation is read
    /// only here, so changing it later keeps the earlier bindings.
    /// </summary>
    private void UpdateBindings() {
        if (ScrollViewer is null) {
            return;
        }

        if (AssociatedObject is null) {
            return;
        }

        if (AssociatedObject.Orientation == Orientation.Horizontal) {
            AssociatedObject.SetBinding(
                RangeBase.MaximumProperty,
                new Binding("ScrollableWidth") {
                    Source = ScrollViewer,
                    Mode = BindingMode.OneWay
                });
            AssociatedObject.SetBinding(
                ScrollBar.ViewportSizeProperty,
                new Binding("ViewportWidth") {
                    Source = ScrollViewer,
                    Mode = BindingMode.OneWay
                });
        } else {
            AssociatedObject.SetBinding(
                RangeBase.MaximumProperty,
                new Binding("ScrollableHeight") {
                    Source = ScrollViewer,
                    Mode = BindingMode.OneWay
                });
            AssociatedObject.SetBinding(
                ScrollBar.ViewportSizeProperty,
                new Binding("ViewportHeight") {
                    Source = ScrollViewer,
                    Mode = BindingMode.OneWay
                });
        }
    }

    private void UnsubscribeFromEvents() {
        if (ScrollViewer is not null) {
            ScrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
        }

        if (AssociatedObject is not null) {
            AssociatedObject.Scroll -= ScrollBar_ScrollChanged;
        }
    }

    private void SubscribeToEvents() {
        if (ScrollViewer is not null) {
            ScrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
        }

        if (AssociatedObject is not null) {
            AssociatedObject.Scroll += ScrollBar_ScrollChanged;
        }
    }

    /// <summary>
    /// Setting Value in code does not raise the bar's Scroll event, so this handler and
    /// ScrollBar_ScrollChanged do not feed each other in a loop.
    /// </summary>
    private void ScrollViewer_ScrollChanged(object? sender, ScrollChangedEventArgs e) {
        if (AssociatedObject.Orientation == Orientation.Horizontal) {
            AssociatedObject.Value = ScrollViewer.HorizontalOffset;
        } else {
            AssociatedObject.Value = ScrollViewer.VerticalOffset;
        }
    }

    /// <summary>
    /// Because Maximum is bound to the viewer's scrollable size, e.NewValue is already in the
    /// viewer's offset units.
    /// </summary>
    private void ScrollBar_ScrollChanged(object? sender, ScrollEventArgs e) {
        if (AssociatedObject.Orientation == Orientation.Horizontal) {
            ScrollViewer.ScrollToHorizontalOffset(e.NewValue);
        } else {
            ScrollViewer.ScrollToVerticalOffset(e.NewValue);
        }
    }
    #endregion
}
