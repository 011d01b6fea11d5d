/*
 * A WPF items control whose template must supply a ListBox under DropDownListBoxPartName, with its
 * own SelectedItems collection kept in step with that list box's selection in both directions.
 * Selection changes in the list box add or remove items in SelectedItems and then re-sort them
 * into list order. Adds, removes and resets of SelectedItems are copied back into the list box,
 * and every change refreshes IsAnyItemSelected. A mouse-up on the control toggles IsDropDownOpen.
 * While the drop-down is open, the control captures the mouse over its subtree, so a press outside
 * it closes the drop-down and releases the capture.
 */
namespace UI.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    [TemplatePart(Name = DropDownListBoxPartName, Type = typeof(ListBox))]
    public class MultiSelectComboBox : ItemsControl
    {
        /// <summary>
        /// Registered read-only, so outside code can read SelectedItems but only code holding this
        /// key can replace it; the default is null and the constructor fills it.
        /// </summary>
        public static readonly DependencyPropertyKey SelectedItemsPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(SelectedItems),
                typeof(ObservableCollection<object>),
                typeof(MultiSelectComboBox),
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty IsAnyItemSelectedProperty =
            DependencyProperty.Register(
                "IsAnyItemSelected",
                typeof(bool),
                typeof(MultiSelectComboBox),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register(
                "IsDropDownOpen",
                typeof(bool),
                typeof(MultiSelectComboBox),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register(
                "Watermark",
                typeof(string),
                typeof(MultiSelectComboBox),
                new FrameworkPropertyMetadata(null));

        private const string DropDownListBoxPartName = "PART_DropDownListBox";

        /// <summary>
        /// Null until OnApplyTemplate runs; both selection handlers return early while it is null.
        /// </summary>
        private ListBox _dropDownListBox;

        static MultiSelectComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MultiSelectComboBox),
                new FrameworkPropertyMetadata(typeof(MultiSelectComboBox)));
        }

        public MultiSelectComboBox()
        {
            // ??= keeps any value already present and otherwise gives each instance its own
            // collection; the change handler is attached to whichever collection this leaves, and
            // the private setter is not called anywhere else.
            SelectedItems ??= new ObservableCollection<object>();
            SelectedItems.CollectionChanged +=
                HandleSelectedItemsCollectionChanged;
            // Mouse-up inside the list box is marked handled by HandleDropDownListBoxMouseUp, so
            // only clicks elsewhere on the control reach this toggle.
            MouseUp += HandleMultiSelectComboBoxMouseUp;
            MouseWheel += HandleMultiSelectComboBoxMouseWheel;
        }

        public ObservableCollection<object> SelectedItems
        {
            get =>
                (ObservableCollection<object>)GetValue(SelectedItemsPropertyKey.DependencyProperty);
            private set =>
                SetValue(SelectedItemsPropertyKey, value);
        }

        public bool IsAnyItemSelected
        {
            get => (bool)GetValue(IsAnyItemSelectedProperty);
            set => SetValue(IsAnyItemSelectedProperty, value);
        }

        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            set => SetValue(IsDropDownOpenProperty, value);
        }

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must supply this part as a ListBox; a wrong type fails the cast, and a
            // missing part leaves null so the loop below throws.
            _dropDownListBox = (ListBox)GetTemplateChild(DropDownListBoxPartName);

            // Selections made before the template existed are pushed into the list box.
            // SelectionChanged is subscribed only after this loop, so these adds do not flow back
            // into SelectedItems.
            foreach (var selectedItem in SelectedItems)
            {
                _dropDownListBox.SelectedItems.Add(selectedItem);
            }

            _dropDownListBox.SelectionChanged +=
                HandleDropDownListBoxSelectionChanged;
            _dropDownListBox.MouseUp +=
                HandleDropDownListBoxMouseUp;
        }

        private void HandleDropDownListBoxSelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            if (_dropDownListBox == null)
                return;

            bool selectedItemChanged = false;

            // Contains checks keep SelectedItems free of duplicates and skip items it already
            // holds, such as ones echoed back after HandleSelectedItemsCollectionChanged wrote
            // them into the list box.
            foreach (var addedItem in e.AddedItems)
            {
                if (!SelectedItems.Contains(addedItem))
                {
                    SelectedItems.Add(addedItem);
                    selectedItemChanged = true;
                }
            }

            foreach (var removedItem in e.RemovedItems)
            {
                if (SelectedItems.Contains(removedItem))
                {
                    SelectedItems.Remove(removedItem);
                    selectedItemChanged = true;
                }
            }

            // Sorting keeps SelectedItems in list order: picking the item at list index 3 and then
            // the one at index 1 leaves them ordered 1, 3.
            if (selectedItemChanged)
            {
                SortSelectedItems(_dropDownListBox.Items);
            }

            // While open, capture and the outside-click handler are set again after each selection
            // change; the helper removes its handler before adding it, so this leaves one handler.
            if (IsDropDownOpen)
            {
                AddClickOutsideOfControlHandler();
            }
        }

        /// <summary>
        /// Orders a snapshot of SelectedItems by each item's index in the list box's items, then
        /// moves each into slot i in turn. Items not in the list get IndexOf -1 and come first.
        /// Example: SelectedItems [C, A] with list [A, B, C] sorts to [A, C]; i=0 moves A from 1 to
        /// 0, i=1 leaves C at 1. The Move notifications only refresh IsAnyItemSelected in
        /// HandleSelectedItemsCollectionChanged.
        /// </summary>
        private void SortSelectedItems(
            ItemCollection dropDownListBoxItems)
        {
            var sortedSelectedItems =
                SelectedItems.OrderBy(dropDownListBoxItems.IndexOf).ToList();

            for (int i = 0; i < sortedSelectedItems.Count; i++)
            {
                SelectedItems.Move(
                    SelectedItems.IndexOf(sortedSelectedItems[i]),
                    i);
            }
        }

        private void HandleDropDownListBoxMouseUp(
            object sender,
            MouseButtonEventArgs e)
        {
            // Marking the list box's mouse-up handled stops it bubbling to this control's MouseUp
            // handler, so picking items does not toggle the drop-down.
            e.Handled = true;
        }

        private void HandleSelectedItemsCollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // Updated on every change, including moves and changes made before the template is
            // applied, so bindings on this flag follow the collection.
            IsAnyItemSelected = SelectedItems.Any();

            // Before the template is applied there is no list box; OnApplyTemplate copies the
            // collection into it later.
            if (_dropDownListBox == null)
                return;

            // Add and Remove are copied into the list box, and a Reset such as Clear() clears its
            // selection.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _dropDownListBox.SelectedItems.Clear();
            }

            if (e.Action == NotifyCollectionChangedAction.Add &&
                e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    _dropDownListBox.SelectedItems.Add(item);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove &&
                e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    _dropDownListBox.SelectedItems.Remove(item);
                }
            }
        }

        private void HandleMultiSelectComboBoxMouseUp(
            object sender,
            MouseButtonEventArgs e)
        {
            // Any mouse-up on the control that the list box does not mark handled toggles the
            // drop-down; closing it releases the capture that opening took.
            IsDropDownOpen = !IsDropDownOpen;

            if (IsDropDownOpen)
            {
                AddClickOutsideOfControlHandler();
            }
            else
            {
                ReleaseMouseCapture();
            }
        }

        private void AddClickOutsideOfControlHandler()
        {
            // SubTree capture keeps mouse input going to elements inside this control, such as the
            // list box, while presses outside raise PreviewMouseDownOutsideCapturedElement on it.
            Mouse.Capture(this, CaptureMode.SubTree);
            // handledEventsToo is true, so outside clicks already handled elsewhere still close
            // the drop-down. The handler is removed before it is added, so it runs once a click.
            RemoveHandler(
                Mouse.PreviewMouseDownOutsideCapturedElementEvent,
                new MouseButtonEventHandler(HandleClickOutsideOfControl));
            AddHandler(
                Mouse.PreviewMouseDownOutsideCapturedElementEvent,
                new MouseButtonEventHandler(HandleClickOutsideOfControl),
                true);
        }

        private void HandleClickOutsideOfControl(
            object sender,
            MouseButtonEventArgs e)
        {
            // The handler stays attached after closing; without capture the outside event is not
            // raised, and the next open removes and re-adds it.
            IsDropDownOpen = false;
            ReleaseMouseCapture();
        }

        /// <summary>
        /// While open, wheel input is marked handled so it stops bubbling to this control's
        /// ancestors.
        /// </summary>
        private void HandleMultiSelectComboBoxMouseWheel(
            object sender,
            MouseWheelEventArgs e)
        {
            if (IsDropDownOpen)
            {
                e.Handled = true;
            }
        }
    }
}
