/*
 * Moves a FrameworkElement by driving a TranslateTransform that is installed as its
 * RenderTransform, either through a mouse drag or through MoveTo. A drag starts on a separate
 * handle element: pressing the left button there records the press point and captures the mouse.
 * Each MouseMove that reaches the associated element then turns the pointer position into new
 * offsets. Every requested offset is clamped to the Min/Max range and stored in XOffset/YOffset
 * before the transform changes. Animated moves use one spline key frame shared by the X and Y
 * animations, and completion handlers write the stored offsets back into the transform.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Xaml.Behaviors;
using Cursors = UI.Styles.Cursors;

namespace UI.Behaviors;

public sealed class RepositionBehavior : Behavior<FrameworkElement> {
    #region Fields
    /// <summary>
    /// The press point, measured relative to the associated element. Later pointer positions
    /// subtract it so the grabbed point stays under the cursor.
    /// </summary>
    private Point _clickPosition;
    private readonly TranslateTransform _targetTransform;
    /// <summary>
    /// This key frame is the only frame in both animations, so its KeySpline and KeyTime apply to X
    /// and Y alike. Its Value is set to the destination just before each BeginAnimation.
    /// </summary>
    private readonly SplineDoubleKeyFrame _keyFrame;
    private readonly DoubleAnimationUsingKeyFrames _xAnimation;
    private readonly DoubleAnimationUsingKeyFrames _yAnimation;
    #endregion

    #region Properties
    /// <summary>
    /// XOffset and YOffset hold the last requested, clamped offset rather than the live transform
    /// value, so during an animation they already hold the destination.
    /// </summary>
    public static readonly DependencyProperty XOffsetProperty = DependencyProperty.Register(nameof(XOffset), typeof(double), typeof(RepositionBehavior), new(0d));
    public static readonly DependencyProperty YOffsetProperty = DependencyProperty.Register(nameof(YOffset), typeof(double), typeof(RepositionBehavior), new(0d));
    public static readonly DependencyProperty MinXOffsetProperty = DependencyProperty.Register(nameof(MinXOffset), typeof(double), typeof(RepositionBehavior), new(0d));
    public static readonly DependencyProperty MinYOffsetProperty = DependencyProperty.Register(nameof(MinYOffset), typeof(double), typeof(RepositionBehavior), new(0d));
    /// <summary>
    /// With the default bounds, offsets must be zero or more and have no upper limit; for example,
    /// a request of -20 becomes 0.
    /// </summary>
    public static readonly DependencyProperty MaxXOffsetProperty = DependencyProperty.Register(nameof(MaxXOffset), typeof(double), typeof(RepositionBehavior), new(double.PositiveInfinity));
    public static readonly DependencyProperty MaxYOffsetProperty = DependencyProperty.Register(nameof(MaxYOffset), typeof(double), typeof(RepositionBehavior), new(double.PositiveInfinity));
    /// <summary>
    /// Both axes default to false, so a drag leaves the offsets unchanged until an axis is enabled.
    /// </summary>
    public static readonly DependencyProperty AllowDragOnXAxisProperty = DependencyProperty.Register(nameof(AllowDragOnXAxis), typeof(bool), typeof(RepositionBehavior), new(false));
    public static readonly DependencyProperty AllowDragOnYAxisProperty = DependencyProperty.Register(nameof(AllowDragOnYAxis), typeof(bool), typeof(RepositionBehavior), new(false));
    /// <summary>
    /// Set by the handle's button-down and button-up handlers; MouseMove only moves the element
    /// while this is true.
    /// </summary>
    public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register(nameof(IsDragging), typeof(bool), typeof(RepositionBehavior), new(false));
    public static readonly DependencyProperty ElementForDraggingProperty = DependencyProperty.Register(nameof(ElementForDragging), typeof(FrameworkElement), typeof(RepositionBehavior), new(null, HandleElementForDraggingPropertyChanged));
    public static readonly DependencyProperty AnimationKeySplineProperty = DependencyProperty.Register(nameof(AnimationKeySpline), typeof(KeySpline), typeof(RepositionBehavior), new(new KeySpline(0.25, 0.1, 0.25, 1), HandleAnimationKeySplinePropertyChanged));
    public static readonly DependencyProperty AnimationKeyTimeProperty = DependencyProperty.Register(nameof(AnimationKeyTime), typeof(KeyTime), typeof(RepositionBehavior), new(KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300)), HandleAnimationKeyTimePropertyChanged));

    public double XOffset {
        get => (double)GetValue(XOffsetProperty);
        set => SetValue(XOffsetProperty, value);
    }

    public double YOffset {
        get => (double)GetValue(YOffsetProperty);
        set => SetValue(YOffsetProperty, value);
    }

    public double MinXOffset {
        get => (double)GetValue(MinXOffsetProperty);
        set => SetValue(MinXOffsetProperty, value);
    }

    public double MinYOffset {
        get => (double)GetValue(MinYOffsetProperty);
        set => SetValue(MinYOffsetProperty, value);
    }

    public double MaxXOffset {
        get => (double)GetValue(MaxXOffsetProperty);
        set => SetValue(MaxXOffsetProperty, value);
    }

    public double MaxYOffset {
        get => (double)GetValue(MaxYOffsetProperty);
        set => SetValue(MaxYOffsetProperty, value);
    }
    
    public bool AllowDragOnXAxis {
        get => (bool)GetValue(AllowDragOnXAxisProperty);
        set => SetValue(AllowDragOnXAxisProperty, value);
    }

    public bool AllowDragOnYAxis {
        get => (bool)GetValue(AllowDragOnYAxisProperty);
        set => SetValue(AllowDragOnYAxisProperty, value);
    }

    public bool IsDragging {
        get => (bool)GetValue(IsDraggingProperty);
        set => SetValue(IsDraggingProperty, value);
    }

    public FrameworkElement ElementForDragging {
        get => (FrameworkElement)GetValue(ElementForDraggingProperty);
        set => SetValue(ElementForDraggingProperty, value);
    }

    public KeySpline AnimationKeySpline
    {
        get => (KeySpline)GetValue(AnimationKeySplineProperty);
        set => SetValue(AnimationKeySplineProperty, value);
    }

    public KeyTime AnimationKeyTime
    {
        get => (KeyTime)GetValue(AnimationKeyTimeProperty);
        set => SetValue(AnimationKeyTimeProperty, value);
    }

    /// <summary>
    /// The key frame reads AnimationKeySpline and AnimationKeyTime here, which are still the
    /// registered defaults; later changes reach the frame through the property-changed callbacks.
    /// </summary>
    public RepositionBehavior() {
        _targetTransform = new TranslateTransform();
        _keyFrame = new SplineDoubleKeyFrame {
            KeySpline = AnimationKeySpline,
            KeyTime = AnimationKeyTime
        };
        _xAnimation = new();
        _xAnimation.KeyFrames.Add(_keyFrame);
        // The completion handlers copy the stored destination into the transform's local X or Y.
        _xAnimation.Completed += XAnimation_Completed;
        _yAnimation = new();
        _yAnimation.KeyFrames.Add(_keyFrame);
        _yAnimation.Completed += YAnimation_Completed;
    }

    public TranslateTransform TargetTransform {
        get => _targetTransform;
    }
    
    protected override void OnAttached() {
        base.OnAttached();
        AttachEventHandlersToElementForDragging();
        AssociatedObject.MouseMove += AssociatedObject_MouseMove;
        // Replaces any RenderTransform the element already had with the behavior's own transform.
        AssociatedObject.RenderTransform = _targetTransform;
    }

    protected override void OnDetaching() {
        base.OnDetaching();
        DetachEventHandlersFromElementForDragging(ElementForDragging);
        AssociatedObject.MouseMove -= AssociatedObject_MouseMove;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Each axis is handled separately, and an axis whose clamped target already equals the
    /// transform's value is skipped. For example, MoveTo(0, 50, true) starting from (0, 0) animates
    /// only Y.
    /// </summary>
    public void MoveTo(double x, double y, bool isAnimated) {
        if (isAnimated) {
            BeginAnimationXOffset(x);
            BeginAnimationYOffset(y);
        } else {
            SetXOffset(x);
            SetYOffset(y);
        }
    }

    /// <summary>
    /// Clamps to [MinXOffset, MaxXOffset]; with Min 0 and Max 100, a request of 150 becomes 100 and
    /// -20 becomes 0.
    /// </summary>
    private void SetXOffset(double x) {
        if (x < MinXOffset) {
            x = MinXOffset;
        } else if (x > MaxXOffset) {
            x = MaxXOffset;
        }

        if (_targetTransform.X != x) {
            XOffset = x;
            // Passing null removes any running X animation. Without this, the animated value would
            // keep overriding the local X assigned next.
            _targetTransform.BeginAnimation(TranslateTransform.XProperty, null);
            _targetTransform.X = x;
        }
    }

    private void SetYOffset(double y) {
        if (y < MinYOffset) {
            y = MinYOffset;
        } else if (y > MaxYOffset) {
            y = MaxYOffset;
        }

        if (_targetTransform.Y != y) {
            YOffset = y;
            _targetTransform.BeginAnimation(TranslateTransform.YProperty, null);
            _targetTransform.Y = y;
        }
    }

    /// <summary>
    /// Clamps the same way as SetXOffset. XOffset takes the destination at once, while the
    /// transform reaches it over AnimationKeyTime along AnimationKeySpline.
    /// </summary>
    private void BeginAnimationXOffset(double x) {
        if (x < MinXOffset) {
            x = MinXOffset;
        } else if (x > MaxXOffset) {
            x = MaxXOffset;
        }

        if (_targetTransform.X != x) {
            XOffset = x;
            _xAnimation.KeyFrames[0].Value = x;
            // With the default handoff, this replaces any running X animation and starts from the
            // current animated value.
            _targetTransform.BeginAnimation(TranslateTransform.XProperty, _xAnimation);
        }
    }

    private void BeginAnimationYOffset(double y) {
        if (y < MinYOffset) {
            y = MinYOffset;
        } else if (y > MaxYOffset) {
            y = MaxYOffset;
        }

        if (_targetTransform.Y != y) {
            YOffset = y;
            _yAnimation.KeyFrames[0].Value = y;
            _targetTransform.BeginAnimation(TranslateTransform.YProperty, _yAnimation);
        }
    }

    /// <summary>
    /// Called on attach and from the ElementForDragging change callback; a null handle leaves
    /// dragging unavailable.
    /// </summary>
    private void AttachEventHandlersToElementForDragging() {
        if (ElementForDragging is not null) {
            ElementForDragging.MouseLeftButtonDown += ElementForDragging_MouseLeftButtonDown;
            ElementForDragging.MouseLeftButtonUp += ElementForDragging_MouseLeftButtonUp;
            ElementForDragging.MouseEnter += ElementForDragging_MouseEnter;
        }
    }

    /// <summary>
    /// Takes the element as a parameter so the change callback can pass the old value, because
    /// ElementForDragging already holds the new one.
    /// </summary>
    private void DetachEventHandlersFromElementForDragging(FrameworkElement? elementForDragging) {
        if (elementForDragging is not null) {
            elementForDragging.MouseLeftButtonDown -= ElementForDragging_MouseLeftButtonDown;
            elementForDragging.MouseLeftButtonUp -= ElementForDragging_MouseLeftButtonUp;
            elementForDragging.MouseEnter -= ElementForDragging_MouseEnter;
        }
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Handlers move from the old element to the new one.
    /// </summary>
    private static void HandleElementForDraggingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        if (d is RepositionBehavior repositionBehavior) {
            repositionBehavior.DetachEventHandlersFromElementForDragging((FrameworkElement?)e.OldValue);
            repositionBehavior.AttachEventHandlersToElementForDragging();
        }
    }

    private static void HandleAnimationKeyTimePropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e) {
        if (d is RepositionBehavior repositionBehavior) {
            // The frame is shared by both axes, so the new timing applies to every later X and Y
            // animation.
            repositionBehavior._keyFrame.KeyTime = (KeyTime)e.NewValue;
        }
    }

    private static void HandleAnimationKeySplinePropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e) {
        if (d is RepositionBehavior repositionBehavior) {
            repositionBehavior._keyFrame.KeySpline = (KeySpline)e.NewValue;
        }
    }

    private void ElementForDragging_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
        // FindResource throws if the key cannot be resolved from the handle's resource scope.
        ElementForDragging.Cursor = (Cursor)ElementForDragging!.FindResource(Cursors.GrabCursor);
        IsDragging = true;
        _clickPosition = e.GetPosition(AssociatedObject);
        // Capturing keeps mouse input, including the button release, coming to the handle even
        // after the pointer leaves it.
        ElementForDragging.CaptureMouse();
    }

    private void ElementForDragging_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
        ElementForDragging.Cursor = (Cursor)ElementForDragging!.FindResource(Cursors.DragCursor);
        IsDragging = false;
        ElementForDragging.ReleaseMouseCapture();
    }

    private void ElementForDragging_MouseEnter(object sender, MouseEventArgs e) {
        ElementForDragging.Cursor = (Cursor)ElementForDragging!.FindResource(Cursors.DragCursor);
    }

    /// <summary>
    /// Example: pressing 30 px from the element's left edge and then moving to X = 130 in the
    /// parent gives dx = 100. If AllowDragOnXAxis is false, dx is the current XOffset, so X does
    /// not move.
    /// </summary>
    private void AssociatedObject_MouseMove(object sender, MouseEventArgs e) {
        if (IsDragging) {
            var mousePosition = e.GetPosition(AssociatedObject.Parent as UIElement);
            var dx = AllowDragOnXAxis ? mousePosition.X - _clickPosition.X : XOffset;
            var dy = AllowDragOnYAxis ? mousePosition.Y - _clickPosition.Y : YOffset;
            SetXOffset(dx);
            SetYOffset(dy);
        }
    }

    /// <summary>
    /// Keeps the transform's local X equal to the destination, so the base value matches the end
    /// value the finished animation shows.
    /// </summary>
    private void XAnimation_Completed(object? sender, EventArgs e) {
        if (_targetTransform is null) {
            return;
        }
        _targetTransform.X = XOffset;
    }

    private void YAnimation_Completed(object? sender, EventArgs e) {
        if (_targetTransform is null) {
            return;
        }

        _targetTransform.Y = YOffset;
    }
    #endregion
}
