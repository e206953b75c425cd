/*
 * Builds the e-file header record that EfileHeaderWriter later turns into XML. It counts the
 * document's employees by e-file flag and by added, changed or deleted status, reads the taxpayer
 * contact details from the company settings file in the working folder, and stamps the running
 * assembly's file version. Two helpers fill derived fields on the same object: GetStateEmpCounts
 * tallies employees per destination state, and _getIs1094Change decides whether company-level data
 * changed enough to flag a 1094 change. Nothing is kept between calls, so every value is
 * recomputed from the document and settings each time Run is invoked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using AcaSupport;
using Prototypes = AcaSupport.Prototypes;

namespace AcaPreparer
{
    public static class EfileHeaderBuilder
    {
        /// <summary>
        /// The parameters are copied into the header as given. efileOption, acaFilename, forms and
        /// the two mode flags are not inspected here, and isCompleteSelected only controls whether
        /// per-state counts are computed.
        /// </summary>
        public static EfileHeader Run(
            AcaDoc doc,
            int efileOption,
            string acaFilename,
            List<String> forms,
            bool isCdArchiveIncluded,
            bool isCorrectionMode,
            bool isCompleteSelected)
        {
            var employees = doc.Company.Employees;
            // An employee with no IsElectronicOnly value counts as e-file because Get is given
            // true as its default. Every count below uses the same default, so for each status the
            // e-file and print counts add up to that status's total.
            var efileEmployees = employees.Where(e => e.Get("IsElectronicOnly", true)).ToList();

            // The contact, address, SSN mask and sender EIN fields come from this settings file
            // rather than from the document, so the header reflects whatever the file holds when
            // Run is called.
            var companyIni = new CompanyIni(FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working,
                BratalinSettings.FileNames.CompanyEiniFileName));

            // The version reported is the file version of the running assembly, not a value taken
            // from the document.
            string acaVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;


            // The filing period covers the whole filing year. The first day is January 1, and the
            // last day is January 1 of the next year minus one day, so filing year Y gives
            // December 31 of Y with no special case for leap years. Fax and email are sent empty,
            // and the auto-enroll, batch and web service flags are set to false here.
            return new EfileHeader
            {
                VendorCode = BratalinSettings.CommandLine.VendorCode,
                VendorApp = doc.Company.Get("VendorApp").ToString(),
                BratalinVersion = acaVersion,
                IsTest = false,

                FilingDescription = BratalinSettings.FormSeries.DisplayFormSetName,
                FilingFirstDate = new DateTime(BratalinSettings.FilingYear, 1, 1),
                FilingLastDate = new DateTime(BratalinSettings.FilingYear + 1, 1, 1).Subtract(new TimeSpan(1, 0, 0, 0)),
                IsAdditional = AcaDecisionTree.Instance.Mode == DecisionMode.Additional,

                TaxpayerName = companyIni.CompanyName,
                TaxpayerEin = BratalinSettings.ConfigIni.Ein,
                TaxpayerContactName = companyIni.ContactFirst + " " + companyIni.ContactLast,
                TaxPayerTitle = companyIni.ContactTitle,
                TaxPayerAddress1 = companyIni.AddressLine1,
                TaxPayerAddress2 = companyIni.AddressLine2,
                TaxPayerCity = companyIni.City,
                TaxPayerState = companyIni.State,
                TaxPayerZip = companyIni.Zip,
                TaxPayerPhone = companyIni.ContactPhone,
                TaxPayerFax = "",
                TaxPayerEmail = "",
                IsAutoEnrollTaxpayer = false,
                IsSubmitForBatch = false,
                IsWebServiceContacted = false,
                EfileOption = efileOption,
                EmpCount = employees.Count,
                EfileEmpCount = efileEmployees.Count,
                CorrectedEmpCount = doc.Company.Employees.Where(e => e.AcdStatus == AcdStatus.Changed).Count(),
                CorrectedEfileEmpCount = doc.Company.Employees.Where(e => e.AcdStatus == AcdStatus.Changed && e.Get("IsElectronicOnly", true)).Count(),
                CorrectedPrintEmpCount = doc.Company.Employees.Where(e => e.AcdStatus == AcdStatus.Changed && !e.Get("IsElectronicOnly", true)).Count(),
                AddedEmpCount = doc.Company.Employees.Where(e => e.AcdStatus == AcdStatus.Added).Count(),
                AddedEfileEmpCount = doc.Company.Employees.Where(e => e.AcdStatus == AcdStatus.Added && e.Get("IsElectronicOnly", true)).Count(),
                AddedPrintEmpCount = doc.Company.Employees.Where(e => e.AcdStatus == AcdStatus.Added && !e.Get("IsElectronicOnly", true)).Count(),
                DeletedEmpCount = doc.Company.Employees.Where(e => e.AcdStatus == AcdStatus.Deleted).Count(),
                DeletedEfileEmpCount = doc.Company.Employees.Where(e => e.AcdStatus == AcdStatus.Deleted && e.Get("IsElectronicOnly", true)).Count(),
                DeletedPrintEmpCount = doc.Company.Employees.Where(e => e.AcdStatus == AcdStatus.Deleted && !e.Get("IsElectronicOnly", true)).Count(),

                IsCdArchiveIncluded = isCdArchiveIncluded,
                Filename = acaFilename,
                Forms = forms,

                SsnMask = companyIni.SsnMask,
                SsnMask2 = companyIni.EciSsnMask,
                SenderEin = companyIni.PreparerEin,

                IsCorrectionMode = isCorrectionMode,
                Is1094Change = _getIs1094Change(doc, isCorrectionMode),

                StateEmpCounts = GetStateEmpCounts(doc, isCorrectionMode, isCompleteSelected)
            };
        }

        /// <summary>
        /// Returns null instead of an empty dictionary when the complete option is off, and the
        /// writer treats that the same as having no per-state data.
        /// </summary>
        public static Dictionary<string, int> GetStateEmpCounts(AcaDoc doc, bool isCorrectionMode, bool isCompleteSelected)
        {
            if (!isCompleteSelected)
                return null;
            return EfileHeaderBuilder.GetStateEmpCounts(doc, isCorrectionMode);
        }

        public static Dictionary<string, int> GetStateEmpCounts(AcaDoc doc, bool isCorrectionMode)
        {
            return GetStateEmpCounts(doc.Company, isCorrectionMode);
        }

        /// <summary>
        /// Counts are keyed by the state codes in the DestinationStates list. Matching is a
        /// case-insensitive substring test, so an employee whose DestinationState is "ca, ny" is
        /// counted under both CA and NY. A state with no matching employee gets no key at all.
        /// </summary>
        public static Dictionary<string, int> GetStateEmpCounts(Prototypes.Company company, bool isCorrectionMode)
        {
            // If no employees have destination states, no need to send ExtendedData containing empCounts per state
            if (!company.Employees.Any(e => e.Has("DestinationState")))
                return null;

            Dictionary<string, int> stateEmpCounts = new Dictionary<string, int>();

            // Only codes in this list can become keys, so a destination value that contains none
            // of them is not counted anywhere.
            foreach (string stateCode in ListManager.Instance.Lists["DestinationStates"])
            {
                // All Employees in region including current, modified, deleted and added (TOTAL_EMPCOUNT per region)
                int totalEmpCount = company.Employees.Count(e => e.Has("DestinationState") && e.Get("DestinationState").ToString().IndexOf(stateCode, StringComparison.InvariantCultureIgnoreCase) >= 0);

                // Current Added Employees in region (ADDED_EMPCOUNT per state)
                int currentAddedEmpCount = company.Employees.Count(e => e.Has("DestinationState") && e.AcdStatus == AcdStatus.Added && e.Get("DestinationState").ToString().IndexOf(stateCode, StringComparison.InvariantCultureIgnoreCase) >= 0);

                // The total includes employees of every status, deleted ones included. For
                // example, three employees in CA, one of them added, give CA=3, and in correction
                // mode, for a state that can be replaced, also CA_ADDED=1.
                if (totalEmpCount > 0)
                {
                    stateEmpCounts[stateCode] = totalEmpCount;

                    // Add added count for states that can be replaced on resubmissions only
                    if (currentAddedEmpCount > 0 & isCorrectionMode && AcaDecisionTree.Instance.CanReplaceEfileState[stateCode])
                        stateEmpCounts[stateCode + "_ADDED"] = currentAddedEmpCount;
                }
            }

            return stateEmpCounts;
        }

        /// <summary>
        /// Returns true only when all of these hold: correction mode is on, the company allows a
        /// 1094 change, the company itself is marked Changed, and either a changed company property
        /// is in the company or monthly lists or an AleMembers entry has a changed Ein, CompanyName
        /// or EmpCount. A change to any property not listed is ignored.
        /// </summary>
        private static bool _getIs1094Change(AcaDoc doc, bool isCorrectionMode)
        {
            if (!isCorrectionMode || !doc.Company.Is1094ChangePossible)
                return false;

            // As passed up by preview and attachment-builder, these are all the members that could change...
            var coMap = new[] { // Used to determine whether we need to send ACA-1094TRANS
                "DgeCompanyName",
                "DgeTradeName",
                "DgeEin",
                "DgeAddressLine1",
                "DgeAddressLine2",
                "DgeCity",
                "DgeState",
                "DgeZip",
                "DgeContactFirstName",
                "DgeContactMiddleName",
                "DgeContactLastName",
                "DgeContactNameSuffix",
                "DgeContactPhone",
                "DgeContactPhoneExt",
                "DgeCountryCode",
                "DgeForeignState",
                "DgeForeignZip",
                "IsDesignatedGovernmentEntity",
                "IsAggregatedAleGroupMember",
                "IsAuthoritativeTransmittal",
                "TotalNumberOfFormsFiled",
                "HasCoeQualifyingOfferMethod",
                "HasCoeQualifyingOfferMethodTransitionRelief",
                "HasCoeSection4980HTransitionRelief",
                "HasCoe98PctOfferMethod"
            };
            var monthlyMap = new[]{ // mas (monthly aggregated completion)
                "AllYearMinCovOffer",
                "AllYearFullTimeEmpCount",
                "AllYearTotalEmpCount",
                "AllYearAggregatedGroup",
                "AllYearSafeHarbor",
                "JanMinCovOffer",
                "JanFullTimeEmpCount",
                "JanTotalEmpCount",
                "JanAggregatedGroup",
                "JanSafeHarbor",
                "FebMinCovOffer",
                "FebFullTimeEmpCount",
                "FebTotalEmpCount",
                "FebAggregatedGroup",
                "FebSafeHarbor",
                "MarMinCovOffer",
                "MarFullTimeEmpCount",
                "MarTotalEmpCount",
                "MarAggregatedGroup",
                "MarSafeHarbor",
                "AprMinCovOffer",
                "AprFullTimeEmpCount",
                "AprTotalEmpCount",
                "AprAggregatedGroup",
                "AprSafeHarbor",
                "MayMinCovOffer",
                "MayFullTimeEmpCount",
                "MayTotalEmpCount",
                "MayAggregatedGroup",
                "MaySafeHarbor",
                "JunMinCovOffer",
                "JunFullTimeEmpCount",
                "JunTotalEmpCount",
                "JunAggregatedGroup",
                "JunSafeHarbor",
                "JulMinCovOffer",
                "JulFullTimeEmpCount",
                "JulTotalEmpCount",
                "JulAggregatedGroup",
                "JulSafeHarbor",
                "AugMinCovOffer",
                "AugFullTimeEmpCount",
                "AugTotalEmpCount",
                "AugAggregatedGroup",
                "AugSafeHarbor",
                "SepMinCovOffer",
                "SepFullTimeEmpCount",
                "SepTotalEmpCount",
                "SepAggregatedGroup",
                "SepSafeHarbor",
                "OctMinCovOffer",
                "OctFullTimeEmpCount",
                "OctTotalEmpCount",
                "OctAggregatedGroup",
                "OctSafeHarbor",
                "NovMinCovOffer",
                "NovFullTimeEmpCount",
                "NovTotalEmpCount",
                "NovAggregatedGroup",
                "NovSafeHarbor",
                "DecMinCovOffer",
                "DecFullTimeEmpCount",
                "DecTotalEmpCount",
                "DecAggregatedGroup",
                "DecSafeHarbor"
            };
            // These are the properties checked on each AleMembers entry; an entry whose Properties
            // is null is skipped.
            var aleMap = new[] { "Ein", "CompanyName", "EmpCount" };

            bool is1094Change = false;

            // A company whose status is not Changed returns false even when some of its properties
            // are flagged as changed.
            if (doc.Company.AcdStatus == AcdStatus.Changed)
            {
                // A null Properties collection on the company counts as no changes. Otherwise, one
                // matching changed property in either list is enough.
                if (doc.Company.Properties != null && doc.Company.Properties.Any(p => p.IsChanged && (coMap.Contains(p.PropertyName) || monthlyMap.Contains(p.PropertyName))))
                    is1094Change = true;

                if (doc.Company.AleMembers.Any(a => a.Properties != null && a.Properties.Any(p => p.IsChanged && aleMap.Contains(p.PropertyName))))
                    is1094Change = true;
            }

            return is1094Change;
        }
    }
}
