/*
 * Finds the FrozenColumnsSplitter inside each row of a RadGridView, then repositions it, shows or
 * collapses it, or fades the shadow Border nested in it. The public methods wrap the change in a
 * delegate and hand it to _rowColSplitAction or _rowColSplitShadowAction. Given a row, these act
 * on that row only. Without one, they walk either the header row or the container of each
 * ItemsSource item. The "All" methods make two passes, first over data rows and then over the
 * header row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows.Media;
using System.Collections;
using System.Collections.Generic;
using AcaSupport;

namespace AcaPreparer
{
	public static class GridViewSplitterManager
	{
		/// <summary>
		/// Per-grid flag that GridRowTemplate reads whenever a row loads, deciding whether a newly
		/// loaded row keeps its splitter shadow.
		/// </summary>
		public static Dictionary<RadGridView, bool> AreSplitterShadowsVisibleForGrid = new Dictionary<RadGridView, bool>();

		/// <summary>
		/// Forces the placement of the frozen columns splitter if for some reason it
		/// wasn't properly updated when the number of columns in the grid changed or
		/// the grid was rendered with the splitter in a incorrect position.
		/// </summary>
		public static void FixRowColumnSplitters(RadGridView grid, GridViewRowItem row = null)
		{
			// The splitter's left margin is the first cell's width minus 1: a 40-wide first cell
			// gives a margin of 39. Without a row, the width stays 0 and every row gets a margin
			// of -1. A given row must have at least one cell.
			double numColWidth = 0.0;
			if (row != null)
				numColWidth = row.Cells[0].ActualWidth;

			_rowColSplitAction(grid, delegate(FrozenColumnsSplitter s)
			{
				s.Margin = new Thickness(numColWidth - 1, 0, 0, 0);
			}, row);
		}

		/// <summary>
		/// Forces the placement of the frozen columns splitter if for some reason it
		/// wasn't properly updated when the number of columns in the grid changed or
		/// the grid was rendered with the splitter in a incorrect position.
		/// </summary>
		public static void FixHeaderRowColumnSplitters(RadGridView grid, GridViewRowItem row = null)
		{
			// Without a row, the width is measured from the grid's header row, and stays 0 if none
			// is found.
			double numColWidth = 0.0;
			if (row != null)
				numColWidth = row.Cells[0].ActualWidth;
			else
			{
				var headerRow = grid.FindChildByType<GridViewHeaderRow>();
				if (headerRow != null)
					numColWidth = headerRow.Cells[0].ActualWidth;
			}

			_rowColSplitAction(grid, delegate(FrozenColumnsSplitter s)
			{
				s.Margin = new Thickness(numColWidth - 1, 0, 0, 0);
				// If the resource cannot be found, or is not a Brush, the border brush is set to
				// null.
				s.BorderBrush = s.TryFindResource("FrozenColumnSplitterHeaderBorderColor") as Brush;
			}, row, true);
		}

		public static void CollapseRowColumnSplitters(RadGridView grid, GridViewRowItem row = null, bool fromHeader = false)
		{
			_rowColSplitAction(grid, delegate(FrozenColumnsSplitter s)
			{
				s.Visibility = Visibility.Collapsed;
			}, row, fromHeader);
		}

		public static void CollapseAllRowColumnSplitters(RadGridView grid)
		{
			CollapseRowColumnSplitters(grid);
			CollapseRowColumnSplitters(grid, null, true);
		}

		public static void ShowRowColumnSplitters(RadGridView grid, GridViewRowItem row = null, bool fromHeader = false)
		{
			_rowColSplitAction(grid, delegate(FrozenColumnsSplitter s)
			{
				s.Visibility = Visibility.Visible;
			}, row, fromHeader);
		}

		public static void ShowAllRowColumnSplitters(RadGridView grid)
		{
			ShowRowColumnSplitters(grid);
			ShowRowColumnSplitters(grid, null, true);
		}

		public static void CollapseRowColumnSplitterShadows(RadGridView grid, GridViewRowItem row = null, bool fromHeader = false)
		{
			_rowColSplitShadowAction(grid, delegate(Border b)
			{
				// Fades opacity from 1 to 0 over _animationDuration, and HoldEnd keeps it at 0
				// afterwards.
				b.BeginAnimation(UIElement.OpacityProperty, _getDoubleAnimation(1, 0));
			}, row, fromHeader);
		}

		public static void CollapseAllRowColumnSplitterShadows(RadGridView grid)
		{
			CollapseRowColumnSplitterShadows(grid);
			CollapseRowColumnSplitterShadows(grid, null, true);
		}

		public static void ShowRowColumnSplitterShadows(RadGridView grid, GridViewRowItem row = null, bool fromHeader = false)
		{
			_rowColSplitShadowAction(grid, delegate(Border b)
			{
				b.BeginAnimation(UIElement.OpacityProperty, _getDoubleAnimation(0, 1));
			}, row, fromHeader);
		}

		public static void ShowAllRowColumnSplitterShadows(RadGridView grid)
		{
			ShowRowColumnSplitterShadows(grid);
			ShowRowColumnSplitterShadows(grid, null, true);
		}

		#region Private

		/// <summary>
		/// Duration in milliseconds, used by both animation builders for the length and for the
		/// time of the final keyframe.
		/// </summary>
		private static int _animationDuration = 125;

		/// <summary>
		/// The iterator is lazy. In header mode it yields the header row even when none is found,
		/// so callers must skip nulls. In row mode, items with no container returned are skipped.
		/// </summary>
		private static IEnumerable<GridViewRowItem> _getGridViewRows(BaseItemsControl grid, bool fromHeader = false)
		{
			if (fromHeader)
			{
				var headerRow = grid.FindChildByType<GridViewHeaderRow>();
				yield return headerRow;
			}
			else
			{
				// A null or non-enumerable ItemsSource yields no rows.
				var itemsSource = grid.ItemsSource as IEnumerable;
				if (itemsSource == null)
					yield break;

				foreach (var item in itemsSource)
				{
					var row = grid.ItemContainerGenerator.ContainerFromItem(item) as GridViewRowItem;
					if (row != null)
						yield return row;
				}
			}
		}

		private static void _rowColSplitAction(RadGridView grid, Action<FrozenColumnsSplitter> action, GridViewRowItem row, bool fromHeader = false)
		{
			// performs an action on every row/column split
			if (row != null)
			{
				// With an explicit row, the grid and fromHeader arguments are ignored.
				_performActionOnGridSplitter(row, action);
				return;
			}

			foreach (var r in _getGridViewRows(grid, fromHeader))
			{
				if (r != null)
					_performActionOnGridSplitter(r, action);
			}
		}

		private static void _rowColSplitShadowAction(RadGridView grid, Action<Border> action, GridViewRowItem row, bool fromHeader = false)
		{
			// performs an action on every row/column split shadow
			if (row != null)
			{
				_performActionOnShadow(row, action);
				return;

			}

			foreach (var r in _getGridViewRows(grid, fromHeader))
			{
				if (r != null)
					_performActionOnShadow(r, action);
			}
		}

		private static void _performActionOnGridSplitter(GridViewRowItem row, Action<FrozenColumnsSplitter> action)
		{
			var splitter = row.FindChildByType<FrozenColumnsSplitter>();
			if (splitter != null)
				action(splitter);
		}

		/// <summary>
		/// The shadow is taken as the first Border below the splitter's first Border. If any step
		/// of that lookup finds nothing, the action is skipped.
		/// </summary>
		private static void _performActionOnShadow(GridViewRowItem row, Action<Border> action)
		{
			var splitter = row.FindChildByType<FrozenColumnsSplitter>();
			if (splitter != null)
			{
				var border = splitter.FindChildByType<Border>();
				if (border != null)
				{
					var shadow = border.FindChildByType<Border>();
					if (shadow != null)
						action(shadow);
				}
			}
		}

		private static ObjectAnimationUsingKeyFrames _getObjectAnimation(object state1, object state2)
		{
			var animation = new ObjectAnimationUsingKeyFrames
			{
				Duration = new TimeSpan(0, 0, 0, 0, _animationDuration),
				RepeatBehavior = new RepeatBehavior(1),
				FillBehavior = FillBehavior.HoldEnd
			};

			// The first discrete keyframe jumps to state1 at 1 ms, and the second jumps to state2
			// at the full duration.
			var keyframe1 = new DiscreteObjectKeyFrame(state1, new TimeSpan(0, 0, 0, 0, 1));
			animation.KeyFrames.Add(keyframe1);

			var keyframe2 = new DiscreteObjectKeyFrame(state2, new TimeSpan(0, 0, 0, 0, _animationDuration));
			animation.KeyFrames.Add(keyframe2);

			return animation;
		}

		/// <summary>
		/// The first keyframe pins state1 at 1 ms. With no easing function, the second interpolates
		/// linearly to state2 at _animationDuration. For example, (0, 1) goes from 0 to 1 over 125
		/// ms, plays once and holds 1.
		/// </summary>
		private static DoubleAnimationUsingKeyFrames _getDoubleAnimation(double state1, double state2)
		{
			var animation = new DoubleAnimationUsingKeyFrames
			{
				Duration = new TimeSpan(0, 0, 0, 0, _animationDuration),
				RepeatBehavior = new RepeatBehavior(1),
				FillBehavior = FillBehavior.HoldEnd
			};

			var keyframe1 = new EasingDoubleKeyFrame(state1, new TimeSpan(0, 0, 0, 0, 1));
			animation.KeyFrames.Add(keyframe1);

			var keyframe2 = new EasingDoubleKeyFrame(state2, new TimeSpan(0, 0, 0, 0, _animationDuration));
			animation.KeyFrames.Add(keyframe2);

			return animation;
		}

		#endregion Private
	}
}
