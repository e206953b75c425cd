/*
 * Turns an EfileHeader into a Batch XML document and saves it under the header file name in the
 * working folder. It first builds three lists of ExtendedData name/value elements: one entry per
 * form, one per promo code, and the correction-related entries, which include the per-state
 * counts. These lists go after the fixed ExtendedData entries and ahead of the Files element.
 * Booleans are written as "1" or "0", and the header object is only read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AcaSupport;

namespace AcaPreparer
{
    public static class EfileHeaderWriter
    {
        /// <summary>
        /// header.Forms must not be null because Select is called on it directly. StateEmpCounts
        /// and the promo data may be null, and are then skipped. Each call rebuilds the whole
        /// document and saves it to the same path.
        /// </summary>
        public static void Run(EfileHeader header)
        {
            Logger.Log("Preparing form extended data list...");
            // Adds one ExtendedData named FORM per entry, in the order of header.Forms; an empty
            // list adds no FORM entries.
            List<XElement> formData = header.Forms.Select(f => new XElement("ExtendedData",
                        new XElement("ExtendedName", "FORM"),
                        new XElement("ExtendedValue", f))).ToList();

            // The list starts empty so that, when no promo data is loaded, it still embeds into
            // the document as nothing.
            List<XElement> promoData = new List<XElement>();
            // Both the promo data object and its Promos collection are checked, since either can
            // be null.
            if (PromoManager.PromoData != null && PromoManager.PromoData.Promos != null)
            {
                Logger.Log("Preparing promo extended data list...");
                promoData = PromoManager.PromoData.Promos.Select(p => new XElement("ExtendedData",
                        new XElement("ExtendedName", "PROMOCODE"),
                        new XElement("ExtendedValue", p.PromoCode))).ToList();
            }

            // Despite its name, this list also carries the 1094 change flag and the per-state
            // counts. Those two are added based on their own values, not on IsCorrectionMode.
            List<XElement> correctionModeExtraData = new List<XElement>();
            // CORRECTION_MODE and 1094CHANGE are written only when set, with the value "1". When
            // false, the entry is left out rather than sent as "0", unlike the fixed flags further
            // down.
            if (header.IsCorrectionMode)
            {
                correctionModeExtraData.Add(
                    new XElement("ExtendedData",
                        new XElement("ExtendedName", "CORRECTION_MODE"),
                        new XElement("ExtendedValue", "1")));
            }

            if (header.Is1094Change)
            {
                correctionModeExtraData.Add(
                    new XElement("ExtendedData",
                        new XElement("ExtendedName", "1094CHANGE"),
                        new XElement("ExtendedValue", "1")));
            }

            // The null-conditional operator makes a null dictionary compare as not greater than
            // zero, so a null or an empty dictionary both skip the loop.
            if (header.StateEmpCounts?.Count > 0)
            {
                // Each key gets an _EMPCOUNT suffix: a total key CA becomes CA_EMPCOUNT, and an
                // added-count key CA_ADDED becomes CA_ADDED_EMPCOUNT.
                foreach (var pair in header.StateEmpCounts)
                {
                    correctionModeExtraData.Add(
                        new XElement("ExtendedData",
                            new XElement("ExtendedName", pair.Key + "_EMPCOUNT"),
                            new XElement("ExtendedValue", pair.Value)));
                }
            }

            Logger.Log("Preparing header...");
            // Elements are written to the file in the order they appear here. The List<XElement>
            // values passed as content are flattened into the Filing element, so their entries
            // become siblings of the fixed ExtendedData entries, in the order forms, promos,
            // correction extras, then Files. XElement converts the integer counts and the efile
            // option to text. Dates are formatted month/day/year, so the builder's last filing
            // date is written as 12/31 followed by the year. Only the file-name part of
            // header.Filename is written, without its directory.
            var eol = new XDocument(
                new XElement("Batch",
                    new XElement("Vendor",
                        new XElement("VendorCode", header.VendorCode),
                        new XElement("VendorApp", header.VendorApp)
                        ),
                    new XElement("Bratalin",
                        new XElement("BratalinVersion", header.BratalinVersion)
                        ),
                    new XElement("Sender",
                        new XElement("SenderEIN", header.SenderEin)
                        ),
                    new XElement("Filings",
                        new XElement("FilingsCount", "1"),
                        new XElement("Filing",
                            new XElement("IsTest", header.IsTest ? "1" : "0"),
                            new XElement("FilingType", "5"), // For Forms 1095
                            new XElement("FilingDescription", header.FilingDescription),
                            new XElement("FilingFirstDate", header.FilingFirstDate.ToString("MM/dd/yyyy")),
                            new XElement("FilingLastDate", header.FilingLastDate.ToString("MM/dd/yyyy")),
                            new XElement("FilingPeriod", "A"), // Annual
                            new XElement("IsAdditional", header.IsAdditional ? "1" : "0"),
                            new XElement("TaxPayer",
                                new XElement("TaxPayerName", header.TaxpayerName),
                                new XElement("TaxPayerEIN", header.TaxpayerEin),
                                new XElement("TaxPayerContactName", header.TaxpayerContactName),
                                new XElement("TaxPayerTitle", header.TaxPayerTitle),
                                new XElement("TaxPayerAddress1", header.TaxPayerAddress1),
                                new XElement("TaxPayerAddress2", header.TaxPayerAddress2),
                                new XElement("TaxPayerCity", header.TaxPayerCity),
                                new XElement("TaxPayerState", header.TaxPayerState),
                                new XElement("TaxPayerZip", header.TaxPayerZip),
                                new XElement("TaxPayerPhone", header.TaxPayerPhone),
                                new XElement("TaxPayerFax", header.TaxPayerFax),
                                new XElement("TaxPayerEmail", header.TaxPayerEmail)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "AUTOENROLLTAXPAYER"),
                                new XElement("ExtendedValue", header.IsAutoEnrollTaxpayer ? "1" : "0")
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "SUBMITFORBATCH"),
                                new XElement("ExtendedValue", header.IsSubmitForBatch ? "1" : "0")
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "WEBSERVICECONTACTED"),
                                new XElement("ExtendedValue", header.IsWebServiceContacted ? "1" : "0")
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "EFILEOPTION"),
                                new XElement("ExtendedValue", header.EfileOption)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "EMPCOUNT"),
                                new XElement("ExtendedValue", header.EmpCount)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "EFILE_EMPCOUNT"),
                                new XElement("ExtendedValue", header.EfileEmpCount)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "CORRECTED_EFILE_EMPCOUNT"),
                                new XElement("ExtendedValue", header.CorrectedEfileEmpCount)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "CORRECTED_PRINT_EMPCOUNT"),
                                new XElement("ExtendedValue", header.CorrectedPrintEmpCount)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "CORRECTED_EMPCOUNT"),
                                new XElement("ExtendedValue", header.CorrectedEmpCount)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "ADDED_EMPCOUNT"),
                                new XElement("ExtendedValue", header.AddedEmpCount)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "ADDED_EFILE_EMPCOUNT"),
                                new XElement("ExtendedValue", header.AddedEfileEmpCount)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "ADDED_PRINT_EMPCOUNT"),
                                new XElement("ExtendedValue", header.AddedPrintEmpCount)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "DELETED_EMPCOUNT"),
                                new XElement("ExtendedValue", header.DeletedEmpCount)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "DELETED_EFILE_EMPCOUNT"),
                                new XElement("ExtendedValue", header.DeletedEfileEmpCount)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "DELETED_PRINT_EMPCOUNT"),
                                new XElement("ExtendedValue", header.DeletedPrintEmpCount)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "CD"),
                                new XElement("ExtendedValue", header.IsCdArchiveIncluded ? "1" : "0")
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "SSNMASK"),
                                new XElement("ExtendedValue", header.SsnMask)
                            ),
                            new XElement("ExtendedData",
                                new XElement("ExtendedName", "SSNMASK2"),
                                new XElement("ExtendedValue", header.SsnMask2)
                            ),
                            formData,
                            promoData,
                            correctionModeExtraData,
                            new XElement("Files",
                                new XElement("File",
                                    new XElement("FileName", Path.GetFileName(header.Filename)),
                                    new XElement("FileType", "1"), // For Tax Preparer
                                    new XElement("FileState", "FE")
                                )
                            )
                        )
                    )
                )
            );

            Logger.Log("Header created.  Saving...");
            // Saving to a fixed path replaces any header file left there by an earlier run.
            eol.Save(FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.HeaderFileName));
            Logger.Log("Header saved.");
        }
    }
}
