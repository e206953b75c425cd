using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using AcaSupport;

namespace AcaPreparer
{
    /// <summary>
    /// Whether the controls of a state (its check in the state filings and destination state
    /// pickers, its state page) may still change: not once the decision tree finds that state's
    /// return e-filed or mailed (AcaDecisionTree.CanEfileState false). A state the tree has no
    /// filing of, or a run without a tree, may change.
    /// </summary>
    public static class DecisionTreeToStateControlEnabledStatusHelpers
    {
        /// <summary>
        /// checkAllStatesMode value: with no state given, true when any destination state of the
        /// year may change (by default: when all may, i.e. the tree holds no state).
        /// </summary>
        public const string AnyMode = "Any";

        public static bool GetCanEnableStateControl(string stateCode = null, string checkAllStatesMode = null)
        {
            var tree = AcaDecisionTree.Instance;
            if (tree == null)
                return true;
            bool canEfile;
            if (stateCode != null)
                return !tree.CanEfileState.TryGetValue(stateCode, out canEfile) || canEfile;
            if (checkAllStatesMode == AnyMode)
                return ListManager.Instance.Lists["DestinationStates"].Any(code => GetCanEnableStateControl(code));
            return tree.CanEfileState.Values.All(canEfileState => canEfileState);
        }

        /// <summary>
        /// A state page may be removed while the state may still change.
        /// </summary>
        public static bool GetCanRemoveStatePage(string stateCode)
        {
            return GetCanEnableStateControl(stateCode);
        }

        /// <summary>
        /// The value of key in a converter parameter "key:value;key:value", or null.
        /// </summary>
        internal static string GetParameter(object parameter, string key)
        {
            return (parameter as string ?? "").Split(';')
                .Select(entry => entry.Split(new[] { ':' }, 2))
                .Where(pair => pair.Length == 2 && pair[0].Trim() == key)
                .Select(pair => pair[1].Trim())
                .FirstOrDefault();
        }
    }

    /// <summary>
    /// IsEnabled of one state's item; the parameter names the state ("State:NY"). The bound value
    /// only makes the binding refresh.
    /// </summary>
    public class DecisionTreeToStateControlEnabledStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(
                DecisionTreeToStateControlEnabledStatusHelpers.GetParameter(parameter, "State"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// IsEnabled of a state picker: every bound bool is true (e.g. the company reports to states)
    /// and the states allow it, as the parameter asks ("State:NY" or "CheckAllStatesMode:Any";
    /// other entries are not read). Bound values that are not bools only make the binding refresh.
    /// </summary>
    public class DecisionTreeToStateControlEnabledStatusMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.OfType<bool>().All(value => value)
                && DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(
                    DecisionTreeToStateControlEnabledStatusHelpers.GetParameter(parameter, "State"),
                    DecisionTreeToStateControlEnabledStatusHelpers.GetParameter(parameter, "CheckAllStatesMode"));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
