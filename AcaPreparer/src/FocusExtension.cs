using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AcaPreparer
{
    #region --- FocusExtension ---

    /// <summary>
    /// This class provides an attached property to allow focus to be
    /// programmatically changed using view model properties.
    /// </summary>
    public static partial class FocusExtension
    {
        #region Public Static Fields

        /// <summary>
        /// An attached property used to set focus on a specific UI Element on the View.
        /// </summary>
        public static readonly DependencyProperty DoFocusProperty =
            DependencyProperty.RegisterAttached(
                "DoFocus",
                typeof(bool),
                typeof(FocusExtension),
                new UIPropertyMetadata(false, OnDoFocusPropertyChanged));

        #endregion Public Static Fields

        #region Public Static Methods

        /// <summary>
        /// Gets value of DoFocusProperty.
        /// </summary>
        /// <param name="obj">The object to get the property value from.</param>
        public static bool GetDoFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(DoFocusProperty);
        }

        /// <summary>
        /// Sets value of DoFocus.
        /// </summary>
        /// <param name="obj">The object to set the property value to.</param>
        /// <param name="value">The value to set.</param>
        public static void SetDoFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(DoFocusProperty, value);
        }

        #endregion Public Static Methods

        #region Private Static Methods

        /// <summary>
        /// DoFocus acts as a one-shot trigger: only a change to true does anything.
        /// </summary>
        private static void OnDoFocusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement uie = (UIElement)d;
            if ((bool)e.NewValue)
            {
                uie.Focus(); // Don't care about false values.

                // Only an explicit SelectText of true selects here. Global TextBox registration
                // does not apply to this path.
                if (GetSelectText(d) == true)
                {
                    if (d is TextBox txb)
                    {
                        txb.SelectAll();
                    }
                }

                // Resetting to false lets the next assignment of true register as a change.
                // Without it, binding true twice in a row would not raise this callback again.
                d.SetCurrentValue(DoFocusProperty, false);
            }
        }
        #endregion Private Static Methods
    }

    #endregion --- FocusExtension ---

    #region --- SelectTextExtension ---

    /// <summary>
    /// This class provides an attached property to allow text to be
    /// automatically selected when a TextBox or other control receives focus.
    /// </summary>
    public static partial class FocusExtension
    {
        #region Private Classes

        /// <summary>
        /// Per-element record of the window it was registered under and whether its select-on-focus
        /// is currently on.
        /// </summary>
        private class SelectTextEventSettings
        {
            #region Properties

            public Window ParentWindow { get; set; }
            public bool IsEnabled { get; set; }

            #endregion Properties
        }

        #endregion Private Classes

        #region Private Static Fields

        /// <summary>
        /// Elements with their own SelectText value. An entry may stay with IsEnabled false; that
        /// still excludes the element from global TextBox handling.
        /// </summary>
        private static readonly Dictionary<DependencyObject, SelectTextEventSettings> _registeredSelectTextObjects = new Dictionary<DependencyObject, SelectTextEventSettings>();
        /// <summary>
        /// TextBoxes that got focus and have not yet had their selection settled by mouse-up or
        /// focus loss.
        /// </summary>
        private static readonly HashSet<DependencyObject> _focusedSelectTextObjects = new HashSet<DependencyObject>();
        /// <summary>
        /// TextBoxes where a mouse press began while the selection was empty or complete.
        /// </summary>
        private static readonly HashSet<DependencyObject> _mouseDownSelectTextObjects = new HashSet<DependencyObject>();

        #endregion Private Static Fields

        #region Public Static Fields

        /// <summary>
        /// An attached property used to automatically select text on user control focus.
        /// If true, this will attempt to override global settings. If false, this will
        /// cancel overriding global settings. If null, this will use global settings.
        /// </summary>
        public static readonly DependencyProperty SelectTextProperty =
            DependencyProperty.RegisterAttached(
                "SelectText",
                typeof(bool?),
                typeof(FocusExtension),
                new UIPropertyMetadata(false, OnSelectTextPropertyChanged));

        #endregion Public Static Fields

        #region Public Static Methods

        /// <summary>
        /// Gets value of SelectTextProperty.
        /// </summary>
        /// <param name="obj">The object to get the property value from.</param>
        public static bool? GetSelectText(DependencyObject obj)
        {
            return (bool?)obj.GetValue(SelectTextProperty);
        }

        /// <summary>
        /// Sets value of SelectTextProperty.
        /// </summary>
        /// <param name="obj">The object to set the property value to.</param>
        /// <param name="value">The value to set.</param>
        public static void SetSelectText(DependencyObject obj, bool? value)
        {
            obj.SetValue(SelectTextProperty, value);
        }

        #endregion Public Static Methods

        #region Private Static Methods

        /// <summary>
        /// Event handler of SelectTextProperty PropertyChanged.
        /// </summary>
        /// <param name="d">Object that the property for changes exist on.</param>
        /// <param name="e">Event arguments of the property change event.</param>
        private static void OnSelectTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool newValue && newValue)
            {
                // Skips elements that are already registered and enabled.
                if (!_registeredSelectTextObjects.ContainsKey(d) || (_registeredSelectTextObjects.ContainsKey(d) && !_registeredSelectTextObjects[d].IsEnabled))
                {
                    if (d is UIElement uie)
                    {
                        Window wnd = uie.FindVisualParent<Window>();
                        // With no Window ancestor (for example before the element is in the visual
                        // tree), nothing is attached and no entry is made until the element loads.
                        if (wnd != null)
                        {
                            // Remove-then-add keeps exactly one subscription per handler, even
                            // when this runs again for the same element.
                            uie.GotFocus -= _uie_OnGotFocus;
                            uie.GotFocus += _uie_OnGotFocus;
                            uie.LostFocus -= _uie_OnLostFocus;
                            uie.LostFocus += _uie_OnLostFocus;
                            uie.PreviewMouseDown -= _uie_OnPreviewMouseDown;
                            uie.PreviewMouseDown += _uie_OnPreviewMouseDown;
                            uie.PreviewMouseUp -= _uie_OnPreviewMouseUp;
                            uie.PreviewMouseUp += _uie_OnPreviewMouseUp;
                            // Window close is used to release the entries for that window's
                            // elements.
                            wnd.Closed += _wnd_Closed;

                            if (_registeredSelectTextObjects.ContainsKey(d))
                            {
                                _registeredSelectTextObjects[d].ParentWindow = wnd;
                                _registeredSelectTextObjects[d].IsEnabled = true;
                            }
                            else
                            {
                                _registeredSelectTextObjects.Add(
                                    d,
                                    new SelectTextEventSettings()
                                    {
                                        ParentWindow = wnd,
                                        IsEnabled = true
                                    });
                            }
                        }
                        else if (uie is FrameworkElement fe)
                        {
                            fe.Loaded -= _uie_OnLoaded;
                            fe.Loaded += _uie_OnLoaded;
                        }
                    }
                }
            }
            else
            {
                // Reached for both false and null. Handlers are detached in either case.
                if (d is UIElement uie)
                {
                    uie.GotFocus -= _uie_OnGotFocus;
                    uie.LostFocus -= _uie_OnLostFocus;
                    uie.PreviewMouseDown -= _uie_OnPreviewMouseDown;
                    uie.PreviewMouseUp -= _uie_OnPreviewMouseUp;

                    if (_focusedSelectTextObjects.Contains(d))
                    {
                        _focusedSelectTextObjects.Remove(d);
                    }
                }

                bool? selectText = e.NewValue as bool?;
                // False keeps a disabled entry so the element stays out of global handling. Null
                // removes the entry so global TextBox behaviour applies again.
                if (selectText == false && selectText.HasValue)
                {
                    if (_registeredSelectTextObjects.ContainsKey(d))
                    {
                        _registeredSelectTextObjects[d].IsEnabled = false;
                    }
                }
                else if (_registeredSelectTextObjects.ContainsKey(d))
                {
                    _registeredSelectTextObjects.Remove(d);
                }

                if (_mouseDownSelectTextObjects.Contains(d))
                {
                    _mouseDownSelectTextObjects.Remove(d);
                }
            }
        }

        /// <summary>
        /// Event handler of FrameworkElement.Loaded, retrying registration once a window exists.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void _uie_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                fe.Loaded -= _uie_OnLoaded;
                if (GetSelectText(fe) == true)
                {
                    OnSelectTextPropertyChanged(fe, new DependencyPropertyChangedEventArgs(SelectTextProperty, false, true));
                }
            }
        }

        /// <summary>
        /// Event handler of Window.Closed.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void _wnd_Closed(object sender, EventArgs e)
        {
            // ToList is required because SetSelectText(null) removes entries from the dictionary
            // while the loop runs.
            foreach (var d in _registeredSelectTextObjects.Where(o => o.Value.ParentWindow == sender).Select(o => o.Key).ToList())
            {
                SetSelectText(d, null);
            }

            if (sender is Window wnd)
            {
                wnd.Closed -= _wnd_Closed;
            }
        }

        /// <summary>
        /// Event handler of UIElement.GotFocus.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void _uie_OnGotFocus(object sender, RoutedEventArgs e)
        {
            _textBox_OnGotFocus(sender, e);
        }

        /// <summary>
        /// Event handler of UIElement.LostFocus.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void _uie_OnLostFocus(object sender, RoutedEventArgs e)
        {
            _textBox_OnLostFocus(sender, e);
        }

        /// <summary>
        /// Event handler of UIElement.PreviewMouseDown.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void _uie_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _textBox_OnPreviewMouseDown(sender, e);
        }

        /// <summary>
        /// Event handler of UIElement.PreviewMouseUp.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void _uie_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _textBox_OnPreviewMouseUp(sender, e);
        }

        /// <summary>
        /// Event handler of TextBox.GotFocus.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void _textBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox txb)
            {
                _focusedSelectTextObjects.Add(txb);

                if (_focusedSelectTextObjects.Contains(txb) &&
                    !_mouseDownSelectTextObjects.Contains(txb) &&
                    _getCanSelectText(txb) &&
                    !txb.IsReadOnly &&
                    txb.IsEnabled)
                {
                    // When focus comes from a left click on the box itself, selection waits for
                    // mouse-up. Otherwise the click would place the caret and undo the selection.
                    if (!txb.IsMouseDirectlyOver || Mouse.LeftButton != MouseButtonState.Pressed)
                    {
                        // Only an empty or complete selection is replaced, so a partial selection
                        // the user made is kept.
                        if (txb.SelectedText.Length == 0 ||
                            txb.SelectedText.Length == txb.Text.Length)
                        {
                            txb.SelectAll();
                            // Removed so the following mouse-up does not select again.
                            _focusedSelectTextObjects.Remove(txb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event handler of TextBox.LostFocus.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void _textBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox txb)
            {
                if (_focusedSelectTextObjects.Contains(txb))
                {
                    _focusedSelectTextObjects.Remove(txb);
                }

                if (_mouseDownSelectTextObjects.Contains(txb))
                {
                    _mouseDownSelectTextObjects.Remove(txb);
                }

                // A complete selection is cleared on leaving, so the text is not left highlighted.
                if (_getCanSelectText(txb) &&
                    txb.SelectedText.Length == txb.Text.Length)
                {
                    txb.SelectionLength = 0;
                }
            }
        }

        /// <summary>
        /// Event handler of TextBox.PreviewMouseDown.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void _textBox_OnPreviewMouseDown(object sender, RoutedEventArgs e)
        {
            // Records the press only when the selection is empty or complete. A press inside a
            // partial selection is not followed by select-all.
            if (sender is TextBox txb &&
                _getCanSelectText(txb) &&
                (txb.SelectedText.Length == 0 ||
                 txb.SelectedText.Length == txb.Text.Length))
            {
                _mouseDownSelectTextObjects.Add(txb);
            }
        }

        /// <summary>
        /// Event handler of TextBox.PreviewMouseUp.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void _textBox_OnPreviewMouseUp(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox txb)
            {
                if (_focusedSelectTextObjects.Contains(txb) &&
                    _mouseDownSelectTextObjects.Contains(txb) &&
                    _getCanSelectText(txb) &&
                    !txb.IsReadOnly &&
                    txb.IsEnabled)
                {
                    if (txb.SelectedText.Length == 0 ||
                        txb.SelectedText.Length == txb.Text.Length)
                    {
                        txb.SelectAll();
                    }
                }

                // Always cleared, so later clicks while the box keeps focus place the caret
                // normally.
                _focusedSelectTextObjects.Remove(txb);
            }
        }

        #endregion Private Static Methods
    }

    #endregion --- SelectTextExtension ---

    #region --- Global Focus Events ---

    /// <summary>
    /// This class provides attached property to allow focus events to be
    /// automatically registered on class types for general global events.
    /// </summary>
    public static partial class FocusExtension
    {
        #region Private Classes

        /// <summary>
        /// Per-type settings. The Is* flags are switched on and off by register and unregister. The
        /// Has* flags record that WPF class handlers were attached; those cannot be detached, so
        /// the Has* flags keep them from being attached twice.
        /// </summary>
        private class FocusEventSettings
        {
            #region Properties

            public Action<UIElement, RoutedEventArgs> Action { get; set; }
            public bool IsRegistered { get; set; }
            public bool HasRegistered { get; set; }
            public bool IsBuiltInActionRegistered { get; set; }
            public bool HasBuiltInActionRegistered { get; set; }

            #endregion Properties
        }

        #endregion Private Classes

        #region Private Static Fields

        private static readonly Dictionary<Type, FocusEventSettings> _registeredFocusEventObjects = new Dictionary<Type, FocusEventSettings>();

        #endregion Private Static Fields

        #region Public Static Methods

        /// <summary>
        /// Registers a new type to the global focus event definitions.
        /// </summary>
        /// <param name="type">The type to be registered.</param>
        /// <param name="action">The action to be automatically associated with the type.
        /// If no built-in action is registered for a type, then one must be specified.
        /// Leave blank if one of built-in actions is desired. The action signature is
        /// Action&lt;UIElement, RoutedEventArgs&gt;.</param>
        public static void RegisterGlobalFocusEvent(Type type, Action<UIElement, RoutedEventArgs> action = null)
        {
            // IsSubclassOf is false for UIElement itself, so UIElement cannot be registered.
            if (!type.IsSubclassOf(typeof(UIElement)))
            {
                throw new ArgumentException($"Type must inherit {typeof(UIElement).FullName}.", nameof(type));
            }

            // Only IsRegistered is checked. A built-in TextBox registration leaves it false, so
            // registering TextBox with no action again does not throw.
            if (GetIsGlobalFocusEventRegistered(type))
            {
                throw new ArgumentException($"The type {type} has already been registered with the global focus events. Please call {nameof(UnregisterGlobalFocusEvent)} before registering the same type.", nameof(type));
            }

            bool isBuiltInAction = false;
            if (action is null)
            {
                // TextBox is the only type with a built-in action. Any other type requires an
                // action.
                if (type == typeof(TextBox))
                {
                    isBuiltInAction = true;
                }
                else
                {
                    throw new ArgumentException($"No built-in action exists for type {type}. Please specify a type with a built-in action, or set the action associated with the focus event.", nameof(action));
                }
            }

            if (_registeredFocusEventObjects.ContainsKey(type))
            {
                _registeredFocusEventObjects[type].Action = action;
                _registeredFocusEventObjects[type].IsRegistered = !isBuiltInAction;
                _registeredFocusEventObjects[type].IsBuiltInActionRegistered = isBuiltInAction;
            }
            else
            {
                _registeredFocusEventObjects.Add(
                    type,
                    new FocusEventSettings()
                    {
                        Action = action,
                        IsRegistered = !isBuiltInAction,
                        IsBuiltInActionRegistered = isBuiltInAction
                    });
            }

            // Class handlers stay attached for the life of the process. Later calls only change
            // the flags that the handlers check.
            if (!isBuiltInAction && !_registeredFocusEventObjects[type].HasRegistered)
            {
                EventManager.RegisterClassHandler(type, UIElement.GotFocusEvent, new RoutedEventHandler(UIElement_GotFocus));
                _registeredFocusEventObjects[type].HasRegistered = true;
            }
            else if (isBuiltInAction && !_registeredFocusEventObjects[type].HasBuiltInActionRegistered)
            {
                EventManager.RegisterClassHandler(type, UIElement.GotFocusEvent, new RoutedEventHandler(TextBox_GotFocus));
                EventManager.RegisterClassHandler(type, UIElement.LostFocusEvent, new RoutedEventHandler(TextBox_LostFocus));
                EventManager.RegisterClassHandler(type, UIElement.PreviewMouseDownEvent, new RoutedEventHandler(TextBox_PreviewMouseDown));
                EventManager.RegisterClassHandler(type, UIElement.PreviewMouseUpEvent, new RoutedEventHandler(TextBox_PreviewMouseUp));
                _registeredFocusEventObjects[type].HasBuiltInActionRegistered = true;
            }
        }

        /// <summary>
        /// Un-registers a type to the global focus event definitions.
        /// </summary>
        /// <param name="type">The type to be un-registered.</param>
        public static void UnregisterGlobalFocusEvent(Type type)
        {
            // Only IsRegistered is cleared, so this affects custom actions only. Built-in TextBox
            // handling, which is tracked by IsBuiltInActionRegistered, is left on.
            if (!GetIsGlobalFocusEventRegistered(type))
            {
                return;
            }
            _registeredFocusEventObjects[type].IsRegistered = false;
        }

        /// <summary>
        /// Gets value that indicates whether a type is registered to the global
        /// focus event definitions.
        /// </summary>
        /// <param name="type">The type to check is registered.</param>
        public static bool GetIsGlobalFocusEventRegistered(Type type)
        {
            return _registeredFocusEventObjects.ContainsKey(type) && _registeredFocusEventObjects[type].IsRegistered;
        }

        #endregion Public Static Methods

        #region Private Static Methods

        /// <summary>
        /// Gets value that indicates whether select text option is enabled.
        /// </summary>
        /// <param name="txb">The object to check</param>
        private static bool _getCanSelectText(TextBox txb)
        {
            // A global built-in registration turns select-on-focus on for every TextBox that has
            // no SelectText of its own.
            Type tbType = typeof(TextBox);
            var tbSettings = _registeredFocusEventObjects.ContainsKey(tbType) ? _registeredFocusEventObjects[tbType] : null;
            return GetSelectText(txb) == true ||
                   tbSettings?.HasBuiltInActionRegistered == true ||
                   (tbSettings?.IsBuiltInActionRegistered ?? false);
        }

        /// <summary>
        /// Validates whether a global UI element associated event can proceed.
        /// </summary>
        /// <param name="sender">The object that sends the event.</param>
        /// <param name="settings">The UI element settings.</param>
        private static bool _validateGlobalUiElement(object sender, out FocusEventSettings settings)
        {
            settings = null;

            // The lookup uses the exact runtime type. Class handlers also fire for derived types,
            // but instances of an unregistered subclass are skipped here.
            Type type = sender.GetType();

            if (!_registeredFocusEventObjects.ContainsKey(type))
            {
                return false;
            }

            settings = _registeredFocusEventObjects[type];
            if (!settings.HasRegistered || !settings.IsRegistered)
            {
                return false;
            }

            if (sender is UIElement uie && !uie.IsEnabled)
            {
                return false;
            }

            if (sender is TextBox txb)
            {
                // Elements with their own SelectText entry, including disabled ones, are left to
                // the per-element handlers. Read-only boxes are skipped.
                if (_registeredSelectTextObjects.ContainsKey(txb) ||
                    txb.IsReadOnly)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates whether a global TextBox associated event can proceed.
        /// </summary>
        /// <param name="sender">The object that sends the event.</param>
        /// <param name="settings">The UI element settings.</param>
        private static bool _validateGlobalTextBox(object sender, out FocusEventSettings settings)
        {
            settings = null;

            Type type = sender.GetType();

            if (!_registeredFocusEventObjects.ContainsKey(type))
            {
                return false;
            }

            settings = _registeredFocusEventObjects[type];
            // Both flags are needed: the handler must be attached and the built-in action must
            // still be on.
            if (!settings.HasBuiltInActionRegistered || !settings.IsBuiltInActionRegistered)
            {
                return false;
            }

            if (!(sender is TextBox txb && txb.IsEnabled))
            {
                return false;
            }

            if (_registeredSelectTextObjects.ContainsKey(txb) ||
                txb.IsReadOnly)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Event handler of public Action UIElement_GotFocus.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void UIElement_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!_validateGlobalUiElement(sender, out FocusEventSettings settings))
            {
                return;
            }

            // Action is null only for built-in registrations, which are filtered out by the
            // validation above.
            settings.Action?.Invoke(sender as UIElement, e);
        }

        /// <summary>
        /// Event handler of TextBox OnGotFocus (built-in global event).
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!_validateGlobalTextBox(sender, out FocusEventSettings settings))
            {
                return;
            }

            _textBox_OnGotFocus(sender, e);
        }

        /// <summary>
        /// Event handler of TextBox OnLostFocus (built-in global event).
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!_validateGlobalTextBox(sender, out FocusEventSettings settings))
            {
                return;
            }

            _textBox_OnLostFocus(sender, e);
        }

        /// <summary>
        /// Event handler of TextBox OnPreviewMouseDown (built-in global event).
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void TextBox_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            if (!_validateGlobalTextBox(sender, out FocusEventSettings settings))
            {
                return;
            }

            _textBox_OnPreviewMouseDown(sender, e);
        }

        /// <summary>
        /// Event handler of TextBox OnPreviewMouseUp (built-in global event).
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments of the event.</param>
        private static void TextBox_PreviewMouseUp(object sender, RoutedEventArgs e)
        {
            if (!_validateGlobalTextBox(sender, out FocusEventSettings settings))
            {
                return;
            }

            _textBox_OnPreviewMouseUp(sender, e);
        }

        #endregion Private Static Methods
    }

    #endregion --- Global Focus Events ---
}
