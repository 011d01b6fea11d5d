using Activities.Desktop.Core;
using Desktop.Core;

namespace RemoteExecutor.Serialization
{
    /// <summary>
    /// Support prepare element property before serialization on robot site.
    /// </summary>
    public sealed class UIElementListPropertyConverter : ListPropertyConverter<UIElement>
    {
        /// <summary>
        /// Changes list item.
        /// </summary>
        /// <param name="item">Prepared element.</param>
        protected override UIElement ConvertItem(UIElement item)
        {
            // Items that are already remote are kept, so running the conversion twice does no
            // harm.
            if (item is RemoteElement)
            {
                return item;
            }

            return item.ToRemoteElement();
        }
    }
}
