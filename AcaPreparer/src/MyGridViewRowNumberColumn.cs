using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AcaSupport;
using AcaSupport.Prototypes;
using static AcaPreparer.PreparerWindow.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer
{
    /// <summary>
    /// Grid view columns for row numbers that support categories for flexible column sets.
    /// </summary>
    public class MyGridViewRowNumberColumn : GridViewDataColumn
    {
        /// <summary>
        /// The ColumnCategory DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ColumnCategoryProperty =
            DependencyProperty.Register("ColumnCategory", typeof(string), typeof(MyGridViewRowNumberColumn));

        /// <summary>
        /// Gets or sets the ColumnCategory
        /// </summary>
        public string ColumnCategory
        {
            get { return (string)GetValue(ColumnCategoryProperty); }
            set { SetValue(ColumnCategoryProperty, value); }
        }

        /// <summary>
        /// Returns the presenter that will display the row number on the grid.
        /// </summary>
        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            var rowNumberPresenter = cell.Content as RowNumberPresenter;
            // Without a selected row the context menu would act on nothing, so it is suppressed.
            cell.ContextMenuOpening += (s, e) =>
            {
                var grid = cell.ParentOfType<RadGridView>();
                if (grid.SelectedItem == null)
                {
                    e.Handled = true; // Do not show the context menu when no rows are selected
                }
            };
            // An existing presenter in the cell is reused, so the bindings and event subscription
            // are set up only once.
            if (rowNumberPresenter == null)
            {
                // Binding the foreground and fontweight is necessary to get the presenter to update when the error column
                // value changes on indicator columns.
                rowNumberPresenter = new RowNumberPresenter(DataControl, dataItem)
                {
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    ContextMenu = this.ContextMenu
                };
                // Copying the cell's Foreground and FontWeight lets the number follow the error
                // styling set on the cell.
                var binding = new Binding("Foreground") { Source = cell };
                rowNumberPresenter.SetBinding(Control.ForegroundProperty, binding);
                var bindingTwo = new Binding("FontWeight") { Source = cell };
                rowNumberPresenter.SetBinding(Control.FontWeightProperty, bindingTwo);
            }
            return rowNumberPresenter;
        }
    }

    /// <summary>
    /// A label displaying the row number.
    /// </summary>
    public class RowNumberPresenter : Label
    {
        private GridViewDataControl _parentControl;

        /// <summary>
        /// Gets the grid control whose rows are numbered.
        /// </summary>
        public GridViewDataControl ParentControl
        {
            get
            {
                return _parentControl;
            }
            private set
            {
                // Detaching from the old grid keeps the presenter from being renumbered by a grid
                // it no longer shows.
                if (_parentControl != null)
                {
                    // Unsubscribe from previous ParentControl.Items.CollectionChanged.
                    _parentControl.Items.CollectionChanged -= new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
                }
                _parentControl = value;
                if (_parentControl != null)
                {
                    // Subscribe to Parent.Items.CollectionChanged so that this control can be updated.
                    _parentControl.Items.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RowNumberPresenter" /> class.
        /// </summary>
        /// <param name="parentControl">The parent control.</param>
        /// <param name="dataItem">The data item.</param>
        public RowNumberPresenter(GridViewDataControl parentControl, object dataItem)
        {
            ParentControl = parentControl;
            SetText(dataItem);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(RowNumberPresenter_DataContextChanged);
        }

        private void RowNumberPresenter_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Text property must be updated when this label's datacontext is changed
            // in order to get the row number to display
            SetText(DataContext);
        }

        /// <summary>
        /// Handles the updating of <see cref="ParentControl"/>.Items collection.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or move in the grid's items can shift row numbers, so the text is
            // recomputed.
            SetText(DataContext);
        }

        private void SetText(object dataItem)
        {
            // In a grouped grid the number counts from 1 within the row's own group.
            if (ParentControl.IsGrouping)
            {
                var group = ParentControl.FindGroupByItem(dataItem);
                if (group != null)
                {
                    var collection = group.Items as ReadOnlyObservableCollection<object>;
                    if (collection != null)
                        Content = (collection.IndexOf(dataItem) + 1).ToString();
                }
            }
            try
            {
                try
                {
                    var entityViewModel = dataItem as EntityViewModel;
                    if (entityViewModel != null && entityViewModel.Entity != null)
                    {
                        // Deleted rows and newly added covered people are left out of the count,
                        // so the remaining rows number consecutively; an excluded row gets IndexOf
                        // -1 and shows 0.
                        Content = (ParentControl.Items.OfType<EntityViewModel>()
                            .Where((EntityViewModel e) => { return e.Entity != null && e.Entity.AcdStatus != AcdStatus.Deleted && !(e.Entity.GetType().IsSubclassOf(typeof(CoveredIndividual)) && e.Entity.AcdStatus == AcdStatus.NewByAdd); }).ToList().IndexOf(entityViewModel) + 1).ToString();
                        return;
                    }
                }
                catch { }
                // Items that are not entity view models, or that fail in the filtered lookup, are
                // numbered by their plain position in the grid.
                Content = (ParentControl.Items.IndexOf(dataItem) + 1).ToString();
            }
            catch { }
        }
    }
}
