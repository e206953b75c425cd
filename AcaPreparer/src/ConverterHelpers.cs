/*
 * Static helpers that multi-binding converters call to pick a control's brush, border thickness or
 * correction-indicator visibility. Each method reads its bound values by position, and the layout
 * differs per method. Most of them find the property name either from values[7] or from the last
 * segment of the element's own binding path. They then resolve the target entity from
 * PreparerWindow.Instance.Vm using a selector string. The result depends on whether a validation
 * error for that entity and property exists at or before the current step, and whether that
 * property is marked changed while correction mode is on. The four converter methods catch every
 * exception and return the caller's default.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using AcaSupport;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using AcaSupport.Prototypes;
using System.Windows.Media;
using static AcaSupport.Entity;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace AcaPreparer
{
  public static class ConverterHelpers
  {
    /// <summary>
    /// Border thickness that GetChangedBindingThickness returns for a changed property: a uniform
    /// 2.0 on all four sides.
    /// </summary>
    public static readonly Thickness CorrectionThickness = new Thickness(2.0);
    /// <summary>
    /// Returned by both outer-indicator methods when a correction should be flagged.
    /// </summary>
    public static readonly Visibility CorrectionVisibility = Visibility.Visible;

    /// <summary>
    /// Chooses the resource family in ConverterHelperResources.GetDefaultBrush. ReadOnly only
    /// changes the Background part, and Correction only changes the Border part.
    /// </summary>
    public enum BrushType
    {
      Default,
      Error,
      Correction,
      ReadOnly,
      Disabled,
    }
    public enum ElementPart
    {
      Border,
      Background,
      Foreground,
    }

    /// <summary>
    /// Values layout: [0] validation errors, [1] changed properties, [2] element, [3] entity
    /// selector, [4] step index, [5] optional default brush, [7] optional property name. Result
    /// precedence: a disabled background or foreground, or a read-only background, comes first.
    /// Next is the error brush, then the correction brush for a changed, correctable property.
    /// Otherwise the read-only or disabled brush is used, else the default.
    /// </summary>
    public static Brush GetValidatedErrorBindingBrush(object[] values, object parameter, Brush defaultBrush, Brush errorBrush, Brush readonlyBrush, Brush correctionBrush,
                                                      Type controlType, Type radControlType, DependencyProperty changedValueBinding, DependencyProperty radChangedValueBinding, ElementPart part)
    {
      try
      {
        var paramBrush = parameter as Brush;
        // A brush passed as the converter parameter takes precedence over one bound at values[5].
        if (paramBrush != null) defaultBrush = paramBrush;
        else if (values.Count() > 5) // ...the evils of binding and converting for values this way...
        {
          if ((paramBrush = values[5] as Brush) != null)
            defaultBrush = paramBrush;
        }

        // Get brushes either from application-level resources or passed values:
        var resources = new ConverterHelperResources();
        // The default is resolved before any early return, so each bail-out below returns a real
        // brush rather than null.
        defaultBrush = resources.GetBrushOrDefault(BrushType.Default, part, controlType, defaultBrush);

        // UnsetValue appears while the bindings feeding the multi-binding have not resolved yet.
        if (values.Length < 2 || values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
          return defaultBrush;

        // Get validation errors:
        var errors = values[0] as ObservableCollection<EntityValidationError>;

        // Get changed values (if correction mode):
        var changes = values[1] as ObservableCollection<EntityProperty>;

        // Get the element:
        var element = values[2] as FrameworkElement;
        if (element == null)
          return defaultBrush;

        // Get the property name:
        var propertyName = "";
        // A non-empty name at values[7] skips the binding inspection. An empty string is treated
        // as absent.
        var name = values.Length > 7 ? values[7] as String : null;
        if (name != null && !String.IsNullOrEmpty(name))
          propertyName = name;
        else
        {
          Binding changedBinding = null;
          bool useRad = false;
          // If the passed element is not itself controlType, the code searches its visual children
          // for controlType first and then for radControlType. useRad records which match was
          // found, so the matching changed-value property is read. If neither type is found, the
          // original element is used with changedValueBinding.
          if (element.GetType() != controlType)
          {
            FrameworkElement child = FindVisualChild.Run(controlType, element) as FrameworkElement;
            if (child == null)
            {
              child = FindVisualChild.Run(radControlType, element) as FrameworkElement;
              useRad = child != null;
            }
            element = child ?? element;
          }
          changedBinding = BindingOperations.GetBinding(element, useRad ? radChangedValueBinding : changedValueBinding);
          if (changedBinding == null)
            return defaultBrush;
          var bindingPath = changedBinding.Path.Path.Split(".".ToCharArray());
          if (bindingPath.Length == 0)
            return defaultBrush;
          // The last segment of the dotted path names the property. For example, a path of
          // "Entity.LastName" gives "LastName".
          propertyName = bindingPath[bindingPath.Length - 1];
        }

        // Get the entity (employee, dependent, state page, or company):
        var entityType = (values.Count() > 3) ? values[3].ToString() : null;
        Entity entity = null;
        switch (entityType)
        {
          case "SelectedEmployee":
            if (PreparerWindow.Instance.Vm.SelectedEmployee == null)
              return defaultBrush;
            entity = PreparerWindow.Instance.Vm.SelectedEmployee.Entity;
            break;
          case "SelectedCoveredIndividual":
            if (PreparerWindow.Instance.Vm.SelectedCoveredIndividual == null)
              return defaultBrush;
            entity = PreparerWindow.Instance.Vm.SelectedCoveredIndividual.Entity;
            break;
          case "CurrentStatePage":
            if (PreparerWindow.Instance.Vm.StatePageManager.CurrentPage == null)
              return defaultBrush;
            // The current state page is cast to IStatePageUiNew, and its view model's
            // StateAleMemberInfo serves as the entity.
            entity = ((IStatePageUiNew)PreparerWindow.Instance.Vm.StatePageManager.CurrentPage).Vm.StateAleMemberInfo;
            break;
          case "Company":
          default:
            if (PreparerWindow.Instance.Vm.CompanyVm == null)
              return defaultBrush;
            entity = PreparerWindow.Instance.Vm.CompanyVm.Entity;
            break;
        }
        if (entity == null)
          return defaultBrush;

        // Get the current step number, so as to ignore validation issues on later steps:
        int stepIndex = (values.Count() > 4) && (values[4] != null) && (values[4] != DependencyProperty.UnsetValue)
                          ? Convert.ToInt32(values[4])
                          : PreparerWindow.Instance.Vm.CurrentStep.StepIndex;
        // When values[4] exists but is null or unset, the fallback to the window's current step
        // happens without this message. With no bound step value, nothing in the binding changes
        // when the step changes.
        if (values.Count() <= 4)
          System.Console.WriteLine("Could not get the step number in GetValidatedErrorBindingBrush; border may not respond to changes in step index.");

        // Check for readonly/disabled:
        var isReadOnly = false;
        var isDisabled = false;
        var control = element as UIElement;
        if (control != null)
          isDisabled = !control.IsEnabled;
        // Read-only state is only read from TextBox controls, and disabled state from IsEnabled on
        // any UIElement.
        if (element is TextBox)
          isReadOnly = (bool)element.GetValue(TextBoxBase.IsReadOnlyProperty);

        // Return the appropriate border brush:
        Brush ret = null;
        // These combinations keep the state brush even when an error or correction applies. For
        // example, a disabled TextBox with an error gets the disabled background but the error
        // border.
        var borderIsDefault = ((isDisabled && part == ElementPart.Background) ||
                               (isDisabled && part == ElementPart.Foreground) ||
                               (isReadOnly && part == ElementPart.Background));
        if (isReadOnly)
          ret = resources.GetBrushOrDefault(BrushType.ReadOnly, part, controlType, readonlyBrush);
        // Disabled is checked after read-only, so it overrides read-only when both are true.
        if (isDisabled)
          ret = resources.GetBrushOrDefault(BrushType.Disabled, part, controlType, readonlyBrush);

        var doingCorrections = PreparerWindow.Instance.Vm.IsCorrectionMode;
        // A change counts only in correction mode, and only when an entry with the same property
        // name is both changed and correctable. Changes are not filtered by entity.
        var anyChanges = doingCorrections && changes != null && changes.Any(e => e.PropertyName == propertyName && e.IsChanged && e.IsCorrectable);
        if (borderIsDefault && ret != null)
          return ret;
        // An error matches on EntityId, property name and StepIndex at or below the current step.
        // With stepIndex 2, an error at step 3 is ignored and one at step 2 shows the error brush.
        return (errors != null && errors.Any(e => ((e.EntityId == entity.EntityId) &&
                                                   (e.PropertyName == propertyName) &&
                                                   (!(e.StepIndex > stepIndex)))))
                 ? resources.GetBrushOrDefault(BrushType.Error, part, controlType, errorBrush)
                 : (!anyChanges ? ret ?? defaultBrush : resources.GetBrushOrDefault(BrushType.Correction, part, controlType, correctionBrush));
      }
      catch
      {
        return defaultBrush;
      }
    }

    /// <summary>
    /// Values layout: [0] changed properties, [1] element, [2] entity selector, [7] optional
    /// property name. Unlike the brush method, it ignores validation errors and IsCorrectable.
    /// </summary>
    public static Thickness GetChangedBindingThickness(object[] values, Thickness defaultThickness)
    {
      try
      {
        if (!PreparerWindow.Instance.Vm.IsCorrectionMode)
          return defaultThickness;

        // Get changed values (if correction mode):
        if (values.Length < 1 || values[0] == DependencyProperty.UnsetValue)
          return defaultThickness;
        var changes = values[0] as ObservableCollection<EntityProperty>;

        // Get the element:
        var element = values[1] as FrameworkElement;
        if (element == null)
          return defaultThickness;

        // Get the property name:
        var propertyName = "";
        var name = values.Length > 7 ? values[7] as String : null;
        if (name != null && !String.IsNullOrEmpty(name))
          propertyName = name;
        else
        {
          // The binding inspected depends on the control kind, checked in this order: ToggleButton
          // uses IsChecked, TextBox uses Text, Selector uses SelectedItem, and RadMaskedTextInput
          // uses RadMaskedInputBase.TextProperty.
          var element_is_ToggleButton = (element as ToggleButton) != null;
          var element_is_TextBox = (element as TextBox) != null;
          var element_is_Selector = (element as Selector) != null;
          var element_is_RadMaskedTextInput = (element as RadMaskedTextInput) != null;
          // NOTE: You'll need to change the binding if any new control type is added
          var changedBinding = BindingOperations.GetBinding(element, element_is_ToggleButton ? ToggleButton.IsCheckedProperty : element_is_TextBox ? TextBox.TextProperty : element_is_Selector ? Selector.SelectedItemProperty : element_is_RadMaskedTextInput ? RadMaskedInputBase.TextProperty : null);
          if (changedBinding == null)
            return defaultThickness;
          var bindingPath = changedBinding.Path.Path.Split(".".ToCharArray());
          if (bindingPath.Length == 0)
            return defaultThickness;
          propertyName = bindingPath[bindingPath.Length - 1];
        }

        // Get the entity (employee, dependent, state page, or company):
        var entityType = (values.Count() > 2) ? values[2].ToString() : null;
        Entity entity = null;
        // The entity is resolved only so the method can bail out when it is missing. The final
        // test compares property names alone.
        switch (entityType)
        {
          case "SelectedEmployee":
            if (PreparerWindow.Instance.Vm.SelectedEmployee == null)
              return defaultThickness;
            entity = PreparerWindow.Instance.Vm.SelectedEmployee.Entity;
            break;
          case "SelectedCoveredIndividual":
            if (PreparerWindow.Instance.Vm.SelectedCoveredIndividual == null)
              return defaultThickness;
            entity = PreparerWindow.Instance.Vm.SelectedCoveredIndividual.Entity;
            break;
          case "CurrentStatePage":
            if (PreparerWindow.Instance.Vm.StatePageManager.CurrentPage == null)
              return defaultThickness;
            entity = ((IStatePageUiNew)PreparerWindow.Instance.Vm.StatePageManager.CurrentPage).Vm.StateAleMemberInfo;
            break;
          case "Company":
          default:
            if (PreparerWindow.Instance.Vm.CompanyVm == null)
              return defaultThickness;
            entity = PreparerWindow.Instance.Vm.CompanyVm.Entity;
            break;
        }
        if (entity == null)
          return defaultThickness;

        // For example, a change entry named "LastName" with IsChanged set gives
        // CorrectionThickness to any control whose property is "LastName".
        return (changes != null && changes.Any(e => e.PropertyName == propertyName && e.IsChanged)) ? CorrectionThickness : defaultThickness;
      }
      catch
      {
        return defaultThickness;
      }
    }

    /// <summary>
    /// Uses the same values layout as GetValidatedErrorBindingBrush. The indicator shows only in
    /// correction mode, and only when the property is changed and has no error at or before the
    /// current step. An error therefore hides the indicator and leaves the error styling to show
    /// alone.
    /// </summary>
    public static Visibility GetOuterIndicatorVisibility(object[] values, Visibility defaultVisibility)
    {
      try
      {
        if (!PreparerWindow.Instance.Vm.IsCorrectionMode)
          return defaultVisibility;

        // Get changed values (if correction mode):
        if (values.Length < 2 || values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
          return defaultVisibility;

        // Get validation errors and changes:
        var errors = values[0] as ObservableCollection<EntityValidationError>;
        var changes = values[1] as ObservableCollection<EntityProperty>;

        // Get the element:
        var element = values[2] as FrameworkElement;
        if (element == null)
          return defaultVisibility;

        // Get the property name:
        var propertyName = "";
        var name = values.Length > 7 ? values[7] as String : null;
        if (name != null && !String.IsNullOrEmpty(name))
          propertyName = name;
        else
        {
          var element_is_ToggleButton = (element as ToggleButton) != null;
          var element_is_TextBox = (element as TextBox) != null;
          var element_is_Selector = (element as Selector) != null;
          var element_is_RadMaskedTextInput = (element as RadMaskedTextInput) != null;
          // NOTE: You'll need to change the binding if any new control type is added
          var changedBinding = BindingOperations.GetBinding(element, element_is_ToggleButton ? ToggleButton.IsCheckedProperty : element_is_TextBox ? TextBox.TextProperty : element_is_Selector ? Selector.SelectedItemProperty : element_is_RadMaskedTextInput ? RadMaskedInputBase.TextProperty : null);
          if (changedBinding == null)
            return defaultVisibility;
          var bindingPath = changedBinding.Path.Path.Split(".".ToCharArray());
          if (bindingPath.Length == 0)
            return defaultVisibility;
          propertyName = bindingPath[bindingPath.Length - 1];
        }

        // Get the entity (employee, dependent, state page, or company):
        var entityType = (values.Count() > 3) ? values[3].ToString() : null;
        Entity entity = null;
        switch (entityType)
        {
          case "SelectedEmployee":
            if (PreparerWindow.Instance.Vm.SelectedEmployee == null)
              return defaultVisibility;
            entity = PreparerWindow.Instance.Vm.SelectedEmployee.Entity;
            break;
          case "SelectedCoveredIndividual":
            if (PreparerWindow.Instance.Vm.SelectedCoveredIndividual == null)
              return defaultVisibility;
            entity = PreparerWindow.Instance.Vm.SelectedCoveredIndividual.Entity;
            break;
          case "CurrentStatePage":
            if (PreparerWindow.Instance.Vm.StatePageManager.CurrentPage == null)
              return defaultVisibility;
            entity = ((IStatePageUiNew)PreparerWindow.Instance.Vm.StatePageManager.CurrentPage).Vm.StateAleMemberInfo;
            break;
          case "Company":
          default:
            if (PreparerWindow.Instance.Vm.CompanyVm == null)
              return defaultVisibility;
            entity = PreparerWindow.Instance.Vm.CompanyVm.Entity;
            break;
        }
        if (entity == null)
          return defaultVisibility;

        // Get the current step number, so as to ignore validation issues on later steps:
        int stepIndex = (values.Count() > 4) && (values[4] != null) && (values[4] != DependencyProperty.UnsetValue)
                          ? Convert.ToInt32(values[4])
                          : PreparerWindow.Instance.Vm.CurrentStep.StepIndex;
        if (values.Count() <= 4)
          System.Console.WriteLine("Could not get the step number in GetOuterIndicatorVisibility; border may not respond to changes in step index.");

        // For example, at step 3, an error at step 4 is ignored, so a changed property still shows
        // the indicator. An error at step 3 hides it.
        return ((errors == null || !errors.Any(e => ((e.EntityId == entity.EntityId) &&
                                                     (e.PropertyName == propertyName) &&
                                                     (!(e.StepIndex > stepIndex))))) &&
                (changes != null && changes.Any(e => e.PropertyName == propertyName && e.IsChanged)))
                 ? CorrectionVisibility
                 : defaultVisibility;
      }
      catch
      {
        return defaultVisibility;
      }
    }

    /// <summary>
    /// Values layout: [0] an EmployeeViewModel, [2] optional current covered-individual count. No
    /// property name or entity selector is used here.
    /// </summary>
    internal static Visibility GetOuterIndicatorCoveredIndividualCountVisibility(object[] values, Visibility defaultVisibility)
    {
      try
      {
        if (!PreparerWindow.Instance.Vm.IsCorrectionMode)
          return defaultVisibility;

        if (values.Length < 1 || values[0] == DependencyProperty.UnsetValue)
          return defaultVisibility;

        // Get the employee:
        var evm = values[0] as PreparerWindow.ViewModel.EmployeeViewModel;
        if (evm == null)
          return defaultVisibility;
        var employee = evm.Employee;
        if (employee == null)
          return defaultVisibility;

        if (values.Count() <= 1)
          System.Console.WriteLine("Could not get the step number in GetOuterIndicatorCoveredIndividualCountVisibility; border may not respond to changes in step index.");
        // Without values[2] the view model's current count is used.
        int coveredIndividualCount = (values.Count() > 2) && (values[2] != null) && (values[2] != DependencyProperty.UnsetValue)
                          ? Convert.ToInt32(values[2])
                          : evm.CoveredIndividualCount;

        // The || is evaluated before ?:, so either condition shows the indicator. Any covered
        // individual whose AcdStatus is not AcdAction.Retain counts, as does an original count
        // differing from the current one, such as 3 versus 2.
        return (employee.CoveredIndividuals != null && employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdAction.Retain)) ||
               evm.CoveredIndividualOriginalCount != coveredIndividualCount ? CorrectionVisibility : defaultVisibility;
      }
      catch
      {
        return defaultVisibility;
      }
    }

    /// <summary>
    /// Returns a boxed bool unchanged, otherwise parses the value's text with bool.TryParse, which
    /// ignores case (e.g. "True" or "false"), and returns null when parsing fails. A null argument
    /// reaches value.ToString(), so callers must pass non-null.
    /// </summary>
    static bool? _parseBool(object value)
    {
      var ret = value as bool?;
      if (ret != null)
        return ret;
      var b = false;
      if (bool.TryParse(value.ToString(), out b))
        return b;
      return null;
    }

    /// <summary>
    /// Prefers the Text of a TextBlock held as content, then falls back to the content's
    /// ToString(). It returns null when the control or its content is null.
    /// </summary>
    static string _getContentString(ContentControl control)
    {
      var textBlock = control == null ? null : control.Content as TextBlock;
      if (textBlock != null)
      {
        if (textBlock.Text != null)
          return textBlock.Text;
      }
      if ((control != null) && (control.Content != null))
        return control.Content.ToString();
      return null;
    }
  }
}
