/*
 * A checkable list item for a destination state that keeps its displayed Content in sync with
 * three string properties. It uses the display name first, else the state code, else the name.
 * Each property's change callback reapplies that same choice, so setting them in any order gives
 * the same Content. GetDestinationStateDatas zips three parallel string sequences into items and
 * drops excluded codes, and the text override prefers the code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

using WpfCollectionSelectors.Support.CustomControls;

namespace AcaPreparer
{
	/// <summary>
	/// Logic class for return destination states. Derived from 
	/// WpfCollectionSelectors.Support.CustomControls.ListComboBoxItemData. 
	/// </summary>
	public class DestinationStateData : ListComboBoxItemData
	{
		/// <summary>
		/// Example: code "CA", name "California" and display name empty give Content "CA"; setting
		/// the display name to "Calif." then changes Content to "Calif.".
		/// </summary>
		public static readonly DependencyProperty DestinationStateCodeProperty = DependencyProperty.Register("DestinationStateCode", typeof(string), typeof(DestinationStateData), new PropertyMetadata(new PropertyChangedCallback((s, _) => { if (!(s is DestinationStateData dsd)) { return; } if (string.IsNullOrEmpty(dsd.DestinationStateDisplayName)) { if (string.IsNullOrEmpty(dsd.DestinationStateCode)) { dsd.Content = dsd.DestinationStateName; } else { dsd.Content = dsd.DestinationStateCode; } } else { dsd.Content = dsd.DestinationStateDisplayName; } })));

		public string DestinationStateCode { get => (string)GetValue(DestinationStateCodeProperty); set => SetValue(DestinationStateCodeProperty, value); }


		/// <summary>
		/// The callback is the same as the code property's, so a name change shows only when both
		/// the display name and the code are empty.
		/// </summary>
		public static readonly DependencyProperty DestinationStateNameProperty = DependencyProperty.Register("DestinationStateName", typeof(string), typeof(DestinationStateData), new PropertyMetadata(new PropertyChangedCallback((s, _) => { if (!(s is DestinationStateData dsd)) { return; } if (string.IsNullOrEmpty(dsd.DestinationStateDisplayName)) { if (string.IsNullOrEmpty(dsd.DestinationStateCode)) { dsd.Content = dsd.DestinationStateName; } else { dsd.Content = dsd.DestinationStateCode; } } else { dsd.Content = dsd.DestinationStateDisplayName; } })));

		public string DestinationStateName { get => (string)GetValue(DestinationStateNameProperty); set => SetValue(DestinationStateNameProperty, value); }
		
		
		public static readonly DependencyProperty DestinationStateDisplayNameProperty = DependencyProperty.Register("DestinationStateDisplayName", typeof(string), typeof(DestinationStateData), new PropertyMetadata(new PropertyChangedCallback((s, _) => { if (!(s is DestinationStateData dsd)) { return; } if (string.IsNullOrEmpty(dsd.DestinationStateDisplayName)) { if (string.IsNullOrEmpty(dsd.DestinationStateCode)) { dsd.Content = dsd.DestinationStateName; } else { dsd.Content = dsd.DestinationStateCode; } } else { dsd.Content = dsd.DestinationStateDisplayName; } })));

		public string DestinationStateDisplayName { get => (string)GetValue(DestinationStateDisplayNameProperty); set => SetValue(DestinationStateDisplayNameProperty, value); }

		public DestinationStateData() : base() { }
		/// <summary>
		/// Copies only Separator and IsChecked from the given item; the three state strings start
		/// unset, and this constructor does not set Content.
		/// </summary>
		public DestinationStateData(ListComboBoxItemData data)
		{
			Separator = data.Separator;
			IsChecked = data.IsChecked;
		}

		#region static
		public static IEnumerable<DestinationStateData> GetDestinationStateDatas(IEnumerable<string> destinationStates, IEnumerable<string> destinationStateNames, IEnumerable<string> destinationStateDisplayNames, IEnumerable<string> excludeStateCodes = null)
		{
			// Names and display names are turned into lists so they can be indexed by position.
			// Each must have at least as many entries as destinationStates, or the indexer throws
			// ArgumentOutOfRangeException during the final ToList.
			var stateNames = destinationStateNames.ToList();
			var stateDisplayNames = destinationStateDisplayNames.ToList();
			// The filter keeps an item when excludeStateCodes is null or lacks its code; only an
			// exact match excludes it.
			return destinationStates.Select((n, i) => new DestinationStateData() { DestinationStateCode = n, DestinationStateName = stateNames[i], DestinationStateDisplayName = stateDisplayNames[i] })
				.Where(d => excludeStateCodes?.Contains(d.DestinationStateCode) != true)
				.ToList();
		}
		#endregion

		#region overrides
		public override string GetStringRepresentation_GetTextValue(bool shortString)
		{
			string result = (Content?.ToString() ?? "");
			// A non-empty DestinationStateCode always wins; otherwise Content's text is used, and
			// DataString when that is empty too. Example: with an empty code and Content
			// "California", the result is "California".
			result = string.IsNullOrEmpty(DestinationStateCode) ? (string.IsNullOrEmpty(result) ? DataString : result) : DestinationStateCode;
			if (shortString && StringRepresentation_ShortenPatterns != null)
			{
				// Each pattern is removed in list order with
				// CheckScope_CustomPatterns_RegexOptions, so a later pattern sees the output of
				// the earlier ones.
				foreach (var ptn in StringRepresentation_ShortenPatterns)
				{
					result = Regex.Replace(result, ptn, "", CheckScope_CustomPatterns_RegexOptions);
				} // end foreach
			}
			return result;
		}

		public override string ToString()
		{
			return $"{nameof(DestinationStateCode)}: {DestinationStateCode}; {nameof(DestinationStateName)}: {DestinationStateName}; {nameof(DestinationStateDisplayName)}: {DestinationStateDisplayName}; {base.ToString()}";
		}
		#endregion overrides
	}
}
