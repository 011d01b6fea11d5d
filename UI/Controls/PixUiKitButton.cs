/*
 * A Button with extra dependency properties for an icon geometry, an icon style, a corner radius
 * and a pressed flag, for its style and template to bind to. IsMouseDown is set true on a preview
 * mouse-down of any button and false on a preview mouse-up or when the pointer leaves. The
 * handlers that do this are attached when the template is applied, so the flag does not follow the
 * mouse before then.
 */
namespace UI.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public class PixUiKitButton : Button
    {
        /// <summary>
        /// AffectsRender asks for a new render pass whenever the geometry changes.
        /// </summary>
        public static readonly DependencyProperty IconDataProperty =
            DependencyProperty.Register(
                nameof(IconData),
                typeof(Geometry),
                typeof(PixUiKitButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IconStyleProperty =
            DependencyProperty.Register(
                nameof(IconStyle),
                typeof(Style),
                typeof(PixUiKitButton),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The default is a CornerRadius of zero on every corner.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(
                nameof(CornerRadius),
                typeof(CornerRadius),
                typeof(PixUiKitButton),
                new FrameworkPropertyMetadata(new CornerRadius(), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// It can also be set from outside, but the handlers below overwrite it on the next press,
        /// release or leave.
        /// </summary>
        public static readonly DependencyProperty IsMouseDownProperty =
            DependencyProperty.Register(
                nameof(IsMouseDown),
                typeof(bool),
                typeof(PixUiKitButton),
                new FrameworkPropertyMetadata(false));

        static PixUiKitButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PixUiKitButton),
                new FrameworkPropertyMetadata(typeof(PixUiKitButton)));
        }

        /// <summary>
        /// <para>Gets or sets the geometry used to draw the button icon.</para>
        /// </summary>
        public Geometry IconData
        {
            get => (Geometry)GetValue(IconDataProperty);
            set => SetValue(IconDataProperty, value);
        }

        /// <summary>
        /// <para>Gets or sets the style which is applied to the button icon.</para>
        /// </summary>
        public Style IconStyle
        {
            get => (Style)GetValue(IconStyleProperty);
            set => SetValue(IconStyleProperty, value);
        }

        /// <summary>
        /// <para>Gets or sets a value that indicates corner radius that can be applied to the button.</para>
        /// </summary>
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// <para>Gets or sets a value that indicates button is pressed or not.</para>
        /// </summary>
        public bool IsMouseDown
        {
            get => (bool)GetValue(IsMouseDownProperty);
            set => SetValue(IsMouseDownProperty, value);
        }

        /// <summary>
        /// Each template application adds another set of subscriptions; every handler writes a
        /// constant, so extra copies give the same result.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PreviewMouseDown += HandlePreviewMouseDown;
            PreviewMouseUp += HandlePreviewMouseUp;
            MouseLeave += HandleMouseLeave;
        }

        /// <summary>
        /// Preview events tunnel down from the root, so a press anywhere inside the button's
        /// template sets the flag before elements inside it see the event.
        /// </summary>
        private void HandlePreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SetValue(IsMouseDownProperty, true);
        }

        private void HandlePreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            SetValue(IsMouseDownProperty, false);
        }

        /// <summary>
        /// Leaving while a mouse button is still held clears the flag.
        /// </summary>
        private void HandleMouseLeave(object sender, MouseEventArgs e)
        {
            SetValue(IsMouseDownProperty, false);
        }
    }
}
