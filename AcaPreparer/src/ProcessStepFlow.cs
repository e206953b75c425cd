using System.Collections.Generic;
using AcaSupport;

namespace AcaPreparer
{
    /// <summary>
    /// What a wizard step shows: the company's information (1094) or the employees (1095).
    /// </summary>
    public enum PreparerPageType
    {
        Company,
        Employee
    }

    /// <summary>
    /// The wizard's steps. The step objects are shared by both form series, since the step UIs
    /// compare the step they are given with these fields; a flow holds the sequence of one series
    /// (1095-B has no company step) and numbers its steps by their place in it.
    /// </summary>
    public class ProcessStepFlow : ProcessStepFlowBase
    {
        /// <summary>
        /// The step UI classes by form series letter ({0}) and year ({1}), e.g.
        /// AcaPreparer.F1095C.Y2023.CompanyUi.
        /// </summary>
        public const string CompanyUiTypeNameTemplate = "AcaPreparer.F1095{0}.Y{1}.CompanyUi";
        public const string EmployeeUiTypeNameTemplate = "AcaPreparer.F1095{0}.Y{1}.EmployeeUi";

        public static readonly ProcessStep CompanyInfoStep = new ProcessStep(PreparerPageType.Company, "Company Information", CompanyUiTypeNameTemplate, true, false,
            "Enter the employer's information for Form 1094-C, its other ALE members and the states you file with.", 0);

        public static readonly ProcessStep EmployeeInfoContactInfoStep = new ProcessStep(PreparerPageType.Employee, "Employee Information", EmployeeUiTypeNameTemplate, false, false,
            "Enter each employee's name, SSN and address.", 0);

        public static readonly ProcessStep EmployeeInfoPolicyOriginCodeStep = new ProcessStep(PreparerPageType.Employee, "Policy Origin", EmployeeUiTypeNameTemplate, false, false,
            "Choose the origin of each employee's health coverage policy.", 0);

        public static readonly ProcessStep EmployeeInfoCoveredIndividualsStep = new ProcessStep(PreparerPageType.Employee, "Covered Individuals", EmployeeUiTypeNameTemplate, false, false,
            "Enter the individuals covered by each employee's policy and the months they were covered.", 0);

        public static readonly ProcessStep EmployeeInfoElectronicDeliveryStep = new ProcessStep(PreparerPageType.Employee, "Electronic Delivery", EmployeeUiTypeNameTemplate, false, false,
            "Enter the e-mail address of each employee who receives the form electronically.", 0);

        public static readonly ProcessStep EmployeeInfoCoverageStep = new ProcessStep(PreparerPageType.Employee, "Offer and Coverage", EmployeeUiTypeNameTemplate, false, false,
            "Enter the offer of coverage, the employee share and the safe harbor codes of each month.", 0);

        private readonly List<ProcessStep> m_sequence;

        public ProcessStepFlow(FormSeries formSeries)
        {
            m_sequence = formSeries.Letter == "B"
                ? new List<ProcessStep> { EmployeeInfoContactInfoStep, EmployeeInfoPolicyOriginCodeStep, EmployeeInfoCoveredIndividualsStep, EmployeeInfoElectronicDeliveryStep }
                : new List<ProcessStep> { CompanyInfoStep, EmployeeInfoContactInfoStep, EmployeeInfoCoveredIndividualsStep, EmployeeInfoElectronicDeliveryStep, EmployeeInfoCoverageStep };

            for (int i = 0; i < m_sequence.Count; ++i)
                m_sequence[i].StepIndex = i;
        }

        public override List<ProcessStep> Sequence
        {
            get { return m_sequence; }
        }

        /// <summary>
        /// The tips bar follows the page: company tips on the company step, employee tips on the
        /// others.
        /// </summary>
        public override void HandleStepChanged(PreparerWindow preparerWindow)
        {
            TipRotator.SetTipType(preparerWindow.Vm.CurrentStep.StepViewMode == PreparerPageType.Company ? TipRotator.TipType.Company : TipRotator.TipType.Employee);
            TipRotator.GoNext();
        }
    }
}
