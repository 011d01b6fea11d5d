using System.Collections.Generic;
using BR.Remote.Serialization;
using Activities.Desktop.Core;
using BR.Metadata;

namespace RemoteExecutor.Serialization
{
    /// <summary>
    /// Support prepare list element property before serialization on other site.
    /// </summary>
    public abstract class ListPropertyConverter<T>:PropertyConverter
    {
        /// <summary>
        /// Changes the list item.
        /// </summary>
        /// <param name="item">Item in list.</param>
        protected abstract T ConvertItem(T item);

        /// <summary>
        /// Checks that converter match to property type.
        /// </summary>
        /// <param name="property">Tested property.</param>
        protected override bool IsMatchCore(IObjectProperty property)
        {
            // Matches any property type implementing IList of T, including arrays and List of T.
            return typeof(IList<T>).IsAssignableFrom(property.Type);
        }

        /// <summary>
        /// Changes the object in order to serialize.
        /// </summary>
        /// <param name="property">Prepared property.</param>
        protected override void PreparePropertyCore(IObjectProperty property)
        {
            if (property.Value is IList<T> list)
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    // Items are replaced in place, so the converted list is the same instance; a
                    // fixed-size list still allows setting items.
                    list[i] = ConvertItem(list[i]);
                }
            }
        }
    }
}
