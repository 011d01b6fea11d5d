using BR.Metadata;
using BR.Remote.Serialization;
using Activities.Desktop.Core;
using Desktop.Core;

namespace RemoteExecutor.Serialization
{
    /// <summary>
    /// Support prepare element property before serialization on robot site.
    /// </summary>
    public sealed class RemoteElementPropertyConverter:PropertyConverter
    {
        /// <summary>
        /// Checks that converter match to property type.
        /// </summary>
        /// <param name="property">Tested property.</param>
        /// <returns>Result of checking.</returns>
        protected override bool IsMatchCore(IObjectProperty property) =>property.Type== typeof(UIElement);
         

        /// <summary>
        /// Changes the remote runtime elements ro ui elements.
        /// </summary>
        /// <param name="property">Prepared property.</param>
        protected override void PreparePropertyCore(IObjectProperty property)
        {

            // Replaces a remote element with a local one; other values, including null, are left
            // as they are.
            if (property.Value is RemoteElement remoteElement)
            {
                property.Value = remoteElement.ToUiElement();
            }
        }
    }
}
