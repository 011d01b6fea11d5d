using Activities.Desktop.Core;
using BR.Metadata;
using BR.Remote.Serialization;
using Desktop.Core;

namespace RemoteExecutor.Serialization
{
    /// <summary>
    /// Support prepare element property before serialization on robot site.
    /// </summary>
    public sealed class UIElementPropertyConverter:PropertyConverter
    {
        /// <summary>
        /// Checks that converter match to property type.
        /// </summary>
        /// <param name="property">Tested property.</param>
        /// <returns>Result of checking.</returns>
        protected override bool IsMatchCore(IObjectProperty property) =>property.Type== typeof(UIElement);
         

        /// <summary>
        /// Changes the ui elements to remote runtime elements.
        /// </summary>
        /// <param name="property">Prepared property.</param>
        protected override void PreparePropertyCore(IObjectProperty property)
        {

            // Null values and elements that are already remote are left untouched.
            if (property.Value is UIElement uiElement && !(uiElement is RemoteElement))
            {
                property.Value = uiElement.ToRemoteElement();
            }
        }
    }
   
}
