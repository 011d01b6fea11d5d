/*
 * Picks the concrete cell control for a CellModel from the type selected on its column: string,
 * int, double, bool and DateTime each map to one Cell subclass, and any other type throws
 * NotSupportedException. The subclasses differ only in their default style key, so each gets its
 * own template while sharing the base class's model and reposition behavior.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using UI.Controls.TableEditor.Cells;
using UI.Controls.TableEditor.Core.Models;

namespace UI.Controls.TableEditor.Cells;
internal static class CellFactory {
    
    /// <summary>
    /// Types must match exactly, so a long or nullable int column finds no entry.
    /// </summary>
    private static readonly Dictionary<Type, Func<CellModel, Cell>> Map = new() {
        { typeof(string), cellModel => new TextBoxCell(cellModel)  },
        { typeof(int), cellModel => new IntegerUpDownCell(cellModel) },
        { typeof(double), cellModel => new DoubleUpDownCell(cellModel) },
        { typeof(bool), cellModel => new CheckBoxCell(cellModel) },
        { typeof(DateTime), cellModel => new DateTimePickerCell(cellModel) }
    };
    
    internal static Cell Create(CellModel cellModel) {
        // If SelectedType is null, TryGetValue throws ArgumentNullException instead of reaching
        // the NotSupportedException below.
        if (Map.TryGetValue(cellModel.ColumnModel.SelectedType!, out var func)) {
            return func(cellModel);
        }
        
        throw new NotSupportedException();
    }
}

internal sealed class IntegerUpDownCell : Cell {
    static IntegerUpDownCell() {
        // Each subclass sets its own key; otherwise it would resolve the base Cell style.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDownCell), new FrameworkPropertyMetadata(typeof(IntegerUpDownCell)));
    }
    internal IntegerUpDownCell(CellModel cellModel) : base(cellModel) {
    }
}

internal sealed class DoubleUpDownCell : Cell {
    static DoubleUpDownCell() {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleUpDownCell), new FrameworkPropertyMetadata(typeof(DoubleUpDownCell)));
    }

    internal DoubleUpDownCell(CellModel cellModel) : base(cellModel) {
    }
}
internal sealed class TextBoxCell : Cell {
    static TextBoxCell() {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxCell), new FrameworkPropertyMetadata(typeof(TextBoxCell)));
    }

    internal TextBoxCell(CellModel cellModel) : base(cellModel) {
    }
}

internal sealed class DateTimePickerCell : Cell {
    static DateTimePickerCell() {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePickerCell), new FrameworkPropertyMetadata(typeof(DateTimePickerCell)));
    }

    internal DateTimePickerCell(CellModel cellModel) : base(cellModel) {
    }
}

internal sealed class CheckBoxCell : Cell {
    static CheckBoxCell() {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckBoxCell), new FrameworkPropertyMetadata(typeof(CheckBoxCell)));
    }

    internal CheckBoxCell(CellModel cellModel) : base(cellModel) {
    }
}
