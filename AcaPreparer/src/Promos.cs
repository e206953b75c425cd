/*
 * Plain data holders made only of auto-properties, with no logic. PromoManagerEnrollmentData keeps
 * parallel preparer and taxpayer contact fields, plus a third-party flag and a customer number.
 * PromoData pairs two enrollment flags with a list of PromoQuartet entries.
 */
using System.Collections.Generic;

namespace AcaPreparer
{
    /// <summary>
    /// The preparer and taxpayer groups have the same ten fields each: EIN, company, contact, two
    /// address lines, city, state, zip, email and phone.
    /// </summary>
    public class PromoManagerEnrollmentData
    {
        public string VendorCode { get; set; }

        public string PreparerEin { get; set; }
        public string PreparerCompanyName { get; set; }
        public string PreparerContactName { get; set; }
        public string PreparerAddress1 { get; set; }
        public string PreparerAddress2 { get; set; }
        public string PreparerCity { get; set; }
        public string PreparerState { get; set; }
        public string PreparerZip { get; set; }
        public string PreparerEmail { get; set; }
        public string PreparerPhone { get; set; }

        public string TaxpayerEin { get; set; }
        public string TaxpayerCompanyName { get; set; }
        public string TaxpayerContactName { get; set; }
        public string TaxpayerAddress1 { get; set; }
        public string TaxpayerAddress2 { get; set; }
        public string TaxpayerCity { get; set; }
        public string TaxpayerState { get; set; }
        public string TaxpayerZip { get; set; }
        public string TaxpayerEmail { get; set; }
        public string TaxpayerPhone { get; set; }

        public bool IsThirdParty { get; set; }

        public string CustomerNumber { get; set; }
    }

    /// <summary>
    /// Holds five string properties, despite the name: a code, a description, an image URL, an
    /// image path and a target.
    /// </summary>
    public class PromoQuartet
    {
        public string PromoCode { get; set; }
        public string PromoDescription { get; set; }
        public string PromoImageUrl { get; set; }
        public string PromoImagePath { get; set; }
        public string PromoTarget { get; set; }
    }

    public class PromoData
    {
        public bool IsTEnrolled { get; set; }
        public bool IsPEnrolled { get; set; }

        /// <summary>
        /// Nothing sets this list, so it stays null until a caller assigns it.
        /// </summary>
        public List<PromoQuartet> Promos { get; set; }
    }
}
