/*
 * A tree-view container with an IsMultiSelected flag and a reference to the owning
 * MultiSelectTreeView, which it also gives to the child containers it creates. The flag and the
 * tree's SelectedItems list are kept in step both ways. A flag change adds or removes the item's
 * DataContext in the list, and a new DataContext reads its flag from the list, which covers a
 * container that receives a different data item.
 */
namespace UI.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public sealed class MultiSelectTreeViewItem : TreeViewItem
    {
        public static readonly DependencyProperty IsMultiSelectedProperty =
            DependencyProperty.Register("IsMultiSelected", typeof(bool), typeof(MultiSelectTreeViewItem),
                new FrameworkPropertyMetadata(false, OnIsMultiSelectedChanged));

        /// <summary>
        /// Set once in the constructor; the constructor is internal, so containers are created only
        /// inside this assembly, as by the tree's container factories.
        /// </summary>
        private readonly MultiSelectTreeView _treeView;

        static MultiSelectTreeViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MultiSelectTreeViewItem),
                new FrameworkPropertyMetadata(typeof(MultiSelectTreeViewItem)));
            DataContextProperty.OverrideMetadata(typeof(MultiSelectTreeViewItem),
                                                 new FrameworkPropertyMetadata(null, OnDataContextChanged));
        }

        internal MultiSelectTreeViewItem(MultiSelectTreeView treeView)
        {
            _treeView = treeView;
        }

        private static void OnDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var treeViewItem = (MultiSelectTreeViewItem)d;
            var treeView = treeViewItem._treeView;

            // With no bound list or a null new context, the flag keeps its current value.
            if (treeView.SelectedItems != null && e.NewValue != null)
            {
                treeViewItem.IsMultiSelected = treeView.SelectedItems.Contains(e.NewValue);
            }
        }

        public bool IsMultiSelected
        {
            get => (bool)GetValue(IsMultiSelectedProperty);
            set => SetValue(IsMultiSelectedProperty, value);
        }

        private static void OnIsMultiSelectedChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var treeViewItem = (MultiSelectTreeViewItem)d;
            var selectedItems = treeViewItem._treeView.SelectedItems;

            // Without a list or a DataContext the flag still changes, but nothing is recorded.
            if (selectedItems == null || treeViewItem.DataContext == null)
            {
                return;
            }

            // Contains checks keep the list free of duplicates and turn writes coming back from
            // the tree's collection handler into no-ops.
            if (e.NewValue is true)
            {
                if (!selectedItems.Contains(treeViewItem.DataContext))
                {
                    selectedItems.Add(treeViewItem.DataContext);
                }
            }
            else if (e.NewValue is false)
            {
                if (selectedItems.Contains(treeViewItem.DataContext))
                {
                    selectedItems.Remove(treeViewItem.DataContext);
                }
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Nested containers share the same tree reference, so items at any depth update the
            // same SelectedItems.
            return new MultiSelectTreeViewItem(_treeView);
        }
    }
}
