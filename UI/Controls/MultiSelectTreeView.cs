/*
 * Adds multi-selection to a WPF TreeView through an IsMultiSelected flag on each
 * MultiSelectTreeViewItem container, separate from the tree view's built-in single selection.
 * Mouse and keyboard handlers set the flags by plain, Ctrl-toggle and Shift-range rules around an
 * anchor item. Each flag change is written by the item into the bound SelectedItems list as its
 * DataContext, and changes made to that list come back through a weak collection-changed
 * subscription and are matched to containers by DataContext. Every walk goes through
 * EnumerateItemsRecursively, so only containers that have been generated take part.
 */
namespace UI.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class MultiSelectTreeView : TreeView
    {
        /// <summary>
        /// Start point of Shift ranges. SelectSingleItem sets it; a Ctrl toggle sets it only when
        /// there is none and the item became selected, and clears it when nothing stays selected.
        /// While it is null, range selection does nothing.
        /// </summary>
        private MultiSelectTreeViewItem _anchorItem;
        /// <summary>
        /// On every change of the bound list, the callback moves the collection-changed
        /// subscription to the new list and rebuilds the flags from it.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
           DependencyProperty.Register("SelectedItems", typeof(IList), typeof(MultiSelectTreeView),
               new FrameworkPropertyMetadata(null, OnSelectedItemsChanged));

        static MultiSelectTreeView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MultiSelectTreeView),
                new FrameworkPropertyMetadata(typeof(MultiSelectTreeView)));
        }

        public IList SelectedItems
        {
            get => (IList)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var treeView = (MultiSelectTreeView)d;
            if (e.OldValue is INotifyCollectionChanged oldCollectionChanged)
            {
                // CollectionChangedEventManager holds the subscription weakly, so the list does
                // not keep this tree view alive.
                CollectionChangedEventManager.RemoveHandler(oldCollectionChanged,
                                                            treeView.NotifyCollectionChangedHandler);
            }

            if (e.NewValue is INotifyCollectionChanged newCollectionChanged)
            {
                CollectionChangedEventManager.AddHandler(newCollectionChanged,
                                                         treeView.NotifyCollectionChangedHandler);
            }

            // The containers' flags are rebuilt from the new list, as for a Reset of it.
            treeView.NotifyCollectionChangedHandler(treeView,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Top-level containers get this tree so they can reach SelectedItems; each container
            // passes the same reference on to the children it creates.
            return new MultiSelectTreeViewItem(this);
        }

        /// <summary>
        /// Keys are handled only when the source is one of these containers. Up and Down find the
        /// visible neighbour: with no modifier it becomes the only selected item, with Ctrl only
        /// focus moves, and with Shift the range from the anchor is selected. Other modifier
        /// combinations leave the event unhandled. Ctrl+Space toggles the focused item and Ctrl+A
        /// selects all visible items.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.OriginalSource is not MultiSelectTreeViewItem item)
            {
                return;
            }

            MultiSelectTreeViewItem nextFocusItem = null;

            switch (e.Key)
            {
                case Key.Up:
                    nextFocusItem = GetRelativeItem(item, -1);
                    break;
                case Key.Down:
                    nextFocusItem = GetRelativeItem(item, 1);
                    break;
                case Key.Space:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        ToggleSingleItem(item);
                        e.Handled = true;
                    }
                    break;
                case Key.A:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        SelectAll();
                        e.Handled = true;
                    }
                    break;
            }

            // Past either end GetRelativeItem returns null, and keys other than Up and Down leave
            // it null, so nothing else happens here.
            if (nextFocusItem == null)
            {
                return;
            }

            switch (Keyboard.Modifiers)
            {
                case ModifierKeys.None:
                    SelectSingleItem(nextFocusItem);
                    nextFocusItem.Focus();
                    e.Handled = true;
                    break;

                case ModifierKeys.Control:
                    nextFocusItem.Focus();
                    e.Handled = true;
                    break;

                case ModifierKeys.Shift:
                    SelectMultipleItemsContinuously(nextFocusItem);
                    nextFocusItem.Focus();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// On left-button release over a container, Ctrl toggles it, Shift selects the range from
        /// the anchor, and any other modifier state, Ctrl+Shift included, selects just that item.
        /// Releases outside any container are ignored.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            var treeViewItem = FindParentTreeViewItem(e.OriginalSource);

            if (treeViewItem == null)
            {
                return;
            }

            switch (Keyboard.Modifiers)
            {
                case ModifierKeys.Control:
                    ToggleSingleItem(treeViewItem);
                    return;

                case ModifierKeys.Shift:
                    SelectMultipleItemsContinuously(treeViewItem);
                    return;

                default:
                    SelectSingleItem(treeViewItem);
                    return;
            }
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            var treeViewItem = FindParentTreeViewItem(e.OriginalSource);

            if (treeViewItem == null)
            {
                return;
            }

            // Right-pressing an item that is already selected keeps the current multi-selection;
            // pressing an unselected item makes it the only selection and the new anchor.
            if (!treeViewItem.IsMultiSelected)
            {
                SelectSingleItem(treeViewItem);
            }
        }

        /// <summary>
        /// Walks every container in display order and flips middleIsSelected at the anchor and at
        /// the target, so the items between them are selected and all others cleared, whichever
        /// comes first. Example: order A, B, C, D, E with anchor D and target B gives A off, B on,
        /// C on, D on, E off. The anchor is not moved, so later Shift actions extend from the same
        /// point.
        /// </summary>
        public void SelectMultipleItemsContinuously(
            MultiSelectTreeViewItem treeViewItem)
        {
            if (_anchorItem == null)
            {
                return;
            }

            if (_anchorItem == treeViewItem)
            {
                SelectSingleItem(treeViewItem);
                return;
            }

            bool middleIsSelected = false;

            foreach (var item in EnumerateItemsRecursively())
            {
                if (item == treeViewItem ||
                    item == _anchorItem)
                {
                    middleIsSelected = !middleIsSelected;
                    item.IsMultiSelected = true;
                }

                else
                {
                    // Hidden children of a collapsed item are cleared, not taken into the range.
                    item.IsMultiSelected = middleIsSelected && item.IsVisible;
                }
            }
        }

        /// <summary>
        /// Clears every other flag, and the item becomes the anchor for later Shift ranges.
        /// </summary>
        public void SelectSingleItem(MultiSelectTreeViewItem treeViewItem)
        {
            foreach (var item in EnumerateItemsRecursively())
            {
                item.IsMultiSelected = treeViewItem == item;
            }

            _anchorItem = treeViewItem;
        }

        /// <summary>
        /// Flips one flag and leaves the others alone. The emptiness test uses SelectedItems when
        /// it is bound, which the item's change callback has already updated if the item has a
        /// DataContext. Without a bound list it scans the flags instead.
        /// </summary>
        public void ToggleSingleItem(MultiSelectTreeViewItem treeViewItem)
        {
            treeViewItem.IsMultiSelected = !treeViewItem.IsMultiSelected;

            if (_anchorItem == null)
            {
                if (treeViewItem.IsMultiSelected)
                {
                    _anchorItem = treeViewItem;
                }
            }
            else if (SelectedItems == null
                         ? !EnumerateItemsRecursively().Any(item => item.IsMultiSelected)
                         : SelectedItems.Count == 0)
            {
                _anchorItem = null;
            }
        }

        /// <summary>
        /// Only visible items are selected, so the children of collapsed items keep their flags;
        /// the anchor is not changed.
        /// </summary>
        public void SelectAll()
        {
            foreach (var item in EnumerateItemsRecursively().Where(item => item.IsVisible))
            {
                item.IsMultiSelected = true;
            }
        }

        /// <summary>
        /// Each cleared flag removes its DataContext from SelectedItems through the item's change
        /// callback.
        /// </summary>
        public void DeSelectAll()
        {
            foreach (var item in EnumerateItemsRecursively())
            {
                item.IsMultiSelected = false;
            }
        }

        /// <summary>
        /// Visible neighbour in flattened display order, or null past either end.
        /// </summary>
        private T GetRelativeItem<T>(
            T item,
            int relativePosition)
            where T : ItemsControl
        {
            // Filtering to visible items skips the children of collapsed items, so Up and Down
            // move through the rows as they appear. An item not in the list gives IndexOf -1 and
            // falls through to the default.
            T[] items = EnumerateItemsRecursively<T>(this).Where(i => i.IsVisible).ToArray();

            int indexOfItem = Array.IndexOf(items, item);

            if (indexOfItem >= 0)
            {
                int relativeItemIndex = indexOfItem + relativePosition;

                if (relativeItemIndex >= 0 &&
                    relativeItemIndex < items.Length)
                {
                    return items[relativeItemIndex];
                }
            }

            return default;
        }

        private IEnumerable<MultiSelectTreeViewItem> EnumerateItemsRecursively()
        {
            return EnumerateItemsRecursively<MultiSelectTreeViewItem>(this);
        }

        private static IEnumerable<T> EnumerateItemsRecursively<T>(
            ItemsControl parentItem)
            where T : ItemsControl
        {
            // Only realized containers are visited, the hidden children of a collapsed item among
            // them; virtualized rows with no container are skipped.
            int index = 0;

            while (index < parentItem.Items.Count)
            {
                // ContainerFromIndex gives null for an item with no generated container; the type
                // check then skips that item and its whole subtree.
                var containerItem = parentItem.ItemContainerGenerator
                    .ContainerFromIndex(index);

                if (containerItem is T result)
                {
                    // Each parent is yielded before its children, which gives the depth-first
                    // display order that Shift ranges and Up/Down depend on.
                    yield return result;

                    foreach (var childItem in EnumerateItemsRecursively<T>(result))
                    {
                        yield return childItem;
                    }
                }

                index++;
            }
        }

        private static MultiSelectTreeViewItem FindParentTreeViewItem(
            object eventSource)
        {
            if (eventSource is not DependencyObject source)
            {
                return null;
            }

            return source.FindVisualAncestor<MultiSelectTreeViewItem>();
        }

        /// <summary>
        /// Yields each element whose DataContext is the same reference as some data item; both
        /// sides are typed object, so == compares references. An element matching a data item that
        /// appears twice in the list is yielded twice, and setting its flag twice gives the same
        /// result as once. The scan is lazy and costs elements times data items.
        /// </summary>
        private static IEnumerable<T> JoinOnDataContext<T>(
            IEnumerable<T> elements,
            IEnumerable dataItems)
            where T : FrameworkElement
        {
            foreach (var element in elements)
            {
                foreach (var dataItem in dataItems)
                {
                    if (element.DataContext == dataItem)
                    {
                        yield return element;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors changes of the bound list into container flags. Move has no case, since order
        /// does not affect the flags. Each flag write calls the item's change callback, whose
        /// Contains checks stop it from changing the list again.
        /// </summary>
        private void NotifyCollectionChangedHandler(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in JoinOnDataContext(EnumerateItemsRecursively(), e.NewItems))
                    {
                        item.IsMultiSelected = true;
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in JoinOnDataContext(EnumerateItemsRecursively(), e.OldItems))
                    {
                        item.IsMultiSelected = false;
                    }

                    break;
                // New items are applied after old ones, so a data item that is both replaced and
                // added back ends up selected.
                case NotifyCollectionChangedAction.Replace:
                    foreach (var item in EnumerateItemsRecursively())
                    {
                        foreach (var oldItem in e.OldItems)
                        {
                            if (item.DataContext == oldItem)
                            {
                                item.IsMultiSelected = false;
                            }
                        }

                        foreach (var newItem in e.NewItems)
                        {
                            if (item.DataContext == newItem)
                            {
                                item.IsMultiSelected = true;
                            }
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    if (SelectedItems != null)
                    {
                        foreach (var item in EnumerateItemsRecursively())
                        {
                            item.IsMultiSelected = SelectedItems.Contains(item.DataContext);
                        }
                    }
                    else
                    {
                        DeSelectAll();
                    }

                    break;
            }
        }
    }
}
