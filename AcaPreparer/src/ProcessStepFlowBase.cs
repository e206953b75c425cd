/*
 * Describes a multi-step process: each ProcessStep holds the display settings for one step, and a
 * concrete flow supplies the ordered list of steps and reacts when the current step changes. Only
 * StepIndex is a dependency property, so it alone supports WPF binding and change notification;
 * the other step settings are plain properties.
 */
using System.Collections.Generic;
using System.Windows;

namespace AcaPreparer
{
    public class ProcessStep : DependencyObject
    {
        /// <summary>
        /// Registered with a default of 0, so a step whose index is never set reports 0.
        /// </summary>
        public static readonly DependencyProperty StepIndexProperty = DependencyProperty.Register(
            nameof( StepIndex ),
            typeof ( int ),
            typeof ( ProcessStep ),
            new PropertyMetadata( 0 ) );
        public PreparerPageType? StepViewMode { get; set; }
        public string Text { get; set; }
        public string UiTypeNameTemplate { get; set; }
        public bool DoesUiNeedScrollBars { get; set; }
        public bool IsPopup { get; set; }
        public string Instructions { get; set; }

        public int StepIndex
        {
            get => ( int )GetValue( StepIndexProperty );
            set => SetValue( StepIndexProperty, value );
        }

        public ProcessStep( PreparerPageType? stepViewMode, string text, string uiTypeNameTemplate, bool doesUiNeedScrollBars, bool isPopup, string instructions, int stepIndex )
        {
            StepViewMode = stepViewMode;
            Text = text;
            UiTypeNameTemplate = uiTypeNameTemplate;
            DoesUiNeedScrollBars = doesUiNeedScrollBars;
            IsPopup = isPopup;
            Instructions = instructions;
            StepIndex = stepIndex;
        }
    }

    public abstract class ProcessStepFlowBase
    {
        public bool IsOkToSave { get; set; }

        /// <summary>
        /// Subclasses supply the steps in the order they are shown.
        /// </summary>
        public abstract List<ProcessStep> Sequence { get; }

        /// <summary>
        /// Subclasses react to a step change, given the window that shows the steps.
        /// </summary>
        public abstract void HandleStepChanged( PreparerWindow preparerWindow );
    }
}
