using AcaSupport;
using AuditFileDLL;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace AcaPreparer
{
    public class AcaDecisionTree
    {
        /// <summary>
        /// Shared instance slot; nothing in this class assigns it, so callers set it.
        /// </summary>
        public static AcaDecisionTree Instance { get; set; }
        /// <summary>
        /// Selects the transaction action and package path used by PopulatePackage; Correction also
        /// turns on selections for what was previously filed.
        /// </summary>
        public DecisionMode Mode;

        /// <summary>
        /// Selection flags are set by the caller and read when the package is built; reprint uses
        /// only the Print* flags, in a fixed priority order.
        /// </summary>
        public bool IsCompleteSelected { get; set; }
        public bool IsEfileFederalSelected { get; set; }
        public bool IsPrintFederalSelected { get; set; }
        public bool IsPrintFederalWatermarkedSelected { get; set; }
        public bool IsEfileEmployeeSelected { get; set; }
        public bool IsPrintEmployeeSelected { get; set; }
        public bool IsPrintEmployeeCustomSelected { get; set; }
        public bool IsPrintEmployeeNoticeSelected { get; set; }
        public bool IsPrintEmployerSelected { get; set; }
        /// <summary>
        /// Per-state e-file selection keyed by the codes in EfileStateCodes; PopulatePackage makes
        /// sure every such code has an entry before it indexes it.
        /// </summary>
        private ObservableConcurrentDictionary<string, bool> isEfileStateSelected = new ObservableConcurrentDictionary<string, bool>();

        public ObservableConcurrentDictionary<string, bool> IsEfileStateSelected
        {
            get { return isEfileStateSelected; }
            set { isEfileStateSelected = value; }
        }

        private AuditFileDLL.AuditFile m_auditFile;

        /// <summary>
        /// Assigning the audit file recomputes every status flag at once, so the flags always
        /// describe the most recently assigned file.
        /// </summary>
        public AuditFileDLL.AuditFile AuditFile
        {
            get { return m_auditFile; }
            set
            {
                m_auditFile = value;
                DetermineWhatHasBeenDone();
            }
        }

        public PaperWarnings PaperWarnings { get; set; } = new PaperWarnings();

        /// <summary>
        /// Mailing answers come from AreFilingsProcessed; until then they stay false, so
        /// DetermineWhatHasBeenDone treats printed copies as not yet mailed.
        /// </summary>
        public bool DidMailFederal { get; set; }
        public bool DidMailEmployee { get; set; }
        public Dictionary<string, bool> DidMailState { get; set; } = new Dictionary<string, bool>();

        public bool AskIfMailedFederal { get; set; }
        public bool AskIfMailedEmployee { get; set; }
        public Dictionary<string, bool> AskIfMailedState { get; set; } = new Dictionary<string, bool>();

        public bool DidEfileFederal { get; set; }
        public bool DidEfileEmployee { get; set; }
        public bool HaveEfiledAllStates { get; set; }
        public Dictionary<string, bool> DidEfileState { get; set; } = new Dictionary<string, bool>();

        public bool DidPrintFederal { get; set; }
        public bool DidPrintEmployee { get; set; }
        public bool DidPrintEmployer { get; set; }
        public Dictionary<string, bool> DidPrintState { get; set; } = new Dictionary<string, bool>();

        /// <summary>
        /// The Reprint flags are never written in this class; only the Did*, CanReplace*, CanEfile*
        /// and AskIfMailed* groups are derived from the status copies.
        /// </summary>
        public bool CanReprintFederal { get; set; }
        public bool CanReprintEmployee { get; set; }
        public bool CanReprintEmployer { get; set; }
        public Dictionary<string, bool> CanReprintState { get; set; } = new Dictionary<string, bool>();

        public bool CanReplaceEfileFederal { get; set; }
        public bool CanReplaceEfileEmployee { get; set; }
        public bool CanReplaceEfileComplete { get; set; }
        public Dictionary<string, bool> CanReplaceEfileState { get; set; } = new Dictionary<string, bool>();

        public bool CanReplacePrintFederal { get; set; }
        public bool CanReplacePrintEmployee { get; set; }
        public bool CanReplacePrintEmployer { get; set; }
        public Dictionary<string, bool> CanReplacePrintState { get; set; } = new Dictionary<string, bool>();

        public bool CanEfileFederal { get; set; }
        public bool CanEfileEmployee { get; set; }
        public bool CanEfileComplete { get; set; }
        public Dictionary<string, bool> CanEfileState { get; set; } = new Dictionary<string, bool>();

        /// <summary>
        /// CanEfileAdditional* differs from CanEfile* in that a replaceable prior e-file does not
        /// reopen it: only a copy that has never been e-filed qualifies.
        /// </summary>
        public bool CanEfileAdditionalFederal { get; set; }
        public bool CanEfileAdditionalEmployee { get; set; }
        public bool CanEfileAdditionalComplete { get; set; }
        public Dictionary<string, bool> CanEfileAdditionalState { get; set; } = new Dictionary<string, bool>();

        public bool CanFileAdditional { get; set; }

        /// <summary>
        /// State codes that can be e-filed; DetermineWhatHasBeenDone, AreFilingsProcessed and
        /// PopulatePackage iterate this list rather than the status copies.
        /// </summary>
        public string[] EfileStateCodes { get; set; }

        public AcaDecisionTree(AuditFileDLL.AuditFile theAuditFile, Action serviceUnavailableAction,
            IEnumerable<string> efileStateCodes)
        {
            // Must be filled before AuditFile is assigned below, because DetermineWhatHasBeenDone
            // evaluates it for state copies; a null sequence throws here.
            EfileStateCodes = efileStateCodes.ToArray();

            if (!BratalinSettings.GetSetting<bool>("BypassCheckStatus"))
            {
                try
                {
                    // A settings switch deliberately forces the failure path so the
                    // service-unavailable handling can be exercised without a real outage.
                    if (BratalinSettings.GetSetting<bool>("ThrowErrorOnCheckStatus"))
                    {
                        throw new Exception(
                            "ThrowErrorOnCheckStatus was set to true in the settings.ini file. Please disregard as this is not an issue");
                    }

                    theAuditFile.UpdateStatusFromWeb(BratalinSettings.SettingsIni.W2StatusServerAddress);
                }
                catch (Exception ex)
                {
                    Logger.Log($"AcaDecisionTree Error: {ex}");

                    // Any failure, real or forced, is logged and reported through the callback,
                    // and construction then continues with whatever status the file already held.
                    serviceUnavailableAction();
                }
            }
            else
            {
                Logger.Log("BypassCheckStatus was set to Y so the Check Status call is being bypassed");
                // The bypass removes its own setting from the DEBUG section after use, so it is
                // not left in the settings file.
                BratalinSettings.SettingsIni.RemoveSettingFromIni("BypassCheckStatus", "DEBUG");
            }

            // Assigned last so the setter's DetermineWhatHasBeenDone runs against the refreshed
            // status and the already-set EfileStateCodes.
            AuditFile = theAuditFile;
		}

        /// <summary>
        /// Recomputes status flags from each status copy. Example for a federal copy that is
        /// printed, not e-filed, and DidMailFederal is false: CanReplacePrintFederal is true,
        /// CanEfileFederal is (true) &amp;&amp; (true) = true, CanEfileAdditionalFederal is true,
        /// and AskIfMailedFederal is true. If DidMailFederal were true, CanEfileFederal,
        /// CanEfileAdditionalFederal and AskIfMailedFederal all become false, since a mailed paper
        /// copy blocks e-filing.
        /// </summary>
        public void DetermineWhatHasBeenDone()
        {
            foreach (var copy in AuditFile.CurrentStatus.Copies.Select(copy => copy))
            {
                switch (copy.Type)
                {
                    case FilingType.Federal:
                        DidEfileFederal = copy.Efiled;
                        DidPrintFederal = copy.Printed;
                        CanReplaceEfileFederal = DidEfileFederal && copy.Replaceable;
                        CanReplacePrintFederal = DidPrintFederal && !DidMailFederal;
                        // An e-filed copy can be e-filed again only when the server marks it
                        // replaceable, and in any case not after its paper copy was mailed.
                        CanEfileFederal = (!DidEfileFederal || CanReplaceEfileFederal) && (!DidPrintFederal || !DidMailFederal);
                        CanEfileAdditionalFederal = !DidEfileFederal && (!DidPrintFederal || !DidMailFederal);
                        AskIfMailedFederal = !DidEfileFederal && DidPrintFederal && !DidMailFederal;
                        break;
                    case FilingType.Employee:
                        DidEfileEmployee = copy.Efiled;
                        DidPrintEmployee = copy.Printed;
                        CanReplaceEfileEmployee = DidEfileEmployee && copy.Replaceable;
                        CanReplacePrintEmployee = DidPrintEmployee && !DidMailEmployee;
                        CanEfileEmployee = (!DidEfileEmployee || CanReplaceEfileEmployee) && (!DidPrintEmployee || !DidMailEmployee);
                        CanEfileAdditionalEmployee = !DidEfileEmployee && (!DidPrintEmployee || !DidMailEmployee);
                        AskIfMailedEmployee = !DidEfileEmployee && DidPrintEmployee && !DidMailEmployee;
                        break;
                    case FilingType.Employer:
                        DidPrintEmployer = copy.Printed;
                        CanReplacePrintEmployer = DidPrintEmployer; // Employer option currently does not allow user to skip mailing
                        break;
                    case FilingType.State:
                        // State copies are keyed by their Identifier, so a repeated identifier
                        // overwrites the earlier entry.
                        string stateCode = copy.Identifier;
                        DidEfileState[stateCode] = copy.Efiled;
                        // Evaluated against the maps as they stand at this copy, before this
                        // state's CanReplaceEfileState entry is written below; it is true only
                        // when every listed code is e-filed and known not to be replaceable.
                        // PopulatePackage recomputes it.
                        HaveEfiledAllStates = EfileStateCodes.All(c => DidEfileState.ContainsKey(c) && DidEfileState[c] && CanReplaceEfileState.ContainsKey(c) && !CanReplaceEfileState[c]);
                        DidPrintState[stateCode] = copy.Printed;
                        CanReplaceEfileState[stateCode] = DidEfileState[stateCode] && copy.Replaceable;
                        CanReplacePrintState[stateCode] = DidPrintState[stateCode] && (!DidMailState.ContainsKey(stateCode) || !DidMailState[stateCode]);
                        CanEfileState[stateCode] = !DidEfileState[stateCode] && (!DidMailState.ContainsKey(stateCode) || !DidMailState[stateCode]);
                        // Unlike the federal and employee cases, the printed check tolerates a
                        // missing key, although the entry was written a few lines earlier.
                        AskIfMailedState[stateCode] = !DidEfileState[stateCode] && DidPrintState.ContainsKey(stateCode) && DidPrintState[stateCode] && (!DidMailState.ContainsKey(stateCode) || !DidMailState[stateCode]);
                        break;
                }
                // The combined flags are recomputed after every copy, so their final values come
                // from the last iteration; with no copies they keep their previous values.
                CanEfileComplete = CanEfileFederal && CanEfileEmployee;
                CanEfileAdditionalComplete = CanEfileAdditionalFederal && CanEfileAdditionalEmployee;
                CanReplaceEfileComplete = CanReplaceEfileFederal && CanReplaceEfileEmployee;
                // True while any of federal e-file, employee e-file or employer print is still
                // undone.
                CanFileAdditional = !DidEfileFederal || !DidEfileEmployee || !DidPrintEmployer;
            }
        }

        /// <summary>
        /// Packs the e-file selections into a bit value: federal adds 1, employee adds 4, so both
        /// selected give 5 and neither gives 0.
        /// </summary>
        private int determineFilingOptions()
        {
            var choice = 0;
            if (IsEfileFederalSelected) choice += 1;
            if (IsEfileEmployeeSelected) choice += 4;

            return choice;
        }

        /// <summary>
        /// True when any status copy of any type, states included, has been e-filed.
        /// </summary>
        public bool AnyEfiled()
        {
            return AuditFile.CurrentStatus.Copies
                .Where(copy => copy.Efiled)
                .ToList()
                .Any();
        }

        /// <summary>
        /// Builds the mailed status returned to the caller. An e-filed federal or employee copy
        /// counts as mailed exactly when it can no longer be replaced, with no question asked; a
        /// printed but not e-filed copy sets its AskIfMailed flag. The callback is invoked only if
        /// some flag is set, and a null answer makes this method return null without storing
        /// anything.
        /// </summary>
        public Tuple<bool, bool, Dictionary<string, bool>> AreFilingsProcessed(Func<bool, bool, Dictionary<string, bool>, Tuple<bool, bool, Dictionary<string, bool>>> askIfMailedCallback)
        {
            bool didMailFederal = false;
            bool didMailEmployee = false;
            Dictionary<string, bool> didMailStates = new Dictionary<string, bool>();

            if (DidEfileFederal)
            {
                didMailFederal = !CanReplaceEfileFederal;
            }
            else if (DidPrintFederal)
            {
                AskIfMailedFederal = true;
            }

            if (DidEfileEmployee)
            {
                didMailEmployee = !CanReplaceEfileEmployee;
            }
            else if (DidPrintEmployee)
            {
                AskIfMailedEmployee = true;
            }

            // Only codes in EfileStateCodes are examined; a state with an e-file record but no
            // replaceability entry falls through to the printed check.
            foreach (var stateCode in EfileStateCodes)
            {
                if (DidEfileState.ContainsKey(stateCode) && DidEfileState[stateCode] && CanReplaceEfileState.ContainsKey(stateCode))
                {
                    didMailStates[stateCode] = !CanReplaceEfileState[stateCode];
                }
                else if (DidPrintState.ContainsKey(stateCode) && DidPrintState[stateCode])
                {
                    AskIfMailedState[stateCode] = true;
                }
            }

            // AskIfMailed flags may already be true from DetermineWhatHasBeenDone; this method
            // only ever sets them to true, never back to false.
            if (AskIfMailedFederal || AskIfMailedEmployee || AskIfMailedState.Any(s => s.Value))
            {
                var answer = askIfMailedCallback(AskIfMailedFederal, AskIfMailedEmployee, AskIfMailedState);

                if (answer == null)
                {
                    return null;
                }

                if (AskIfMailedFederal)
                {
                    // The answer is stored both in the result and in DidMail*, so the next
                    // DetermineWhatHasBeenDone run treats that copy as mailed.
                    didMailFederal = DidMailFederal = answer.Item1;
                }

                if (AskIfMailedEmployee)
                {
                    didMailEmployee = DidMailEmployee = answer.Item2;
                }

                foreach (string stateCode in EfileStateCodes)
                {
                    if (AskIfMailedState.ContainsKey(stateCode) && AskIfMailedState[stateCode])
                    {
                        // The callback's state dictionary must contain every code asked about, or
                        // the indexer throws; states asked about but outside EfileStateCodes are
                        // not written back.
                        didMailStates[stateCode] = DidMailState[stateCode] = answer.Item3[stateCode];
                    }
                }
            }

            return new Tuple<bool, bool, Dictionary<string, bool>>(didMailFederal, didMailEmployee, didMailStates);
        }

        /// <summary>
        /// True when at least one copy was printed but not e-filed, which is the set of copies
        /// whose mailing status is in question.
        /// </summary>
        public bool ShowAllMailedDialog()
        {
            return AuditFile.CurrentStatus.Copies
                .Where(copy => copy.Printed && !copy.Efiled)
                .ToList()
                .Any();
        }

        /// <summary>
        /// Marks the current transaction as a start-over and appends a fresh transaction, which
        /// leaves the marked one second from the end, the position IsStartOver checks.
        /// </summary>
        public void ClearCurrentStatus()
        {
            AuditFile.CurrentTransaction.Action = Transaction.ActionType.StartOver;
            AuditFile.Transactions.Add(new Transaction());
            AuditFile.StartOver = true;
        }

        public bool IsStartOver()
        {
            // Compares the last three characters case-sensitively, so the file name must be at
            // least three characters long.
            if (AuditFile.FileNameOpenedAs.Substring(AuditFile.FileNameOpenedAs.Length - 3) != "AAF")
            { return false; }
                
            // With fewer than two transactions there is no earlier transaction to inspect.
            if (AuditFile.Transactions.Count < 2)
            { return false; }
            bool check = AuditFile.Transactions[AuditFile.Transactions.Count - 2].Action == Transaction.ActionType.StartOver;
            return check;
        }

        /// <summary>
        /// Adds at most one reprint filing, chosen by the first matching selection in this order:
        /// federal (plain or watermarked), custom employee, employee, employee notice, employer.
        /// Single throws unless exactly one matching copy, form or history exists; with no
        /// selection nothing is added.
        /// </summary>
        public void PopulateReprintPackage(Dictionary<FilingForm, string> forms)
        {
            // Rebuilds form entries from stored histories, attaching paper warnings looked up by
            // vendor code and form name.
            Func<List<History>, List<Form>> populateReport = histories =>
            {
                var reportFormList = new List<Form>();
                foreach (var history in histories)
                {
                    reportFormList.Add(new Form(history)
                    {
                        PaperWarning = PaperWarnings.Lookup(AuditFile.VendorCode, history.FormName),
                        SpecialPaper = PaperWarnings.SpecialPaperLookup(AuditFile.VendorCode, history.FormName)
                    });
                }
                return reportFormList;
            };

            Filing filing = null;
            if (IsPrintFederalSelected || IsPrintFederalWatermarkedSelected)
            {
                var copy = AuditFile.CurrentStatus.Copies.Single(c => c.Type == FilingType.Federal);
                filing = new Filing
                {
                    Type = copy.Type,
                    Printed = true,
                    Records = IsPrintFederalWatermarkedSelected,
                    Date = copy.Date
                };
                filing.Forms.AddRange(populateReport(copy.Histories));
            }
            else if (IsPrintEmployeeCustomSelected)
            {
                // The custom employee form has no stored history, so it is built from the supplied
                // form file and dated now rather than copying a prior date.
                filing = new Filing
                {
                    Type = FilingType.Employee,
                    Printed = true,
                    Date = DateTime.Now
                };
                var form = forms.Where(f =>
                        f.Key.FilingFormType == FilingFormType.Employee &&
                        f.Key.LogicalForm.FormType == AcaSupport.FormType.FormLike).Single();
                filing.Forms.Add(new Form
                {
                    Description = form.Key.Description,
                    FormName = form.Key.FormPageNames[0],
                    AufVersion = AuditFile.CurrentPackage.AufVersion,
                    ReportInputFile = form.Value,
                    Type = AuditFileDLL.FormType.AdHoc1095B,
                    Flags = FormFlags.SkipsValidation | FormFlags.Filed,
                    PaperWarning = PaperWarnings.Lookup(AuditFile.VendorCode, form.Key.FormPageNames[0]),
                    SpecialPaper = PaperWarnings.SpecialPaperLookup(AuditFile.VendorCode, form.Key.FormPageNames[0])
                });
            }
            else if (IsPrintEmployeeSelected)
            {
                var copy = AuditFile.CurrentStatus.Copies.Single(c => c.Type == FilingType.Employee);
                filing = new Filing
                {
                    Type = copy.Type,
                    Printed = IsPrintEmployeeSelected,
                    Date = copy.Date
                };
                var history = copy.Histories
                    .Where(h => h.Type == AuditFileDLL.FormType.AdHoc1095B).Single();
                filing.Forms.AddRange(populateReport(new List<History> { history }));
            }
            else if (IsPrintEmployeeNoticeSelected)
            {
                var copy = AuditFile.CurrentStatus.Copies.Single(c => c.Type == FilingType.Employee);
                filing = new Filing
                {
                    Type = copy.Type,
                    Printed = IsPrintEmployeeNoticeSelected,
                    Date = copy.Date
                };
                var history = copy.Histories
                    .Where(h => h.Type == AuditFileDLL.FormType.AdHocBratalin).Single();
                filing.Forms.AddRange(populateReport(new List<History> { history }));
            }
            else if (IsPrintEmployerSelected)
            {
                var copy = AuditFile.CurrentStatus.Copies.Single(c => c.Type == FilingType.Employer);
                filing = new Filing
                {
                    Type = copy.Type,
                    Printed = IsPrintEmployerSelected,
                    Date = copy.Date
                };
                filing.Forms.AddRange(populateReport(copy.Histories));
            }

            if (filing != null)
            {
                AuditFile.CurrentPackage.Filings.Add(filing);
            }
        }

        /// <summary>
        /// Rebuilds CurrentPackage from scratch: guarantees a transaction exists, clears the
        /// package, sets the transaction action from Mode, fills per-state selections, copies the
        /// counts, and then adds either a reprint filing or one filing per selected category and
        /// state.
        /// </summary>
        public void PopulatePackage(string builderVersion, decimal aufVersion, Dictionary<FilingForm,string> forms, int EmployeeCount = 0, int CorrectedCount = 0, int AddedCount = 0, int DeletedCount = 0, Dictionary<string, int> StateEmployeeCounts = null)
        {
            // A placeholder transaction is added when the list is empty so that the action set
            // below has a transaction to land on.
            if (!AuditFile.Transactions.Any())
            {
                AuditFile.Transactions.Add(new Transaction
                {
                    Action = Transaction.ActionType.None
                });
            }

            AuditFile.ClearCurrentPackage();
            switch (Mode)
            {
                case DecisionMode.Unknown:
                case DecisionMode.Filing:
                case DecisionMode.Additional:
                case DecisionMode.TestDrive:
                    AuditFile.CurrentTransaction.Action = Transaction.ActionType.BuildFiling;
                    break;
                case DecisionMode.Reprint:
                    AuditFile.CurrentTransaction.Action = Transaction.ActionType.Reprint;
                    break;
                case DecisionMode.Correction:
                    AuditFile.CurrentTransaction.Action = Transaction.ActionType.BuildCorrection;

                    // For a correction, each category previously sent is re-selected, preferring
                    // e-file over print when both were done.
                    if (DidEfileFederal)
                    {
                        IsEfileFederalSelected = true;
                    }
                    else if (DidPrintFederal)
                    {
                        IsPrintFederalSelected = true;
                    }

                    if (DidEfileEmployee)
                    {
                        IsEfileEmployeeSelected = true;
                    }
                    else if (DidPrintEmployee)
                    {
                        IsPrintEmployeeSelected = true;
                    }

                    if (DidPrintEmployer)
                    {
                        IsPrintEmployerSelected = true;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            HaveEfiledAllStates = EfileStateCodes.All(c => DidEfileState.ContainsKey(c) && DidEfileState[c] && CanReplaceEfileState.ContainsKey(c) && !CanReplaceEfileState[c]);
            // States already e-filed are forced on; other states keep any existing choice and
            // default to false only when absent, so every listed code has an entry before the loop
            // below indexes it.
            foreach (var efileStateCode in EfileStateCodes)
            {
                if (DidEfileState.ContainsKey(efileStateCode) && DidEfileState[efileStateCode])
                {
                    IsEfileStateSelected[efileStateCode] = true;
                }
                else if (!IsEfileStateSelected.ContainsKey(efileStateCode))
                {
                    IsEfileStateSelected[efileStateCode] = false;
                }
            }

            // Counts go onto the package before any filing is built, because the populate methods
            // copy EmployeeCount and CorrectedCount from it.
            AuditFile.CurrentPackage.BuilderVersion = builderVersion;
            AuditFile.CurrentPackage.AufVersion = aufVersion;
            // Computed after the Correction branch so auto-selected e-files are included.
            AuditFile.CurrentPackage.FilingChoice = determineFilingOptions();
            AuditFile.CurrentPackage.EmployeeCount = EmployeeCount;
            AuditFile.CurrentPackage.CorrectedCount = CorrectedCount;
            AuditFile.CurrentPackage.AddedCount = AddedCount;
            AuditFile.CurrentPackage.DeletedCount = DeletedCount;
            AuditFile.CurrentPackage.StateEmployeeCounts = StateEmployeeCounts;

            if (Mode == DecisionMode.Reprint)
                {
                    PopulateReprintPackage(forms);
                }
            else
            {
                if (IsEfileFederalSelected || IsPrintFederalSelected)
                {
                    populateFederalFiling(forms);
                }
                if (IsEfileEmployeeSelected || IsPrintEmployeeSelected)
                {
                    populateEmployeeFiling(forms);
                }
                if (IsPrintEmployerSelected)
                {
                    populateEmployerFiling(forms);
                }
                foreach (var efileStateCode in EfileStateCodes)
                {
                    if (IsEfileStateSelected[efileStateCode])
                    {
                        // Each selected state needs an entry in StateEmployeeCounts, which
                        // defaults to null, or populateStateFiling throws.
                        populateStateFiling(efileStateCode);
                    }
                }
            }
        }

        private void populateFederalFiling(Dictionary<FilingForm, string> forms)
        {
            var filing = new Filing
            {
                Type = FilingType.Federal,
                Efiled = IsEfileFederalSelected,
                Printed = IsPrintFederalSelected || IsPrintFederalWatermarkedSelected,
                Records = IsPrintFederalWatermarkedSelected,
                Date = DateTime.Now,
                EmployeeCount = AuditFile.CurrentPackage.EmployeeCount,
                CorrectedCount = AuditFile.CurrentPackage.CorrectedCount
            };
            populateForms(filing, FilingFormType.Federal, forms);

            AuditFile.CurrentPackage.Filings.Add(filing);
        }

        private void populateEmployeeFiling(Dictionary<FilingForm,string> forms)
        {
            var filing = new Filing
            {
                Type = FilingType.Employee,
                Efiled = IsEfileEmployeeSelected,
                Printed = IsPrintEmployeeSelected,
                Date = DateTime.Now,
                EmployeeCount = AuditFile.CurrentPackage.EmployeeCount,
                CorrectedCount = AuditFile.CurrentPackage.CorrectedCount
            };
            populateForms(filing, FilingFormType.Employee, forms);

            AuditFile.CurrentPackage.Filings.Add(filing);
        }

        private void populateEmployerFiling(Dictionary<FilingForm,string> forms)
        {
            var filing = new Filing
            {
                Type = FilingType.Employer,
                Efiled = false,
                Printed = IsPrintEmployerSelected,
                Date = DateTime.Now,
                EmployeeCount = AuditFile.CurrentPackage.EmployeeCount,
                CorrectedCount = AuditFile.CurrentPackage.CorrectedCount
            };
            populateForms(filing, FilingFormType.Employer, forms);

            AuditFile.CurrentPackage.Filings.Add(filing);
        }

        private void populateStateFiling(string stateCode)
        {
            // Efiled is true here since this method is reached only for selected states; state
            // filings carry no printed copy and no corrected count.
            var filing = new Filing
            {
                Type = FilingType.State,
                Identifier = stateCode,
                Efiled = IsEfileStateSelected[stateCode],
                Printed = false,
                Date = DateTime.Now,
                EmployeeCount = AuditFile.CurrentPackage.StateEmployeeCounts[stateCode],
                CorrectedCount = 0
            };

            AuditFile.CurrentPackage.Filings.Add(filing);
        }

        /// <summary>
        /// Adds one form per supplied form whose filing type matches, mapping its logical form type
        /// to the audit-file form type; an unmapped type throws. The first page name serves as form
        /// name and as the key for paper-warning lookups.
        /// </summary>
        private void populateForms(Filing filing, FilingFormType filingFormType, Dictionary<FilingForm, string> forms)
        {
            foreach (var form in forms.Where(f => f.Key.FilingFormType == filingFormType).ToList())
            {
                AuditFileDLL.FormType type;
                switch (form.Key.LogicalForm.FormType)
                {
                    case AcaSupport.FormType.FormLike:
                        type = AuditFileDLL.FormType.AdHoc1095B;
                        break;
                    case AcaSupport.FormType.Pdf:
                        type = AuditFileDLL.FormType.AdHocPdf;
                        break;
                    case AcaSupport.FormType.Bratalin:
                        type = AuditFileDLL.FormType.AdHocBratalin;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                filing.Forms.Add(new Form
                {
                    Description = form.Key.Description,
                    FormName = form.Key.FormPageNames[0],
                    AufVersion = AuditFile.CurrentPackage.AufVersion,
                    ReportInputFile = form.Value,
                    Type = type,
                    Flags = FormFlags.SkipsValidation | FormFlags.Filed,
                    PaperWarning = PaperWarnings.Lookup(AuditFile.VendorCode, form.Key.FormPageNames[0]),
                    SpecialPaper = PaperWarnings.SpecialPaperLookup(AuditFile.VendorCode, form.Key.FormPageNames[0])
                });
            }
        }

        /// <summary>
        /// True only while some listed state is not yet fully e-filed and an employee's
        /// comma-separated DestinationState names a non-empty, trimmed code with no e-file record
        /// at all. Example: "XX, YY" with only XX in DidEfileState gives true because YY is
        /// missing; a null employee list gives false.
        /// </summary>
        internal bool GetAreStateAdditionsPossible(IEnumerable<AcaSupport.Prototypes.Employee> employees)
        {
            if (!HaveEfiledAllStates)
            {
                if (employees == null)
                {
                    return false;
                }
                return employees.Any(e => (e.Has("DestinationState") && e.Get<string>("DestinationState", true).Split(',').Select(ds => ds.Trim()).Any(ds => !string.IsNullOrEmpty(ds) && !DidEfileState.ContainsKey(ds))));
            }
            return false;
        }
    }
}
