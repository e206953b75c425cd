/*
 * A plain carrier of batch header values with no logic of its own: every member is an
 * auto-property, so each holds its type's default (null, false, zero, DateTime.MinValue) until the
 * code filling it sets it, and no member checks or depends on another.
 */
using System;
using System.Collections.Generic;

namespace AcaPreparer
{
    /// <summary>
    /// The values of an e-file batch header: EfileHeaderBuilder fills it, EfileHeaderWriter writes
    /// it as header.xml and SubmissionProcessor hands it to the e-file client.
    /// </summary>
    public class EfileHeader
    {
        public string VendorCode { get; set; }
        public string VendorApp { get; set; }
        public string BratalinVersion { get; set; }
        public bool IsTest { get; set; }

        public string FilingDescription { get; set; }
        /// <summary>
        /// Unset, these dates stay DateTime.MinValue rather than null, so a header built without
        /// them carries year 1 instead of showing a missing date.
        /// </summary>
        public DateTime FilingFirstDate { get; set; }
        public DateTime FilingLastDate { get; set; }
        public bool IsAdditional { get; set; }

        public string TaxpayerName { get; set; }
        public string TaxpayerEin { get; set; }
        public string TaxpayerContactName { get; set; }
        public string TaxPayerTitle { get; set; }
        public string TaxPayerAddress1 { get; set; }
        public string TaxPayerAddress2 { get; set; }
        public string TaxPayerCity { get; set; }
        public string TaxPayerState { get; set; }
        public string TaxPayerZip { get; set; }
        public string TaxPayerPhone { get; set; }
        public string TaxPayerFax { get; set; }
        public string TaxPayerEmail { get; set; }

        public bool IsAutoEnrollTaxpayer { get; set; }
        public bool IsSubmitForBatch { get; set; }
        public bool IsWebServiceContacted { get; set; }
        public int EfileOption { get; set; }

        /// <summary>
        /// These counts are independent ints; nothing here keeps a total equal to the sum of its
        /// e-file and print counts.
        /// </summary>
        public int EmpCount { get; set; }
        public int EfileEmpCount { get; set; }
        public int CorrectedEmpCount { get; set; }
        public int CorrectedEfileEmpCount { get; set; }
        public int CorrectedPrintEmpCount { get; set; }
        public int AddedEmpCount { get; set; }
        public int AddedEfileEmpCount { get; set; }
        public int AddedPrintEmpCount { get; set; }
        public int DeletedEmpCount { get; set; }
        public int DeletedEfileEmpCount { get; set; }
        public int DeletedPrintEmpCount { get; set; }

        public bool IsCdArchiveIncluded { get; set; }
        public string Filename { get; set; }
        /// <summary>
        /// Null until assigned, since the property has no initializer; code reading it meets null
        /// when the filler left it unset.
        /// </summary>
        public List<string> Forms { get; set; }

        public string SsnMask { get; set; }
        public string SsnMask2 { get; set; }
        public string SenderEin { get; set; }

        public bool IsCorrectionMode { get; set; }
        public bool Is1094Change { get; set; }
        /// <summary>
        /// Also null until assigned, with no initializer.
        /// </summary>
        public Dictionary<string, int> StateEmpCounts { get; set; }
    }
}
