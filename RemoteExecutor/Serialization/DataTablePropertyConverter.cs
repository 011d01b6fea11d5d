using System;
using System.Data;
using System.IO;
using BR.Metadata;
using BR.Remote.Serialization;

namespace RemoteExecutor.Serialization
{
    /// <summary>
    /// Support prepare data table property before serialization on robot site.
    /// </summary>
    public sealed class DataTablePropertyConverter : PropertyConverter
    {
        /// <summary>
        /// Checks that converter match to property type.
        /// </summary>
        /// <param name="property">Tested property.</param>
        /// <returns>Result of checking.</returns>
        protected override bool IsMatchCore(IObjectProperty property) => property.Type == typeof(DataTable);

        /// <summary>
        /// Changes the object in order to serialize.
        /// </summary>
        /// <param name="property">Prepared property.</param>
        protected override void PreparePropertyCore(IObjectProperty property)
        {
            // remote serialization of data table not working without table name
            if (property.Value is DataTable table && string.IsNullOrEmpty(table.TableName))
            {
                // Gives an unnamed table a random file-style name, such as an eight-character name
                // with a three-character extension, which is enough for serialization.
                table.TableName = Path.GetRandomFileName();
            }
        }
    }
}
