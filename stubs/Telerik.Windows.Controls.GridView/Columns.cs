// Telerik grid stand-in (see GridView.cs): the columns and the cell info.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A grid column. A column is a logical child of its grid, so bindings on it see the grid's DataContext.
    /// Without a CellTemplate it shows nothing and cannot be edited.
    /// </summary>
    public class GridViewColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(GridViewColumn),
            new PropertyMetadata(true, OnLayoutChanged));

        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(GridViewColumn),
            new PropertyMetadata(double.NaN, OnLayoutChanged));

        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(GridViewColumn),
            new PropertyMetadata(0.0, OnLayoutChanged));

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }

        /// <summary>
        /// The width in pixels; NaN (the default) sizes the column to its widest cell.
        /// </summary>
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }

        public double MinWidth { get => (double)GetValue(MinWidthProperty); set => SetValue(MinWidthProperty, value); }

        public object Header { get; set; }

        public DataTemplate CellTemplate { get; set; }

        public Style CellStyle { get; set; }

        /// <summary>
        /// Picks each cell's style from its item and the cell (a null pick leaves CellStyle); see GridViewCell.ApplyStyle.
        /// </summary>
        public StyleSelector CellStyleSelector { get; set; }

        public bool IsReadOnly { get; set; }

        public GridViewDataControl DataControl { get; internal set; }

        private static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((GridViewColumn)d).DataControl?.ScheduleRebuild();

        public virtual FrameworkElement CreateCellElement(GridViewCell cell, object dataItem) => CellTemplate == null ? null : new ContentPresenter { Content = dataItem, ContentTemplate = CellTemplate };

        public virtual FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem) => null;
    }

    /// <summary>
    /// A column bound to a member of the item: its cells show the member's value, formatted by DataFormatString
    /// ("0.00" or "{0:0.00}"), and its editors bind to it two-way.
    /// </summary>
    public abstract class GridViewBoundColumnBase : GridViewColumn
    {
        public Binding DataMemberBinding { get; set; }

        public string DataFormatString { get; set; }

        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            if (CellTemplate != null || DataMemberBinding == null)
                return base.CreateCellElement(cell, dataItem);
            var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 2, 0) };
            text.SetBinding(TextBlock.TextProperty, CreateDisplayBinding());
            return text;
        }

        internal Binding CreateDisplayBinding()
        {
            string format = DataFormatString;
            if (!string.IsNullOrEmpty(format) && !format.Contains("{"))
                format = "{0:" + format + "}";
            return new Binding
            {
                Path = DataMemberBinding.Path,
                Converter = DataMemberBinding.Converter,
                ConverterParameter = DataMemberBinding.ConverterParameter,
                Mode = BindingMode.OneWay,
                StringFormat = format
            };
        }
    }

    public class GridViewDataColumn : GridViewBoundColumnBase
    {
        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            if (DataMemberBinding == null)
                return null;
            var box = new TextBox();
            box.SetBinding(TextBox.TextProperty, DataMemberBinding);
            return box;
        }
    }

    public class GridViewCheckBoxColumn : GridViewBoundColumnBase
    {
        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem) => CreateCheckBox(false);

        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem) => CreateCheckBox(true);

        private FrameworkElement CreateCheckBox(bool editing)
        {
            if (DataMemberBinding == null)
                return null;
            // The shown box lets clicks through to the cell, which selects it; a double click edits.
            var box = new CheckBox { IsHitTestVisible = editing, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            box.SetBinding(ToggleButton.IsCheckedProperty, editing ? DataMemberBinding : CreateDisplayBinding());
            return box;
        }
    }

    public class GridViewComboBoxColumn : GridViewBoundColumnBase
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(GridViewComboBoxColumn));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            if (DataMemberBinding == null)
                return null;
            var box = new ComboBox { ItemsSource = ItemsSource };
            box.SetBinding(Selector.SelectedItemProperty, DataMemberBinding);
            return box;
        }
    }

    /// <summary>
    /// A column of check boxes that show and change whether each row is selected.
    /// </summary>
    public class GridViewSelectColumn : GridViewColumn
    {
        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            var box = new CheckBox { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            box.IsChecked = DataControl != null && DataControl.SelectedItems.Contains(dataItem);
            box.Click += (s, e) => DataControl?.SetItemSelected(dataItem, box.IsChecked == true);
            return box;
        }
    }

    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        private readonly GridViewDataControl _owner;

        internal GridViewColumnCollection(GridViewDataControl owner) => _owner = owner;

        protected override void InsertItem(int index, GridViewColumn item)
        {
            _owner.AttachColumn(item, true);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, GridViewColumn item)
        {
            _owner.AttachColumn(this[index], false);
            _owner.AttachColumn(item, true);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            _owner.AttachColumn(this[index], false);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var column in this)
                _owner.AttachColumn(column, false);
            base.ClearItems();
        }
    }

    /// <summary>
    /// One cell: an item and a column. Two infos for the same item and column are equal.
    /// </summary>
    public class GridViewCellInfo
    {
        public GridViewCellInfo(object item, GridViewColumn column)
        {
            Item = item;
            Column = column;
        }

        public GridViewCellInfo(object item, GridViewColumn column, GridViewDataControl dataControl)
            : this(item, column)
        {
        }

        public object Item { get; }

        public GridViewColumn Column { get; }

        public override bool Equals(object obj) => obj is GridViewCellInfo other && Equals(other.Item, Item) && other.Column == Column;

        public override int GetHashCode() => (Item?.GetHashCode() ?? 0) ^ (Column?.GetHashCode() ?? 0);
    }
}
