// WpfCollectionSelectors: the maker's own WPF selector library, served nowhere. Written here from its callers in the
// ACA preparer: a combo box whose entries are check boxes (the destination states), which tells when checks change
// and saves and loads its checks as a string.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using WpfCollectionSelectors.Support.Converters;

namespace WpfCollectionSelectors.Support.CustomControls
{
    /// <summary>
    /// One checkable entry of a CheckableListComboBox.
    /// </summary>
    public class ListComboBoxItemData : DependencyObject
    {
        /// <summary>
        /// How a save string lists the checked entries. ValueOnly, StringOnly, State and AllValues join them with the
        /// control's SaveEntrySeparator; CommaSeparatedList joins them with ",", CommasInBrackets with ", " and
        /// brackets an entry that holds a comma. StringOnly writes the short text, the others the full text. State
        /// reads back ignoring case. Only AllValues keeps the check-scope entries.
        /// </summary>
        public enum SaveDataStyles
        {
            ValueOnly,
            StringOnly,
            State,
            CommasInBrackets,
            CommaSeparatedList,
            AllValues
        }

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ListComboBoxItemData),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ListComboBoxItemData)d).IsCheckedChanged?.Invoke((ListComboBoxItemData)d, (bool?)e.NewValue)));

        /// <summary>
        /// Whether the entry can be checked. It is UIElement's IsEnabled property, so set on a CheckableListComboBox
        /// it enables the whole control.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = UIElement.IsEnabledProperty.AddOwner(typeof(ListComboBoxItemData), new PropertyMetadata(true));

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ListComboBoxItemData));

        internal event Action<ListComboBoxItemData, bool?> IsCheckedChanged;

        public ListComboBoxItemData()
        {
        }

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        /// <summary>
        /// Put after this entry in the display text when more checked entries follow.
        /// </summary>
        public string Separator { get; set; } = ", ";

        /// <summary>
        /// A check-scope entry (such as "All") is no value of its own: checking or clearing it checks or clears
        /// every other enabled entry.
        /// </summary>
        public bool IsCheckScope { get; set; }

        public string DataString => Content?.ToString() ?? "";

        /// <summary>
        /// Regular expressions whose matches are cut from the entry's short text.
        /// </summary>
        public IEnumerable<string> StringRepresentation_ShortenPatterns { get; set; }

        public RegexOptions CheckScope_CustomPatterns_RegexOptions { get; set; } = RegexOptions.IgnoreCase;

        public virtual string GetStringRepresentation_GetTextValue(bool shortString)
        {
            string result = DataString;
            if (shortString && StringRepresentation_ShortenPatterns != null)
                foreach (var pattern in StringRepresentation_ShortenPatterns)
                    result = Regex.Replace(result, pattern, "", CheckScope_CustomPatterns_RegexOptions);
            return result;
        }

        public override string ToString() => $"{nameof(IsChecked)}: {IsChecked}; {nameof(Content)}: {Content}";
    }

    /// <summary>
    /// A combo box whose ItemsSource holds ListComboBoxItemData entries, shown as check boxes. The closed box shows
    /// the checked entries. Every change of checks, by the user or by code, raises ChecksChanged once with all the
    /// entries it changed.
    /// </summary>
    public class CheckableListComboBox : ComboBox
    {
        private static readonly ListComboBoxItemDatasToSelectedDisplayTextConverter DisplayTextConverter = new ListComboBoxItemDatasToSelectedDisplayTextConverter();
        private readonly List<ListComboBoxItemData> _entries = new List<ListComboBoxItemData>();
        private List<ChangedCheckData> _changes;

        static CheckableListComboBox()
        {
            ItemsSourceProperty.OverrideMetadata(typeof(CheckableListComboBox),
                new FrameworkPropertyMetadata((d, e) => ((CheckableListComboBox)d).ItemsSourceChanged?.Invoke(e)));
        }

        public CheckableListComboBox()
        {
            // A read-only text box shows the display text; the entries are never selected, only checked.
            IsEditable = true;
            IsReadOnly = true;
            ItemTemplate = CreateItemTemplate();
        }

        public event EventHandler<ChecksChangedEventArgs> ChecksChanged;

        public event Action<DependencyPropertyChangedEventArgs> ItemsSourceChanged;

        public string SaveEntrySeparator { get; set; } = ", ";

        public string LoadEntrySeparator { get; set; } = ",";

        public bool TrimEntriesOnLoad { get; set; } = true;

        /// <summary>
        /// Clears every check.
        /// </summary>
        public void ResetEntries()
        {
            ChangeChecks(() =>
            {
                foreach (var entry in _entries)
                    entry.IsChecked = false;
            });
        }

        public void UpdateDisplayText() => Text = (string)DisplayTextConverter.Convert(_entries, typeof(string), null, CultureInfo.CurrentCulture);

        public string GetSaveString(ListComboBoxItemData.SaveDataStyles style = ListComboBoxItemData.SaveDataStyles.ValueOnly)
        {
            var values = _entries.Where(e => e.IsChecked == true && IsSaved(e, style)).Select(e => GetSaveValue(e, style));
            switch (style)
            {
                case ListComboBoxItemData.SaveDataStyles.CommaSeparatedList:
                    return string.Join(",", values);
                case ListComboBoxItemData.SaveDataStyles.CommasInBrackets:
                    return string.Join(", ", values.Select(v => v.Contains(",") ? "[" + v + "]" : v));
                default:
                    return string.Join(SaveEntrySeparator, values);
            }
        }

        /// <summary>
        /// Checks the entries the save string names and clears the others. allStateDict, keyed by saved value, sets
        /// whether each entry can be checked. False when the string names a value no entry has.
        /// </summary>
        public bool TryLoadFromSaveString(string saveString, ListComboBoxItemData.SaveDataStyles style = ListComboBoxItemData.SaveDataStyles.ValueOnly, Dictionary<string, bool> allStateDict = null)
        {
            var values = SplitSaveString(saveString ?? "", style);
            var comparer = style == ListComboBoxItemData.SaveDataStyles.State ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
            var known = new List<string>();
            ChangeChecks(() =>
            {
                foreach (var entry in _entries.Where(e => IsSaved(e, style)))
                {
                    string value = GetSaveValue(entry, style);
                    known.Add(value);
                    if (allStateDict != null && allStateDict.TryGetValue(value, out bool enabled))
                        entry.SetCurrentValue(ListComboBoxItemData.IsEnabledProperty, enabled);
                    entry.IsChecked = values.Contains(value, comparer);
                }
            });
            return values.All(v => known.Contains(v, comparer));
        }

        public void LoadFromSaveString(string saveString, ListComboBoxItemData.SaveDataStyles style = ListComboBoxItemData.SaveDataStyles.ValueOnly, Dictionary<string, bool> allStateDict = null)
        {
            TryLoadFromSaveString(saveString, style, allStateDict);
        }

        private static bool IsSaved(ListComboBoxItemData entry, ListComboBoxItemData.SaveDataStyles style) => style == ListComboBoxItemData.SaveDataStyles.AllValues || !entry.IsCheckScope;

        private static string GetSaveValue(ListComboBoxItemData entry, ListComboBoxItemData.SaveDataStyles style) => entry.GetStringRepresentation_GetTextValue(style == ListComboBoxItemData.SaveDataStyles.StringOnly);

        private List<string> SplitSaveString(string saveString, ListComboBoxItemData.SaveDataStyles style)
        {
            IEnumerable<string> values;
            if (style == ListComboBoxItemData.SaveDataStyles.CommasInBrackets)
                values = Regex.Matches(saveString, @"\s*\[([^\]]*)\]|[^,]+").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value.Trim());
            else
                values = saveString.Split(style == ListComboBoxItemData.SaveDataStyles.CommaSeparatedList ? "," : LoadEntrySeparator)
                    .Select(v => TrimEntriesOnLoad ? v.Trim() : v);
            return values.Where(v => v.Length > 0).ToList();
        }

        /// <summary>
        /// Runs a change of checks; when the outermost change ends, the display text follows and ChecksChanged is
        /// raised once for all the entries it changed.
        /// </summary>
        private void ChangeChecks(Action change)
        {
            bool outermost = _changes == null;
            if (outermost)
                _changes = new List<ChangedCheckData>();
            try
            {
                change();
            }
            finally
            {
                if (outermost)
                {
                    var changes = _changes;
                    _changes = null;
                    UpdateDisplayText();
                    if (changes.Count > 0)
                        ChecksChanged?.Invoke(this, new ChecksChangedEventArgs(changes));
                }
            }
        }

        private void Entry_IsCheckedChanged(ListComboBoxItemData entry, bool? newValue)
        {
            ChangeChecks(() =>
            {
                if (!entry.IsCheckScope)
                    _changes.Add(new ChangedCheckData(entry, newValue));
                else if (newValue.HasValue)
                    foreach (var other in _entries.Where(e => !e.IsCheckScope && (bool)e.GetValue(ListComboBoxItemData.IsEnabledProperty)))
                        other.IsChecked = newValue;
            });
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            foreach (var entry in _entries)
                entry.IsCheckedChanged -= Entry_IsCheckedChanged;
            _entries.Clear();
            _entries.AddRange(Items.OfType<ListComboBoxItemData>());
            foreach (var entry in _entries)
                entry.IsCheckedChanged += Entry_IsCheckedChanged;
            UpdateDisplayText();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // An entry the user picks in the open list is not selected but toggled; the text goes back to the
            // checked entries.
            if (SelectedItem is ListComboBoxItemData entry)
            {
                SelectedIndex = -1;
                if (IsDropDownOpen && (bool)entry.GetValue(ListComboBoxItemData.IsEnabledProperty))
                    entry.IsChecked = entry.IsChecked != true;
            }
            UpdateDisplayText();
        }

        private static DataTemplate CreateItemTemplate()
        {
            var box = new FrameworkElementFactory(typeof(CheckBox));
            box.SetBinding(ToggleButton.IsCheckedProperty, new Binding { Path = new PropertyPath(ListComboBoxItemData.IsCheckedProperty) });
            box.SetBinding(ContentControl.ContentProperty, new Binding { Path = new PropertyPath(ListComboBoxItemData.ContentProperty) });
            box.SetBinding(UIElement.IsEnabledProperty, new Binding { Path = new PropertyPath(ListComboBoxItemData.IsEnabledProperty) });
            return new DataTemplate { VisualTree = box };
        }

        public class ChangedCheckData
        {
            public ChangedCheckData(ListComboBoxItemData checkItem, bool? newValue)
            {
                CheckItem = checkItem;
                NewValue = newValue;
            }

            public ListComboBoxItemData CheckItem { get; }

            public bool? NewValue { get; }
        }

        public class ChecksChangedEventArgs : EventArgs
        {
            public ChecksChangedEventArgs(IEnumerable<ChangedCheckData> checkItems) => CheckItems = checkItems;

            public IEnumerable<ChangedCheckData> CheckItems { get; }
        }
    }
}

namespace WpfCollectionSelectors.Support.Converters
{
    using WpfCollectionSelectors.Support.CustomControls;

    /// <summary>
    /// Turns a list of entries into the text of a closed CheckableListComboBox: the checked entries' short texts,
    /// each followed by its Separator, or EmptyDisplayText when none is checked.
    /// </summary>
    public class ListComboBoxItemDatasToSelectedDisplayTextConverter : IValueConverter
    {
        public string EmptyDisplayText { get; set; } = "(none)";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var entries = (value as System.Collections.IEnumerable)?.OfType<ListComboBoxItemData>()
                .Where(e => e.IsChecked == true && !e.IsCheckScope).ToList() ?? new List<ListComboBoxItemData>();
            if (entries.Count == 0)
                return EmptyDisplayText;
            return string.Concat(entries.Select((e, i) => e.GetStringRepresentation_GetTextValue(true) + (i < entries.Count - 1 ? e.Separator : "")));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

// Namespaces the callers import; nothing of them is used.
namespace WpfCollectionSelectors
{
    public static class RootNamespace { }
}

namespace WpfCollectionSelectors.Support
{
    public static class SupportNamespace { }
}

namespace WpfCollectionSelectors.ViewModel
{
    public static class ViewModelNamespace { }
}

namespace WpfCollectionSelectors.Support.CustomControls.DataMode
{
    public static class DataModeNamespace { }
}
