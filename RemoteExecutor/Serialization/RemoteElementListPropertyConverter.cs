using Activities.Desktop.Core;
using Desktop.Core;

namespace RemoteExecutor.Serialization
{
    /// <summary>
    /// Support prepare element property before serialization on robot site.
    /// </summary>
    public sealed class RemoteElementListPropertyConverter : ListPropertyConverter<UIElement>
    {
        /// <summary>
        /// Changes list item.
        /// </summary>
        /// <param name="item">Prepared element.</param>
        protected override UIElement ConvertItem(UIElement item)
        {
            // Only remote elements are converted; local elements pass through unchanged.
            if (!(item is RemoteElement remoteElement))
            {
                return item;
            }

            return remoteElement.ToUiElement();
        }
    }
}
