using System.Data;
using System.Globalization;
using UI.Controls.TableEditor.Core.Models;

namespace UI.Controls.TableEditor.Core.Services;

/// <summary>
/// Adds and removes the table's columns and rows, keeping a cell for each column in every row, the
/// indexes running from 0 in display order, and one empty row last for new input.
/// </summary>
internal sealed class ColumnsRowsService {
    private const string DefaultColumnName = "Column";
    private readonly TableModel _table;

    internal ColumnsRowsService(TableModel table) {
        _table = table;
        _table.CellValueChanged += Table_CellValueChanged;
    }

    /// <summary>
    /// Replaces the table's columns and rows with those of the DataTable, plus the empty row.
    /// </summary>
    internal void InitFromDataTable(DataTable dataTable) {
        foreach (var row in _table.Rows.ToList()) {
            RemoveRowCore(row);
        }

        foreach (var column in _table.Columns.ToList()) {
            RemoveColumn(column);
        }

        foreach (DataColumn dataColumn in dataTable.Columns) {
            AddColumnCore(dataColumn.ColumnName, dataColumn.DataType);
        }

        // A deleted DataRow has no values to show.
        foreach (var dataRow in dataTable.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted)) {
            AddRow(dataRow.ItemArray.Select(v => v is DBNull ? null : v).ToList(), false);
        }

        AddEmptyRow();
    }

    /// <summary>
    /// Adds a column last: with no name, the first free one of Column1, Column2 ...; with no type,
    /// string. A name already taken adds nothing and the table says so.
    /// </summary>
    internal void AddColumn(string? name, Type? type) {
        if (name is null) {
            var number = _table.Columns.Count + 1;
            while (_table.Columns.Any(c => c.Name == DefaultColumnName + number)) {
                number++;
            }

            name = DefaultColumnName + number;
        } else if (_table.Columns.Any(c => c.Name == name)) {
            _table.RaiseNotificationOccurred($"A column named '{name}' already exists.");
            return;
        }

        AddColumnCore(name, type ?? typeof(string));
    }

    internal void RemoveColumn(ColumnModel column) {
        if (!_table.Columns.Remove(column)) {
            return;
        }

        foreach (var other in _table.Columns.Where(c => c.Index > column.Index)) {
            other.Index--;
        }

        foreach (var row in _table.Rows) {
            row.Cells.RemoveAll(c => c.ColumnModel == column);
        }

        _table.RaiseColumnChanged(new TableColumnChangedEventArgs(TableColumnAction.Removed, column));
    }

    /// <summary>
    /// Removes a row; the empty row stays.
    /// </summary>
    internal void RemoveRow(RowModel row) {
        if (!row.IsEmpty) {
            RemoveRowCore(row);
        }
    }

    /// <summary>
    /// Converts the column's values to its new type; the table says how many were cleared.
    /// </summary>
    internal void ConvertColumnCells(ColumnModel column) {
        var clearedCount = _table.Rows
            .Select(r => r.Cells.First(c => c.ColumnModel == column))
            .Count(c => !c.ConvertToColumnType());

        if (clearedCount > 0) {
            _table.RaiseNotificationOccurred(
                $"{clearedCount} value(s) of column '{column.Name}' are not of type {column.SelectedType!.Name} and were cleared.");
        }
    }

    /// <summary>
    /// Converts a value to the type; null and an empty string give null.
    /// </summary>
    /// <returns>False when the value is not of that type.</returns>
    internal static bool TryConvert(object? value, Type type, out object? converted) {
        converted = null;
        if (value is null or "") {
            return true;
        }

        try {
            converted = Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
            return true;
        } catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException) {
            return false;
        }
    }

    private void AddColumnCore(string name, Type type) {
        var column = new ColumnModel(_table, name, type, _table.Columns.Count);
        _table.Columns.Add(column);

        foreach (var row in _table.Rows) {
            row.Cells.Add(new CellModel(_table, column, row, null));
        }

        _table.RaiseColumnChanged(new TableColumnChangedEventArgs(TableColumnAction.Added, column));
    }

    private void AddEmptyRow() {
        AddRow(_table.Columns.Select(_ => (object?)null).ToList(), true);
    }

    /// <summary>
    /// Adds a row last, with its values in the order of the columns' indexes.
    /// </summary>
    private void AddRow(IList<object?> values, bool isEmpty) {
        var row = new RowModel(_table, _table.Rows.Count, isEmpty);
        foreach (var column in _table.Columns) {
            row.Cells.Add(new CellModel(_table, column, row, values[column.Index]));
        }

        _table.Rows.Add(row);
        _table.RaiseRowChanged(new TableRowChangedEventArgs(TableRowAction.Added, row));
    }

    private void RemoveRowCore(RowModel row) {
        if (!_table.Rows.Remove(row)) {
            return;
        }

        foreach (var other in _table.Rows.Where(r => r.Index > row.Index)) {
            other.Index--;
        }

        _table.RaiseRowChanged(new TableRowChangedEventArgs(TableRowAction.Removed, row));
    }

    /// <summary>
    /// A value typed into the empty row makes it a row, and a new empty row follows it.
    /// </summary>
    private void Table_CellValueChanged(object? sender, CellModel cell) {
        if (cell.RowModel.IsEmpty && cell.Value is not null) {
            cell.RowModel.IsEmpty = false;
            AddEmptyRow();
        }
    }
}
