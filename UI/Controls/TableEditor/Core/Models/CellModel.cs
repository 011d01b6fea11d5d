using UI.Controls.TableEditor.Core.Services;

namespace UI.Controls.TableEditor.Core.Models;

/// <summary>
/// The value where a row and a column meet, always of its column's type or null.
/// </summary>
internal sealed class CellModel : IComparable<CellModel> {
    private readonly TableModel _table;
    private object? _value;

    internal CellModel(TableModel table, ColumnModel columnModel, RowModel rowModel, object? value) {
        _table = table;
        ColumnModel = columnModel;
        RowModel = rowModel;
        _value = value;
    }

    public ColumnModel ColumnModel { get; }
    public RowModel RowModel { get; }

    /// <summary>
    /// A value that doesn't convert to the column's type isn't kept, and the table says so.
    /// </summary>
    public object? Value {
        get => _value;
        set {
            if (!ColumnsRowsService.TryConvert(value, ColumnModel.SelectedType!, out var converted)) {
                _table.RaiseNotificationOccurred($"'{value}' is not a value of type {ColumnModel.SelectedType!.Name} for column '{ColumnModel.Name}'.");
                return;
            }

            if (Equals(converted, _value)) {
                return;
            }

            _value = converted;
            _table.RaiseCellValueChanged(this);
        }
    }

    /// <summary>
    /// Converts the value to its column's type, clearing it when it doesn't convert.
    /// </summary>
    /// <returns>False when the value was cleared.</returns>
    internal bool ConvertToColumnType() {
        var isConverted = ColumnsRowsService.TryConvert(_value, ColumnModel.SelectedType!, out var converted);
        _value = converted;
        return isConverted;
    }

    /// <summary>
    /// Cells sort in the order of their columns.
    /// </summary>
    public int CompareTo(CellModel? other) => ColumnModel.CompareTo(other?.ColumnModel);
}
