using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UI.Controls
{
    /// <summary>
    /// Lookless icon; its template draws Data and uses Stretch and IsStroked.
    /// </summary>
    public sealed class PathIcon : Control
    {
        public static readonly DependencyProperty DataProperty
            = DependencyProperty.Register(
                nameof(Data),
                typeof(Geometry),
                typeof(PathIcon),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StretchProperty
            = DependencyProperty.Register(
                nameof(Stretch),
                typeof(Stretch),
                typeof(PathIcon),
                new FrameworkPropertyMetadata(Stretch.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsStrokedProperty
            = DependencyProperty.Register(
                nameof(IsStroked),
                typeof(bool),
                typeof(PathIcon),
                new FrameworkPropertyMetadata(false));

        static PathIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PathIcon),
                new FrameworkPropertyMetadata(typeof(PathIcon)));
        }

        /// <summary>
        /// <para>Geometry used to define the shape of the path.</para>
        /// </summary>
        public Geometry Data
        {
            get => (Geometry)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        /// <summary>
        /// <para>
        /// <b>Stretch</b> is used to determine how the content is resized to fill the
        /// destination rect. By default, this property is set to <see cref="Stretch.None"/>
        /// </para>
        /// </summary>
        public Stretch Stretch
        {
            get => (Stretch)GetValue(StretchProperty);
            set => SetValue(StretchProperty, value);
        }

        /// <summary>
        /// <para>
        /// Allows one to override the default IsStroked on the geometry.
        /// By default, this property is set to <c>false</c>
        /// </para>
        /// </summary>
        public bool IsStroked
        {
            get => (bool)GetValue(IsStrokedProperty);
            set => SetValue(IsStrokedProperty, value);
        }
    }
}
