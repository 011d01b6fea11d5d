/*
 * A templated control that edits a DataTable through an internal TableModel. Setting Source loads
 * the table into the model, subscribes to the model's change events and resets IsTableChanged. The
 * template's presenters and add-column button all work on that one model. Edits stay in the model
 * until UpdateSource writes them back into the Source table, replacing its columns and rows. Model
 * notifications are re-raised from this control.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using UI.Controls.TableEditor.Core;
using UI.Controls.TableEditor.Core.Models;

namespace UI.Controls.TableEditor;

[TemplatePart(Name = ColumnHeadersPresenterPartName, Type = typeof(ColumnHeadersPresenter))]
[TemplatePart(Name = CellsPresenterPartName, Type = typeof(CellsPresenter))]
[TemplatePart(Name = RowHeadersPresenterPartName, Type = typeof(RowHeadersPresenter))]
[TemplatePart(Name = AddColumnButtonPartName, Type = typeof(Button))]
public sealed class TableEditor : Control
{
    public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
        nameof(Source), typeof(DataTable), typeof(TableEditor),
        new PropertyMetadata(null, SourcePropertyChanged));

    /// <summary>
    /// Read-only to callers: only this control sets it, through the key, when the model reports a
    /// change.
    /// </summary>
    private static readonly DependencyPropertyKey IsTableChangedPropertyKey = 
        DependencyProperty.RegisterReadOnly(nameof(IsTableChanged), typeof(bool), 
            typeof(TableEditor), new PropertyMetadata(false));
    
    public static readonly DependencyProperty IsTableChangedProperty = 
        IsTableChangedPropertyKey.DependencyProperty;
        
    public event EventHandler<string>? NotificationOccurred;
        
    private const string ColumnHeadersPresenterPartName = "PART_ColumnHeadersPresenter";
    private const string CellsPresenterPartName = "PART_CellsPresenter";
    private const string RowHeadersPresenterPartName = "PART_RowHeadersPresenter";
    private const string AddColumnButtonPartName = "PART_AddColumnButton";
    
    private ColumnHeadersPresenter? _columnHeadersPresenter;
    private CellsPresenter? _cellsPresenter;
    private RowHeadersPresenter? _rowHeadersPresenter;
    private Button? _addColumnButton;

    /// <summary>
    /// Created in the constructor and passed to every presenter, so they all observe and edit the
    /// same columns and rows.
    /// </summary>
    private readonly TableModel? _tableModel;

    static TableEditor()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TableEditor), 
            new FrameworkPropertyMetadata(typeof(TableEditor)));
    }

    public TableEditor()
    {
        _tableModel = new TableModel();
        _tableModel.NotificationOccurred += TableModel_NotificationOccurred;
    }
        
    public DataTable? Source
    {
        get => (DataTable)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }
        
    public bool IsTableChanged
    {
        get => (bool)GetValue(IsTableChangedProperty);
        private set => SetValue(IsTableChangedPropertyKey, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
            
        _columnHeadersPresenter = (ColumnHeadersPresenter?)GetTemplateChild(ColumnHeadersPresenterPartName);
        _cellsPresenter = (CellsPresenter?)GetTemplateChild(CellsPresenterPartName);
        _rowHeadersPresenter = (RowHeadersPresenter?)GetTemplateChild(RowHeadersPresenterPartName);
        _addColumnButton = (Button?)GetTemplateChild(AddColumnButtonPartName);
            
        // A presenter missing from the template is skipped by the null-conditional calls.
        SetTableModelForPresenters();
            
        _addColumnButton!.Click += AddColumnButton_Click;
    }

    private void SetTableModelForPresenters()
    {
        _columnHeadersPresenter?.SetTableModel(_tableModel!);
        _rowHeadersPresenter?.SetTableModel(_tableModel!);
        _cellsPresenter?.SetTableModel(_tableModel!);
    }

    private void AddColumnButton_Click(object sender, RoutedEventArgs e)
    {
        // Adds a column through the model's service, passing null for both arguments.
        _tableModel?.ColumnsRowsService.AddColumn(null, null);
    }
        
    public void UpdateSource()
    {
        if (_tableModel is null || Source is null)
            return;
            
        var dt = Source;
            
        // The same DataTable instance is cleared and refilled, so anything that holds a reference
        // to Source sees the new content.
        dt.Columns.Clear();
        dt.Rows.Clear();
            
        // Columns are sorted before they are added, and each row's cells are sorted before
        // copying. Cell j is written to column j, so copying by position relies on both lists
        // being in matching order.
        _tableModel.Columns.Sort();
            
        foreach (var column in _tableModel.Columns)
            dt.Columns.Add(column.Name, column.SelectedType);
        
        _tableModel.Rows.Sort();

        for (var i = 0; i < _tableModel.Rows.Count; i++)
        {
            var row = _tableModel.Rows[i];

            // Rows marked IsEmpty are left out of the DataTable.
            if (row.IsEmpty) 
                continue;
            
            row.Cells.Sort();
            var dataRow = dt.NewRow();

            for (var j = 0; j < _tableModel.Columns.Count; j++)
            {
                var cellValue = row.Cells[j].Value;

                // A null cell is stored as DBNull.Value, the DataTable's marker for a missing
                // value.
                if (cellValue is null)
                    dataRow[j] = DBNull.Value;
                else
                    dataRow[j] = cellValue;
            }
            
            dt.Rows.Add(dataRow);
        }

        Source = dt;
    }

    private void OnSourceChanged()
    {
        if (Source is not null)
        {
            // Each new Source adds the change handlers again, so after several loads each change
            // is handled more than once. A freshly loaded table counts as unchanged.
            _tableModel?.ColumnsRowsService.InitFromDataTable(Source);
            SubscribeOnTableInnersChanged();
            IsTableChanged = false;
        }
    }

    private static void SourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TableEditor)d).OnSourceChanged();
    }

    private void TableModel_NotificationOccurred(object? sender, string e)
    {
        NotificationOccurred?.Invoke(this, e);
    }
        
    private void SubscribeOnTableInnersChanged()
    {
        _tableModel!.ColumnChanged += (_, e) =>
        {
            // Width resizing alone does not count as an edit. Any other column action, including
            // drags and type changes, marks the table changed, as does every row, order and cell
            // event below.
            if (e.Action != TableColumnAction.WidthResize &&
                e.Action != TableColumnAction.WidthResizeStarted &&
                e.Action != TableColumnAction.WidthResizeEnded)
                IsTableChanged = true;
        };
        
        _tableModel!.RowChanged += (_, _) => IsTableChanged = true;
        _tableModel!.ColumnsOrderChanged += (_, _) => IsTableChanged = true;
        _tableModel!.RowsOrderChanged += (_, _) => IsTableChanged = true;
        _tableModel!.CellValueChanged += (_, _) => IsTableChanged = true;
    }
}
