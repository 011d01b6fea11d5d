/*
 * Holds a table's columns and rows and serves as the hub for its change notifications. Callers
 * report row, column, cell-value and message changes through the Raise methods, which forward them
 * to subscribers. A row or column change with the Drag action also asks the matching reposition
 * service to reorder, and an order-changed event follows only when that service reports a reorder.
 */
using System;
using System.Collections.Generic;
using UI.Controls.TableEditor.Core.Services;

namespace UI.Controls.TableEditor.Core.Models; 
internal sealed class TableModel {
    private readonly ColumnsRowsService _columnsRowsService;
    private readonly List<ColumnModel> _columns = new();
    private readonly List<RowModel> _rows = new();
    private readonly ColumnsRepositionService _columnsRepositionService = new();
    private readonly RowsRepositionService _rowsRepositionService = new();
    
    internal TableModel() {
        // The service needs this instance, so it is created in the constructor, because a field
        // initializer cannot refer to this.
        _columnsRowsService = new ColumnsRowsService(this);
    }
    
    internal event EventHandler<TableRowChangedEventArgs>? RowChanged;
    internal event EventHandler<TableColumnChangedEventArgs>? ColumnChanged;
    internal event EventHandler? ColumnsOrderChanged;
    internal event EventHandler? RowsOrderChanged;
    internal event EventHandler<CellModel>? CellValueChanged;
    internal event EventHandler<string>? NotificationOccurred;
    internal ColumnsRowsService ColumnsRowsService => _columnsRowsService;
    /// <summary>
    /// The stored lists are returned directly, so callers share them and can change them.
    /// </summary>
    internal List<ColumnModel> Columns => _columns;
    internal List<RowModel> Rows => _rows;


    internal void RaiseRowChanged(TableRowChangedEventArgs eventArgs) {
        // Subscribers are notified before the reorder runs, so the order-changed event always
        // comes after RowChanged.
        RowChanged?.Invoke(this, eventArgs);
        if (eventArgs.Action == TableRowAction.Drag) {
            _rowsRepositionService.ReorderRows(this, out bool isReordered);
            if(isReordered) RaiseRowsOrderChanged();
        }
    }
    
    internal void RaiseColumnChanged(TableColumnChangedEventArgs eventArgs) {
        ColumnChanged?.Invoke(this, eventArgs);
        if (eventArgs.Action == TableColumnAction.Drag) {
            // ReorderColumns reports through isReordered whether anything moved;
            // ColumnsOrderChanged is raised only when it did.
            _columnsRepositionService.ReorderColumns(this, out bool isReordered);
            if (isReordered) RaiseColumnsOrderChanged();
        }
    }
    
    internal void RaiseCellValueChanged(CellModel cell) {
        CellValueChanged?.Invoke(this, cell);
    }

    internal void RaiseNotificationOccurred(string message) {
        NotificationOccurred?.Invoke(this, message);
    }

    private void RaiseColumnsOrderChanged() {
        ColumnsOrderChanged?.Invoke(this, EventArgs.Empty);
    }
    
    private void RaiseRowsOrderChanged() {
        RowsOrderChanged?.Invoke(this, EventArgs.Empty);
    }
}	
