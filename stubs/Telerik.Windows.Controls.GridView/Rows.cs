// Telerik grid stand-in (see GridView.cs): rows and cells.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class RadRowItem : Control
    {
        public object Item { get; internal set; }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// A row: its DataCellsPresenter holds a cell per visible column.
    /// </summary>
    public class GridViewRowItem : RadRowItem
    {
        internal readonly DataCellsPresenter Presenter;

        public GridViewRowItem()
        {
            Presenter = new DataCellsPresenter(this);
            AddVisualChild(Presenter);
        }

        public IList<GridViewCellBase> Cells => Presenter.Children.OfType<GridViewCellBase>().ToList();

        internal GridViewDataControl Owner { get; private set; }

        internal void Build(GridViewDataControl owner, IList<GridViewColumn> columns, object item)
        {
            Owner = owner;
            Item = item;
            for (int i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                // Every row names its columns alike, so the grid (a shared size scope) gives them one width.
                Presenter.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = double.IsNaN(column.Width) ? GridLength.Auto : new GridLength(column.Width),
                    MinWidth = column.MinWidth,
                    SharedSizeGroup = "Column" + i
                });
                var cell = CreateCell(column, owner);
                cell.Column = column;
                cell.ParentRow = this;
                Grid.SetColumn(cell, i);
                Presenter.Children.Add(cell);
                (cell as GridViewCell)?.ShowValue();
            }
        }

        internal virtual GridViewCellBase CreateCell(GridViewColumn column, GridViewDataControl owner)
        {
            var cell = new GridViewCell();
            var style = column.CellStyle ?? owner.CellStyle;
            if (style != null)
                cell.Style = style;
            return cell;
        }

        internal void ShowSelection()
        {
            Presenter.InvalidateVisual();
            foreach (var cell in Presenter.Children.OfType<GridViewCell>())
                if (cell.Column is GridViewSelectColumn && cell.Content is CheckBox box)
                    box.IsChecked = Owner.SelectedItems.Contains(Item);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => Presenter;

        protected override Size MeasureOverride(Size constraint)
        {
            Presenter.Measure(constraint);
            return Presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Presenter.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }

    public class GridViewRow : GridViewRowItem { }

    /// <summary>
    /// The header row: a header cell per column, showing the column's Header.
    /// </summary>
    public class GridViewHeaderRow : GridViewRowItem
    {
        internal override GridViewCellBase CreateCell(GridViewColumn column, GridViewDataControl owner) => new GridViewHeaderCell { Content = column.Header, FontWeight = FontWeights.Bold };

        /// <summary>
        /// Lets go of the headers, so the next header row can show them.
        /// </summary>
        internal void Release()
        {
            foreach (var cell in Cells)
                cell.Content = null;
        }
    }

    /// <summary>
    /// The panel of a row's cells; it paints the selection under them.
    /// </summary>
    public class DataCellsPresenter : Grid
    {
        private static readonly Brush SelectionBrush = new SolidColorBrush(SystemColors.HighlightColor) { Opacity = 0.35 };
        private readonly GridViewRowItem _row;

        internal DataCellsPresenter(GridViewRowItem row) => _row = row;

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            var grid = _row.Owner;
            if (grid == null || _row is GridViewHeaderRow)
                return;
            if (grid.SelectionUnit != GridViewSelectionUnit.Cell && grid.SelectedItems.Contains(_row.Item))
                dc.DrawRectangle(SelectionBrush, null, new Rect(RenderSize));
            foreach (var cell in Children.OfType<GridViewCell>())
                if (grid.SelectedCells.Contains(new GridViewCellInfo(_row.Item, cell.Column)))
                    dc.DrawRectangle(SelectionBrush, null, new Rect((Point)VisualTreeHelper.GetOffset(cell), cell.RenderSize));
        }
    }

    public class GridViewCellBase : ContentControl
    {
        public GridViewColumn Column { get; internal set; }

        public GridViewBoundColumnBase DataColumn => Column as GridViewBoundColumnBase;

        public GridViewRowItem ParentRow { get; internal set; }
    }

    public class GridViewHeaderCell : GridViewCellBase { }

    /// <summary>
    /// A data cell: it shows the column's cell element, or its edit element while in edit mode.
    /// </summary>
    public class GridViewCell : GridViewCellBase
    {
        private bool _isInEditMode;

        /// <summary>
        /// Setting it starts an edit of this cell, or commits it.
        /// </summary>
        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                var grid = ParentRow?.Owner;
                if (grid == null || value == _isInEditMode)
                    return;
                if (value)
                    grid.BeginEdit(this);
                else
                    grid.EndEdit(true);
            }
        }

        public FrameworkElement GetEditingElement() => _isInEditMode ? Content as FrameworkElement : null;

        internal void SetEditMode(bool editing) => _isInEditMode = editing;

        internal void ShowValue()
        {
            _isInEditMode = false;
            Content = Column.CreateCellElement(this, ParentRow.Item);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            ParentRow?.Owner?.OnCellMouseDown(this);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            ParentRow?.Owner?.BeginEdit(this);
        }
    }

    public class GridViewScrollViewer : ScrollViewer { }

    /// <summary>
    /// The splitter after the frozen columns. This stand-in freezes no columns, so no row holds one.
    /// </summary>
    public class FrozenColumnsSplitter : Control { }

    public class GridViewSelectedCellsChangedEventArgs : EventArgs
    {
        public GridViewSelectedCellsChangedEventArgs(IList<GridViewCellInfo> addedCells, IList<GridViewCellInfo> removedCells)
        {
            AddedCells = addedCells;
            RemovedCells = removedCells;
        }

        public IList<GridViewCellInfo> AddedCells { get; }

        public IList<GridViewCellInfo> RemovedCells { get; }
    }

    public enum GridViewSelectionUnit
    {
        FullRow,
        Cell,
        Mixed
    }
}
