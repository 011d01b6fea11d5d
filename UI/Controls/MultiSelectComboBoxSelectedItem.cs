/*
 * Shows one selected entry, given by Item, with a template button that removes Item from the
 * SelectedItems list the entry is given. The template must contain a PixUiKitButton under
 * UnselectButtonPartName; OnApplyTemplate finds it and attaches the click handler. Removal acts on
 * the shared list itself, so when that list is an ObservableCollection its change notification
 * lets the list's owner update, as MultiSelectComboBox does for its drop-down list.
 */
using System;

namespace UI.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    [TemplatePart(Name = UnselectButtonPartName, Type = typeof(PixUiKitButton))]
    public class MultiSelectComboBoxSelectedItem : Control
    {
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register(nameof(Item),
                                        typeof(object),
                                        typeof(MultiSelectComboBoxSelectedItem),
                                        new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Typed as IList&lt;object&gt;, so MultiSelectComboBox's
        /// ObservableCollection&lt;object&gt; fits; while null, the button does nothing.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register(nameof(SelectedItems),
                                        typeof(IList<object>),
                                        typeof(MultiSelectComboBoxSelectedItem),
                                        new FrameworkPropertyMetadata(null));

        private const string UnselectButtonPartName = "PART_UnselectButton";

        private PixUiKitButton _unselectButton;

        static MultiSelectComboBoxSelectedItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MultiSelectComboBoxSelectedItem),
                new FrameworkPropertyMetadata(typeof(MultiSelectComboBoxSelectedItem)));
        }

        /// <summary>
        /// Specifies a value which will be used as a Visual for the
        /// MultiSelectComboBoxSelectedItem control. This is a DependencyProperty.
        /// </summary>
        public object Item
        {
            get =>
                GetValue(ItemProperty);
            set =>
                SetValue(ItemProperty, value);
        }

        /// <summary>
        /// Specifies a value which will contain a collection of items
        /// that should appear when the user selects something in a
        /// MultiselectComboBox. This is a DependencyProperty
        /// </summary>
        public IList<object> SelectedItems
        {
            get =>
                (IList<object>)GetValue(SelectedItemsProperty);
            set =>
                SetValue(SelectedItemsProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must supply this part as a PixUiKitButton; a wrong type fails the cast
            // and a missing part makes the subscription throw.
            _unselectButton = (PixUiKitButton)GetTemplateChild(UnselectButtonPartName);
            _unselectButton.Click += HandleUnselectButtonClick;
        }

        private void HandleUnselectButtonClick(
            object sender,
            RoutedEventArgs e)
        {
            // Remove uses the list's own equality. An Item not in the list, or a null
            // SelectedItems, leaves everything unchanged.
            SelectedItems?.Remove(Item);
        }
    }
}
