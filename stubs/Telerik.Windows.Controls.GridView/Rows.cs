// Telerik grid stand-in (see GridView.cs): rows and cells.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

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
        private readonly List<INotifyPropertyChanged> _watched = new List<INotifyPropertyChanged>();
        private bool _restylePending;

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
            if (item == null)
                return;
            Grid.SetColumnSpan(Presenter.Overlay, Math.Max(1, columns.Count));
            Presenter.Children.Add(Presenter.Overlay);
            if (columns.Any(c => owner.GetCellStyleSelector(c) != null))
                Watch();
        }

        internal virtual GridViewCellBase CreateCell(GridViewColumn column, GridViewDataControl owner) => new GridViewCell();

        /// <summary>
        /// A row whose cells a selector styles follows its data: when its item, or a notifying value that one of the
        /// item's properties holds (an entity, a list of errors), raises PropertyChanged, the cells' styles are picked
        /// again, once per burst of changes.
        /// </summary>
        private void Watch()
        {
            var values = Item.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).Select(p => p.GetValue(Item));
            foreach (var source in new[] { Item }.Concat(values).OfType<INotifyPropertyChanged>().Distinct())
            {
                PropertyChangedEventManager.AddHandler(source, Source_PropertyChanged, string.Empty);
                _watched.Add(source);
            }
        }

        internal void Unwatch()
        {
            foreach (var source in _watched)
                PropertyChangedEventManager.RemoveHandler(source, Source_PropertyChanged, string.Empty);
            _watched.Clear();
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_restylePending)
                return;
            _restylePending = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _restylePending = false;
                if (_watched.Count == 0)
                    return;
                // The item may hold other values now (a new list of errors).
                Unwatch();
                Watch();
                foreach (var cell in Presenter.Children.OfType<GridViewCell>())
                    cell.ApplyStyle();
            }), DispatcherPriority.DataBind);
        }

        internal void ShowSelection()
        {
            Presenter.Overlay.InvalidateVisual();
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
    /// The panel of a row's cells; a data row's Overlay, spanning them, paints over them.
    /// </summary>
    public class DataCellsPresenter : Grid
    {
        internal readonly FrameworkElement Overlay;

        internal DataCellsPresenter(GridViewRowItem row) => Overlay = new CellsOverlay(row);

        /// <summary>
        /// Paints the selection and the cells' borders over the cells, whatever their backgrounds and templates.
        /// </summary>
        private class CellsOverlay : FrameworkElement
        {
            private static readonly Brush SelectionBrush = new SolidColorBrush(SystemColors.HighlightColor) { Opacity = 0.35 };
            private readonly GridViewRowItem _row;

            internal CellsOverlay(GridViewRowItem row)
            {
                _row = row;
                IsHitTestVisible = false;
                Panel.SetZIndex(this, 1);
            }

            protected override void OnRender(DrawingContext dc)
            {
                var grid = _row.Owner;
                if (grid == null)
                    return;
                if (grid.SelectionUnit != GridViewSelectionUnit.Cell && grid.SelectedItems.Contains(_row.Item))
                    dc.DrawRectangle(SelectionBrush, null, new Rect(RenderSize));
                foreach (var cell in _row.Presenter.Children.OfType<GridViewCell>())
                {
                    var bounds = new Rect((Point)VisualTreeHelper.GetOffset(cell), cell.RenderSize);
                    if (grid.SelectedCells.Contains(new GridViewCellInfo(_row.Item, cell.Column)))
                        dc.DrawRectangle(SelectionBrush, null, bounds);
                    double width = cell.BorderThickness.Left;
                    if (cell.BorderBrush != null && width > 0)
                    {
                        bounds.Inflate(-width / 2, -width / 2);
                        dc.DrawRectangle(null, new Pen(cell.BorderBrush, width), bounds);
                    }
                }
            }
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
    /// A data cell: it shows the column's cell element, or its edit element while in edit mode, on its Background
    /// (whatever its template).
    /// </summary>
    public class GridViewCell : GridViewCellBase
    {
        private bool _isInEditMode;

        static GridViewCell()
        {
            BackgroundProperty.OverrideMetadata(typeof(GridViewCell), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        }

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
            ApplyStyle();
        }

        /// <summary>
        /// The style the column's (or, for a bound column, the grid's) CellStyleSelector picks for the item and this
        /// cell, else the column's or the grid's CellStyle. It is picked when the cell is made, when it leaves edit mode
        /// and when its row's data change.
        /// </summary>
        internal void ApplyStyle()
        {
            var grid = ParentRow.Owner;
            var style = grid.GetCellStyleSelector(Column)?.SelectStyle(ParentRow.Item, this) ?? Column.CellStyle ?? grid.CellStyle;
            if (style != null)
                Style = style;
            else
                ClearValue(StyleProperty);
            ParentRow.Presenter.Overlay.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc) => dc.DrawRectangle(Background, null, new Rect(RenderSize));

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
