// Stand-in for the grid of Telerik UI for WPF (Progress Telerik; commercial, not served here). It holds only the
// members the ACA preparer calls: RadGridView with its columns, cells, rows, selection, editing events, cell style
// selectors and the visual-tree extensions, built on plain WPF controls. A grid shows a header row and one row per
// item of its ItemsSource; it has no sorting, filtering, grouping, virtualization or frozen columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]

namespace Telerik.Windows.Data
{
    /// <summary>
    /// The items a data control shows: a copy of its ItemsSource, reloaded whenever the source changes.
    /// </summary>
    public class DataItemCollection : ObservableCollection<object>
    {
        internal void Load(IEnumerable source)
        {
            Items.Clear();
            if (source != null)
                foreach (var item in source)
                    Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public interface IGroup
    {
        IEnumerable Items { get; }
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Items and selection of a data control. SelectedItem is always the first of SelectedItems, or null.
    /// </summary>
    public class DataControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(DataControl),
            new PropertyMetadata(null, (d, e) => ((DataControl)d).OnItemsSourceChanged(e.OldValue, e.NewValue)));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(DataControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DataControl)d).OnSelectedItemChanged(e.NewValue)));

        private bool _selecting;

        public DataControl()
        {
            Items = new DataItemCollection();
            SelectedItems = new ObservableCollection<object>();
            SelectedItems.CollectionChanged += (s, e) => { if (!_selecting) SyncSelectedItem(); };
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public ObservableCollection<object> SelectedItems { get; }

        public DataItemCollection Items { get; }

        private void OnItemsSourceChanged(object oldSource, object newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotifier)
                oldNotifier.CollectionChanged -= Source_CollectionChanged;
            if (newSource is INotifyCollectionChanged newNotifier)
                newNotifier.CollectionChanged += Source_CollectionChanged;
            LoadItems();
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => LoadItems();

        private void LoadItems()
        {
            var before = Items.ToList();
            Items.Load(ItemsSource as IEnumerable);
            // Items that left the source leave the selection; an item selected before it was loaded stays.
            Select(SelectedItems.Where(i => Items.Contains(i) || !before.Contains(i)).ToList());
        }

        private void OnSelectedItemChanged(object item)
        {
            if (!_selecting)
                Select(item == null ? new List<object>() : new List<object> { item });
        }

        internal void SetItemSelected(object item, bool selected)
        {
            if (!selected)
                Select(SelectedItems.Where(i => !Equals(i, item)).ToList());
            else if (!SelectedItems.Contains(item))
                Select(SelectedItems.Concat(new[] { item }).ToList());
        }

        /// <summary>
        /// Makes the given items the selection; SelectedItem and the rows follow once, at the end.
        /// </summary>
        internal void Select(IList<object> items)
        {
            _selecting = true;
            for (int i = SelectedItems.Count - 1; i >= 0; i--)
                if (!items.Contains(SelectedItems[i]))
                    SelectedItems.RemoveAt(i);
            foreach (var item in items)
                if (!SelectedItems.Contains(item))
                    SelectedItems.Add(item);
            _selecting = false;
            SyncSelectedItem();
        }

        private void SyncSelectedItem()
        {
            _selecting = true;
            if (!SelectedItems.Contains(SelectedItem))
                SelectedItem = SelectedItems.FirstOrDefault();
            _selecting = false;
            OnSelectionChanged();
        }

        internal virtual void OnSelectionChanged()
        {
        }
    }

    public class RadGridView : GridViewDataControl { }
}

namespace Telerik.Windows.Controls.GridView
{
    public class BaseItemsControl : DataControl
    {
        internal readonly List<GridViewRow> Rows = new List<GridViewRow>();

        public BaseItemsControl() => ItemContainerGenerator = new GridViewItemContainerGenerator(this);

        public GridViewItemContainerGenerator ItemContainerGenerator { get; }

        internal virtual void EnsureRows()
        {
        }
    }

    /// <summary>
    /// Finds the row that shows an item.
    /// </summary>
    public class GridViewItemContainerGenerator
    {
        private readonly BaseItemsControl _owner;

        internal GridViewItemContainerGenerator(BaseItemsControl owner) => _owner = owner;

        public DependencyObject ContainerFromItem(object item)
        {
            _owner.EnsureRows();
            return _owner.Rows.FirstOrDefault(r => Equals(r.Item, item));
        }
    }

    /// <summary>
    /// The grid: a scroll viewer holding the header row and a row per item, cells aligned by shared column sizes.
    /// A click selects the row and its cells (FullRow), the cell (Cell) or the row and the cell (Mixed), Ctrl/Shift
    /// extend the selection in Extended mode; in FullRow and Mixed mode a row selected in code selects its cells too.
    /// A click on the current cell, a double click or F2 edits it (the click that begins the edit also clicks a check
    /// box it lands on), Enter commits and Escape cancels.
    /// </summary>
    [ContentProperty("Columns")]
    public class GridViewDataControl : BaseItemsControl
    {
        private readonly GridViewScrollViewer _scrollViewer = new GridViewScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        private readonly StackPanel _rowsPanel = new StackPanel();
        private GridViewHeaderRow _headerRow;
        private GridViewCellInfo _currentCellInfo;
        private GridViewCell _editCell;
        private object _anchorItem;
        private bool _rebuildPending;
        private bool _selectingCells;
        private bool _clickSelecting;
        private double _rowHeight = double.NaN;
        private List<GridViewCellInfo> _lastSelectedCells = new List<GridViewCellInfo>();

        public GridViewDataControl()
        {
            Focusable = true;
            Grid.SetIsSharedSizeScope(_rowsPanel, true);
            _scrollViewer.Content = _rowsPanel;
            AddVisualChild(_scrollViewer);
            Columns = new GridViewColumnCollection(this);
            Columns.CollectionChanged += (s, e) => ScheduleRebuild();
            Items.CollectionChanged += (s, e) => ScheduleRebuild();
            SelectedCells = new ObservableCollection<GridViewCellInfo>();
            SelectedCells.CollectionChanged += SelectedCells_CollectionChanged;
        }

        public event EventHandler<GridViewBeginningEditRoutedEventArgs> BeginningEdit;
        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded;
        public event EventHandler<GridViewPreparingCellForEditEventArgs> PreparingCellForEdit;
        public event EventHandler<GridViewSelectedCellsChangedEventArgs> SelectedCellsChanged;

        public GridViewColumnCollection Columns { get; }

        public ObservableCollection<GridViewCellInfo> SelectedCells { get; }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        public GridViewSelectionUnit SelectionUnit { get; set; } = GridViewSelectionUnit.FullRow;

        /// <summary>
        /// The style of the data cells of columns that have no CellStyle of their own.
        /// </summary>
        public Style CellStyle { get; set; }

        /// <summary>
        /// The style selector of the cells of bound columns that have no CellStyleSelector of their own.
        /// </summary>
        public StyleSelector CellStyleSelector { get; set; }

        internal StyleSelector GetCellStyleSelector(GridViewColumn column) => column.CellStyleSelector ?? (column is GridViewBoundColumnBase ? CellStyleSelector : null);

        // This stand-in never generates columns, groups items or shows a row indicator; the callers switch these off.
        public bool AutoGenerateColumns { get; set; }
        public bool ShowGroupPanel { get; set; }
        public Visibility RowIndicatorVisibility { get; set; } = Visibility.Collapsed;
        public bool IsGrouping => false;

        public IGroup FindGroupByItem(object item) => null;

        public double RowHeight
        {
            get { return _rowHeight; }
            set
            {
                _rowHeight = value;
                foreach (var row in Rows)
                    row.Height = value;
            }
        }

        public GridViewCellInfo CurrentCellInfo
        {
            get { return _currentCellInfo; }
            set
            {
                if (Equals(value, _currentCellInfo))
                    return;
                EndEdit(true);
                _currentCellInfo = value;
                FindCell(value)?.Focus();
            }
        }

        public void ScrollIntoView(object item) => (ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement)?.BringIntoView();

        public void ScrollIntoView(object item, GridViewColumn column)
        {
            var cell = FindCell(new GridViewCellInfo(item, column));
            if (cell != null)
                cell.BringIntoView();
            else
                ScrollIntoView(item);
        }

        /// <summary>
        /// Edits the current cell; false when there is none, it is read-only, or a BeginningEdit or
        /// PreparingCellForEdit handler cancels.
        /// </summary>
        public bool BeginEdit()
        {
            var cell = FindCell(_currentCellInfo);
            return cell != null && BeginEdit(cell);
        }

        /// <summary>
        /// Leaves edit mode without writing the editor's value back (values its bindings already wrote stay).
        /// </summary>
        public bool CancelEdit() => EndEdit(false);

        internal bool BeginEdit(GridViewCell cell)
        {
            if (cell == _editCell)
                return true;
            EndEdit(true);
            if (cell.Column.IsReadOnly)
                return false;
            _currentCellInfo = new GridViewCellInfo(cell.ParentRow.Item, cell.Column);
            var beginning = new GridViewBeginningEditRoutedEventArgs(cell);
            BeginningEdit?.Invoke(this, beginning);
            if (beginning.Cancel)
                return false;
            var editor = cell.Column.CreateCellEditElement(cell, cell.ParentRow.Item);
            if (editor == null)
                return false;
            cell.Content = editor;
            // Handlers find the editor laid out in the cell's visual tree.
            cell.UpdateLayout();
            var preparing = new GridViewPreparingCellForEditEventArgs(cell.Column, editor, cell.ParentRow);
            PreparingCellForEdit?.Invoke(this, preparing);
            if (preparing.Cancel)
            {
                cell.ShowValue();
                return false;
            }
            _editCell = cell;
            cell.SetEditMode(true);
            // The click that began the edit also clicks a check box it lands on.
            if (editor is CheckBox box && Mouse.LeftButton == MouseButtonState.Pressed && box.InputHitTest(Mouse.GetPosition(box)) != null)
                box.IsChecked = box.IsChecked != true;
            Dispatcher.BeginInvoke(new Action(() => editor.Focus()), DispatcherPriority.Input);
            return true;
        }

        /// <summary>
        /// Ends the edit: a commit first moves the focus off the editor and writes its bound values to the item.
        /// </summary>
        internal bool EndEdit(bool commit)
        {
            var cell = _editCell;
            if (cell == null)
                return false;
            _editCell = null;
            if (commit && cell.Content is FrameworkElement editor)
            {
                if (editor.IsKeyboardFocusWithin)
                    cell.Focus();
                var values = editor.GetLocalValueEnumerator();
                while (values.MoveNext())
                    BindingOperations.GetBindingExpression(editor, values.Current.Property)?.UpdateSource();
            }
            cell.ShowValue();
            CellEditEnded?.Invoke(this, new GridViewCellEditEndedEventArgs());
            return true;
        }

        internal void OnCellMouseDown(GridViewCell cell)
        {
            if (cell == _editCell)
                return;
            EndEdit(true);
            var item = cell.ParentRow.Item;
            var info = new GridViewCellInfo(item, cell.Column);
            bool wasCurrent = info.Equals(_currentCellInfo);
            _currentCellInfo = info;
            var modifiers = SelectionMode == SelectionMode.Single ? ModifierKeys.None
                : SelectionMode == SelectionMode.Multiple ? ModifierKeys.Control : Keyboard.Modifiers;
            if (SelectionUnit != GridViewSelectionUnit.FullRow)
            {
                if (modifiers.HasFlag(ModifierKeys.Control))
                {
                    if (!SelectedCells.Remove(info))
                        SelectedCells.Add(info);
                }
                else if (SelectedCells.Count != 1 || !SelectedCells[0].Equals(info))
                {
                    SelectedCells.Clear();
                    SelectedCells.Add(info);
                }
            }
            if (SelectionUnit != GridViewSelectionUnit.Cell)
            {
                _clickSelecting = true;
                SelectItem(item, modifiers);
                _clickSelecting = false;
            }
            cell.Focus();
            if (wasCurrent)
                BeginEdit(cell);
        }

        private void SelectItem(object item, ModifierKeys modifiers)
        {
            if (modifiers.HasFlag(ModifierKeys.Shift) && Items.Contains(_anchorItem))
            {
                int from = Items.IndexOf(_anchorItem), to = Items.IndexOf(item);
                Select(Items.Skip(Math.Min(from, to)).Take(Math.Abs(to - from) + 1).ToList());
                return;
            }
            _anchorItem = item;
            if (modifiers.HasFlag(ModifierKeys.Control))
                SetItemSelected(item, !SelectedItems.Contains(item));
            else
                Select(new List<object> { item });
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            if (e.Key == Key.F2 && _editCell == null)
                e.Handled = BeginEdit();
            else if (e.Key == Key.Enter || e.Key == Key.Escape)
                e.Handled = EndEdit(e.Key == Key.Enter);
        }

        /// <summary>
        /// Makes the given cells the cell selection, raising SelectedCellsChanged once.
        /// </summary>
        private void SelectCells(IList<GridViewCellInfo> cells)
        {
            _selectingCells = true;
            SelectedCells.Clear();
            foreach (var cell in cells)
                SelectedCells.Add(cell);
            _selectingCells = false;
            SelectedCells_CollectionChanged(null, null);
        }

        private void SelectedCells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_selectingCells)
                return;
            var now = SelectedCells.ToList();
            var added = now.Where(c => !_lastSelectedCells.Contains(c)).ToList();
            var removed = _lastSelectedCells.Where(c => !now.Contains(c)).ToList();
            _lastSelectedCells = now;
            foreach (var row in Rows)
                row.ShowSelection();
            if (added.Count > 0 || removed.Count > 0)
                SelectedCellsChanged?.Invoke(this, new GridViewSelectedCellsChangedEventArgs(added, removed));
        }

        /// <summary>
        /// In FullRow mode the cells follow the rows, whether a click or code selected them. In Mixed mode a click keeps
        /// the cell it selected, and a row selected in code selects its cells; cells of rows left unselected go.
        /// </summary>
        internal override void OnSelectionChanged()
        {
            if (SelectionUnit == GridViewSelectionUnit.FullRow)
                SelectCells(SelectedItems.SelectMany(RowCells).ToList());
            else if (SelectionUnit == GridViewSelectionUnit.Mixed && !_clickSelecting)
                SelectCells(SelectedCells.Where(c => SelectedItems.Contains(c.Item))
                    .Concat(SelectedItems.Where(i => !SelectedCells.Any(c => Equals(c.Item, i))).SelectMany(RowCells)).ToList());
            else
                SelectedCells_CollectionChanged(null, null);
        }

        private IEnumerable<GridViewCellInfo> RowCells(object item) => Columns.Where(c => c.IsVisible).Select(c => new GridViewCellInfo(item, c));

        private GridViewCell FindCell(GridViewCellInfo info)
        {
            if (info == null)
                return null;
            var row = ItemContainerGenerator.ContainerFromItem(info.Item) as GridViewRowItem;
            return row?.Cells.OfType<GridViewCell>().FirstOrDefault(c => c.Column == info.Column);
        }

        internal void AttachColumn(GridViewColumn column, bool attach)
        {
            if (attach)
                AddLogicalChild(column);
            else
                RemoveLogicalChild(column);
            column.DataControl = attach ? this : null;
        }

        protected override IEnumerator LogicalChildren => Columns.ToList().GetEnumerator();

        /// <summary>
        /// Rows are rebuilt once after a batch of column or item changes, or at once when something asks for them.
        /// </summary>
        internal void ScheduleRebuild()
        {
            if (_rebuildPending)
                return;
            _rebuildPending = true;
            Dispatcher.BeginInvoke(new Action(EnsureRows), DispatcherPriority.DataBind);
        }

        internal override void EnsureRows()
        {
            if (!_rebuildPending)
                return;
            _rebuildPending = false;
            EndEdit(false);
            _headerRow?.Release();
            foreach (var row in Rows)
                row.Unwatch();
            _rowsPanel.Children.Clear();
            Rows.Clear();
            var columns = Columns.Where(c => c.IsVisible).ToList();
            _headerRow = new GridViewHeaderRow();
            _headerRow.Build(this, columns, null);
            _rowsPanel.Children.Add(_headerRow);
            foreach (var item in Items)
            {
                var row = new GridViewRow { Height = RowHeight, DataContext = item };
                Rows.Add(row);
                _rowsPanel.Children.Add(row);
                row.Build(this, columns, item);
            }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _scrollViewer;

        protected override Size MeasureOverride(Size constraint)
        {
            _scrollViewer.Measure(constraint);
            return _scrollViewer.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _scrollViewer.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
