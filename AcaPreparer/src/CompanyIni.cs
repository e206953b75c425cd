/*
 * Decrypts a company settings file, reads it as INI-style sections into typed properties, and
 * copies those values onto a company entity. Construction decrypts the file once into a list of
 * lines, then load fills each property through GetValue, which scans that list for a bracketed
 * section header and a name=value line beneath it. UpdateCompanyEntity builds a new instance from
 * the working folder. When change tracking is on, it first checks whether the settings differ from
 * the entity's original values, and only then overwrites the entity's fields. That order matters
 * because the correction check reads the entity's current country codes, which the later
 * assignments replace.
 */
using AcaSupport;
using AcaSupport.Crypto;
using AcaSupport.Prototypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Security.Cryptography;
using System.Reflection;

namespace AcaPreparer
{
    /// <summary>
    /// Every property is set once during construction from the decrypted lines; nothing in this
    /// class writes values back to the file.
    /// </summary>
    public class CompanyIni
    {
        #region Public Properties

        // Company Setup
        public string CompanyName { get; set; }
        public string TradeName { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string ForeignState { get; set; }
        public string ForeignZip { get; set; }
        public string ContactFirst { get; set; }
        public string ContactMiddle { get; set; }
        public string ContactLast { get; set; }
        public string ContactSuffix { get; set; }
        public string ContactPhone { get; set; }
        public string ContactPhoneExt { get; set; }
        public string ContactEmail { get; set; }
        public string ContactName { get; set; }
        public string ContactTitle { get; set; }

        // Company Setup > DGE Profile
        public bool IsDesignatedGovernmentEntity { get; set; }
        /// <summary>
        /// The Dge values are loaded only when the DGE flag reads exactly Y; otherwise they stay
        /// null and are copied to the entity as null.
        /// </summary>
        public string DgeCompanyName { get; set; }
        public string DgeTradeName { get; set; }
        public string DgeEin { get; set; }
        public string DgeAddressLine1 { get; set; }
        public string DgeAddressLine2 { get; set; }
        public string DgeCity { get; set; }
        public string DgeState { get; set; }
        public string DgeZip { get; set; }
        public string DgeCountryCode { get; set; }
        public string DgeForeignState { get; set; }
        public string DgeForeignZip { get; set; }
        public string DgeContactFirstName { get; set; }
        public string DgeContactMiddleName { get; set; }
        public string DgeContactLastName { get; set; }
        public string DgeContactNameSuffix { get; set; }
        public string DgeContactPhone { get; set; }
        public string DgeContactPhoneExt { get; set; }

        /// <summary>
        /// The Ocp values are loaded only when the OCP flag is Y. Otherwise they stay null, and
        /// UpdateCompanyEntity fills the entity's Ocp fields from the company's own data instead.
        /// </summary>
        public bool IsOtherCoverageProvider { get; set; }
        /// <summary>
        /// This is unique to f1095Bs
        /// </summary>
        public string OcpCompanyName { get; set; }
        public string OcpTradeName { get; set; }
        public string OcpEin { get; set; }
        public string OcpAddressLine1 { get; set; }
        public string OcpAddressLine2 { get; set; }
        public string OcpCity { get; set; }
        public string OcpState { get; set; }
        public string OcpZip { get; set; }
        public string OcpCountryCode { get; set; }
        public string OcpContactPhone { get; set; }
        public string OcpContactPhoneExt { get; set; }

        public bool IsTestDrive { get; set; }
        /// <summary>
        /// This is 25 when AcaTestDrive is Limited and -1 for any other value, including a missing
        /// key.
        /// </summary>
        public int TestDriveMax { get; set; }
        public string SsnMask { get; set; }
        public string EciSsnMask { get; set; }

        public bool IsThirdPartyPreparer { get; set; }
        public string PreparerEin { get; set; }
        public string PreparerAddress1 { get; set; }
        public string PreparerAddress2 { get; set; }
        public string PreparerCity { get; set; }
        public string PreparerState { get; set; }
        public string PreparerZip { get; set; }
        public string PreparerCompanyName { get; set; }
        public string PreparerContactName { get; set; }
        public string PreparerEmail { get; set; }
        public string PreparerPhone { get; set; }
        public string CustomerNumber { get; set; }

        //Active company file path
        public string FilePath { get; private set; }
        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// load throws when CompanyName or the contact FirstName is empty, so the success message
        /// is logged only for a file that has both.
        /// </summary>
        public CompanyIni(string companyIniPath)
        {
            AcaSupport.Logger.Log("Loading company ini file from path \"{0}\"...", companyIniPath);
            load(companyIniPath);
            AcaSupport.Logger.Log("Company ini file loaded successfully.", companyIniPath);
        }
        #endregion Constructors

        #region Private Methods
        
        /// <summary>
        /// This holds the decrypted file as lines for the object's lifetime, so GetValue can still
        /// be called publicly after construction. Each lookup rescans the whole list from the top.
        /// </summary>
        private List<string> m_lines;
        private void load(string companyIniPath)
        {
            // The file is decrypted whole with the command-line key, CRLF endings become LF, and
            // the text is split on LF. As a result no line carries a trailing carriage return into
            // GetValue's key and header comparisons.
            FilePath = companyIniPath;

            //decrypt and split company.ini file into lines
            m_lines = AESCrypto.DecryptFile(companyIniPath, BratalinSettings.CommandLine.EncryptionKey, null).Replace("\r\n", "\n").Split("\n".ToCharArray()).ToList();

            // Both required values are read before either check runs. The first empty one in check
            // order, CompanyName then FirstName, decides which exception is thrown.
            CompanyName = GetValue("COMPANY", "CompanyName");
            ContactFirst = GetValue("CONTACT", "FirstName");
            // CompanyName has already been read above, so an ini with no CompanyName
            // under [COMPANY] stops loading here.
            if(string.IsNullOrEmpty(CompanyName))
            {
                throw new Exception("Company INI missing CompanyName parameter in COMPANY category. companyIniPath: \"" + companyIniPath + "\"");
            }

            TradeName = GetValue("COMPANY", "TradeName");
            AddressLine1 = GetValue("COMPANY", "Address1");
            AddressLine2 = GetValue("COMPANY", "Address2");
            City = GetValue("COMPANY", "City");
            Country = GetValue("COMPANY", "Country");
            // A missing or empty Country is treated as US. Example: Country=CA with State=ON and
            // Zip=K1A stores ON and K1A as ForeignState and ForeignZip and leaves State and Zip
            // empty. With no Country key, Country becomes US and State and Zip are read normally.
            if (Country == "US" || string.IsNullOrEmpty(Country))
            {
                Country = "US"; //Default
                State = GetValue("COMPANY", "State");
                Zip = GetValue("COMPANY", "Zip");
                ForeignState = "";
                ForeignZip = "";
            }
            else
            {
                State = "";
                Zip = "";
                ForeignState = GetValue("COMPANY", "State");
                ForeignZip = GetValue("COMPANY", "Zip");
            }
            // ContactFirst is not reassigned between its read and this check.
            if (string.IsNullOrEmpty(ContactFirst))
            {
                throw new Exception("Company INI missing FirstName parameter in CONTACT category. companyIniPath: \"" + companyIniPath + "\"");
            }

            ContactMiddle = GetValue("CONTACT", "MiddleName");
            ContactLast = GetValue("CONTACT", "LastName");
            ContactSuffix = GetValue("CONTACT", "NameSuffix");
            ContactPhone = GetValue("CONTACT", "Phone");
            ContactPhoneExt = GetValue("CONTACT", "PhoneExt");
            ContactEmail = GetValue("CONTACT", "Email");
            ContactName = GetValue("CONTACT", "Name");
            ContactTitle = GetValue("CONTACT", "Title");

            // Each of these Y flags is true only for the exact text Y, so y, Yes or a missing key
            // all give false.
            IsThirdPartyPreparer = GetValue("PREPARER", "Preparer") == "Y";
            PreparerEin = GetValue("PREPARER", "Ein");
            PreparerAddress1 = GetValue("PREPARER", "Address1");
            PreparerAddress2 = GetValue("PREPARER", "Address2");
            PreparerCity = GetValue("PREPARER", "City");
            PreparerState = GetValue("PREPARER", "State");
            PreparerZip = GetValue("PREPARER", "Zip");
            PreparerCompanyName = GetValue("PREPARER", "CompanyName");
            PreparerContactName = GetValue("PREPARER", "ContactName");
            PreparerEmail = GetValue("PREPARER", "Email");
            PreparerPhone = GetValue("PREPARER", "Phone");

            // When the flag is not Y, no DGE keys are read at all, even if the section contains
            // them.
            IsDesignatedGovernmentEntity = GetValue("DGE", "DGE") == "Y";
            if (IsDesignatedGovernmentEntity)
            {
                DgeCompanyName = GetValue("DGE", "CompanyName");
                DgeEin = GetValue("DGE", "Ein");
                DgeTradeName = GetValue("DGE", "TradeName");
                DgeAddressLine1 = GetValue("DGE", "Address1");
                DgeAddressLine2 = GetValue("DGE", "Address2");
                DgeCity = GetValue("DGE", "City");
                DgeCountryCode = GetValue("DGE", "Country");
                // This uses the same rule as the company address. An empty or US country keeps
                // State and Zip as domestic values and forces the code to US; any other code moves
                // them into the foreign fields.
                if (DgeCountryCode == "US" || string.IsNullOrEmpty(DgeCountryCode))
                {
                    DgeState = GetValue("DGE", "State");
                    DgeZip = GetValue("DGE", "Zip");
                    DgeCountryCode = "US";
                    DgeForeignState = "";
                    DgeForeignZip = "";
                }
                else
                {
                    DgeState = "";
                    DgeZip = "";
                    DgeForeignState = GetValue("DGE", "State");
                    DgeForeignZip = GetValue("DGE", "Zip");
                }
                DgeContactFirstName = GetValue("DGE", "ContactFirstName");
                DgeContactMiddleName = GetValue("DGE", "ContactMiddleName");
                DgeContactLastName = GetValue("DGE", "ContactLastName");
                DgeContactNameSuffix = GetValue("DGE", "ContactNameSuffix");
                DgeContactPhone = GetValue("DGE", "Phone");
                DgeContactPhoneExt = GetValue("DGE", "PhoneExt");
            }
            // Unlike the company and DGE addresses, the OCP country is stored exactly as read, and
            // State and Zip are not split into domestic and foreign here. UpdateCompanyEntity does
            // that split later.
            IsOtherCoverageProvider = GetValue("OCP", "OCP") == "Y";
            if (IsOtherCoverageProvider)
            {
                OcpCompanyName = GetValue("OCP", "CompanyName");
                OcpEin = GetValue("OCP", "Ein");
                OcpTradeName = GetValue("OCP", "TradeName");
                OcpCountryCode = GetValue("OCP", "Country");
                OcpAddressLine1 = GetValue("OCP", "Address1");
                OcpAddressLine2 = GetValue("OCP", "Address2");
                OcpCity = GetValue("OCP", "City");
                OcpState = GetValue("OCP", "State");
                OcpZip = GetValue("OCP", "Zip");
                OcpContactPhone = GetValue("OCP", "Phone");
                OcpContactPhoneExt = GetValue("OCP", "PhoneExt");
            }
            string atd = GetValue("COMPANY_SETUP", "AcaTestDrive");  // Test drive option (e.g. AcaTestDrive=Limited)

            // Only the exact text No turns test drive off. A missing key gives null, which is not
            // No, so IsTestDrive is true in that case.
            IsTestDrive = atd != "No";    // Conditional statement to set the IsTestDrive object based on AcaTestDrive value
            // Example: AcaTestDrive=Limited gives IsTestDrive true with a limit of 25, Full gives
            // true with -1, and No gives false with -1.
            TestDriveMax = atd == "Limited" ? 25 : -1;      // Conditional statement to set test drive address limit

            SsnMask = GetValue("ACA", "SsnMask");
            EciSsnMask = GetValue("ACA", "EciSsnMask");
            // The customer number comes from the VendorCustomerID key in the COMPANY_SETUP
            // section, not from a key named CustomerNumber.
            CustomerNumber = GetValue("COMPANY_SETUP", "VendorCustomerID");
        }

        /// <summary>
        /// The method walks the lines in order, tracking the most recent section header, and
        /// returns the value of the first line in the requested section whose key matches. The
        /// section and key are both compared exactly and with case. A repeated section name is
        /// searched again wherever it reappears.
        /// </summary>
        public string GetValue(string category, string name)
        {
            string currentCategory = "";
            foreach (string line in m_lines)
            {
                // Any line starting with [ switches the current section. Brackets and surrounding
                // spaces are trimmed, so "[ COMPANY ]" becomes COMPANY.
                if (line.StartsWith("["))
                {
                    currentCategory = line.Trim(new char[] { '[', ']' }).Trim();
                }
                else if (currentCategory == category)
                {
                    // The key is not trimmed, so "City = X" yields the key "City " and does not
                    // match City. For "City=Springfield", the split gives ["City", "Springfield"]
                    // and returns Springfield. Only the text between the first and second = is
                    // returned.
                    string[] keyValue = line.Split("=".ToCharArray());
                    if (keyValue.Length >= 2 && keyValue[0] == name)
                        return keyValue[1];
                }
            }
            // The method returns null when the section or key is absent. Callers test for this
            // with string.IsNullOrEmpty, or through the != "No" and == "Y" comparisons.
            return null;
        }

        /// <summary>
        /// Updates the company entity with the corresponding values from the PDF company.ini file
        /// </summary>
        /// <param name="company">Company entity object</param>
        public static void UpdateCompanyEntity(dynamic company)
        {
            // Each call reads and decrypts the file again from the working data folder, and it
            // throws whatever load throws if required values are missing.
            string companyIniFilePath = FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.CompanyEiniFileName);
            CompanyIni companyIni = new CompanyIni(companyIniFilePath);
            // The correction check has to run before the assignments below. It compares the
            // settings with the entity's current CountryCode and DgeCountryCode, which this method
            // then overwrites.
            if (Entity.IsChangeTrackingEnabled)
            {
                handleCorrectedValues(companyIni, company);
            }
            // The EIN comes from the configuration settings rather than from the company settings
            // file.
            company.Ein = BratalinSettings.ConfigIni.Ein;
            company.CompanyName = companyIni.CompanyName;
            company.AddressLine1 = companyIni.AddressLine1;
            company.AddressLine2 = companyIni.AddressLine2;
            company.City = companyIni.City;
            company.State = companyIni.State;
            company.Zip = companyIni.Zip;
            company.ContactFirst = companyIni.ContactFirst;
            company.ContactLast = companyIni.ContactLast;
            company.ContactMiddle = companyIni.ContactMiddle;
            company.ContactSuffix = companyIni.ContactSuffix;
            company.ContactPhone = companyIni.ContactPhone;
            company.ContactPhoneExt = companyIni.ContactPhoneExt;
            company.ContactTitle = companyIni.ContactTitle;
            company.TradeName = companyIni.TradeName;
            company.CountryCode = companyIni.Country;
            company.ForeignState = companyIni.ForeignState;
            company.ForeignZip = companyIni.ForeignZip;
            company.IsDesignatedGovernmentEntity = companyIni.IsDesignatedGovernmentEntity;
            company.DgeCompanyName = companyIni.DgeCompanyName;
            company.DgeTradeName = companyIni.DgeTradeName;
            company.DgeEin = companyIni.DgeEin;
            company.DgeAddressLine1 = companyIni.DgeAddressLine1;
            company.DgeAddressLine2 = companyIni.DgeAddressLine2;
            company.DgeZip = companyIni.DgeZip;
            company.DgeState = companyIni.DgeState;
            company.DgeCity = companyIni.DgeCity;
            company.DgeCountryCode = companyIni.DgeCountryCode;
            company.DgeForeignState = companyIni.DgeForeignState;
            company.DgeForeignZip = companyIni.DgeForeignZip;
            company.DgeContactFirstName = companyIni.DgeContactFirstName;
            company.DgeContactLastName = companyIni.DgeContactLastName;
            company.DgeContactMiddleName = companyIni.DgeContactMiddleName;
            company.DgeContactNameSuffix = companyIni.DgeContactNameSuffix;
            company.DgeContactPhone = companyIni.DgeContactPhone;
            company.DgeContactPhoneExt = companyIni.DgeContactPhoneExt;
            // OCP fields are copied only for the B form series; for other series the entity's Ocp
            // fields are left as they were.
            if(BratalinSettings.FormSeries.Letter == "B")
            {
                company.IsOtherCoverageProvider = companyIni.IsOtherCoverageProvider;
                if (company.IsOtherCoverageProvider)
                {
                    company.OcpCompanyName = companyIni.OcpCompanyName;
                    company.OcpTradeName = companyIni.OcpTradeName;
                    company.OcpEin = companyIni.OcpEin;
                    company.OcpAddressLine1 = companyIni.OcpAddressLine1;
                    company.OcpAddressLine2 = companyIni.OcpAddressLine2;
                    company.OcpZip = companyIni.OcpZip;
                    company.OcpCountryCode = companyIni.OcpCountryCode;
                    // The domestic check compares the raw country text with US exactly. An empty
                    // or null OCP country therefore takes the foreign branch, unlike the company
                    // and DGE addresses, which load has already defaulted to US.
                    if(companyIni.OcpCountryCode == "US")
                    {
                        company.OcpCity = companyIni.OcpCity;
                        company.OcpState = companyIni.OcpState;
                        company.OcpForeignState = "";
                        company.OcpForeignZip = "";
                    }
                    else
                    {
                        company.OcpCity = "";
                        company.OcpState = "";
                        company.OcpForeignState = companyIni.OcpState;
                        company.OcpForeignZip = companyIni.OcpZip;
                    }
                    company.OcpContactPhone = companyIni.OcpContactPhone;
                    company.OcpContactPhoneExt = companyIni.OcpContactPhoneExt;
                }
                else
                {
                    // Without a separate coverage provider, the company's own name, EIN, address
                    // and phone become the OCP values. These are read back from the entity just
                    // assigned above, so they match the settings file, apart from the EIN, which
                    // comes from the configuration.
                    company.OcpCompanyName = company.CompanyName;
                    company.OcpTradeName = company.TradeName;
                    company.OcpEin = company.Ein;
                    company.OcpAddressLine1 = company.AddressLine1;
                    company.OcpAddressLine2 = company.AddressLine2;
                    company.OcpZip = company.Zip;
                    company.OcpCountryCode = company.CountryCode;
                    // Example: when CountryCode is US, City and State are copied and the foreign
                    // fields are cleared. For MX, City and State are cleared and ForeignState and
                    // ForeignZip are copied.
                    if (company.CountryCode == "US")
                    {
                        company.OcpCity = company.City;
                        company.OcpState = company.State;
                        company.OcpForeignState = "";
                        company.OcpForeignZip = "";
                    }
                    else
                    {
                        company.OcpCity = "";
                        company.OcpState = "";
                        company.OcpForeignState = company.ForeignState;
                        company.OcpForeignZip = company.ForeignZip;
                    }
                    company.OcpContactPhone = company.ContactPhone;
                    company.OcpContactPhoneExt = company.ContactPhoneExt;
                }
            }
        }
        /// <summary>
        /// This sets Entity.IsCompanySetupChanged to whether any tracked value differs from the
        /// entity's original value. It then recalculates ACD status for every employee, whether or
        /// not a difference was found.
        /// </summary>
        private static void handleCorrectedValues(CompanyIni companyIni, dynamic company)
        {
            // Item1 names a property on CompanyIni and Item2 names the matching entity property.
            // Each name must exist as a string property on CompanyIni, or the reflection lookup
            // below returns null and the call fails. Only the properties listed here count toward
            // the correction check.
            List<Tuple<string, string>> keyValues = new List<Tuple<string, string>>();
            keyValues.Add(new Tuple<string, string>("CompanyName", "CompanyName"));
            keyValues.Add(new Tuple<string, string>("TradeName", "TradeName"));
            keyValues.Add(new Tuple<string, string>("AddressLine1", "AddressLine1"));
            keyValues.Add(new Tuple<string, string>("AddressLine2", "AddressLine2"));
            keyValues.Add(new Tuple<string, string>("City", "City"));
            keyValues.Add(new Tuple<string, string>("State", "State"));
            keyValues.Add(new Tuple<string, string>("Zip", "Zip"));
            keyValues.Add(new Tuple<string, string>("ForeignState", "ForeignState"));
            keyValues.Add(new Tuple<string, string>("ForeignZip", "ForeignZip"));
            keyValues.Add(new Tuple<string, string>("ContactPhone", "ContactPhone"));
            keyValues.Add(new Tuple<string, string>("ContactPhoneExt", "ContactPhoneExt"));

            //Designated Government Entity
            keyValues.Add(new Tuple<string, string>("DgeCompanyName", "DgeCompanyName"));
            keyValues.Add(new Tuple<string, string>("DgeEin", "DgeEin"));
            keyValues.Add(new Tuple<string, string>("DgeTradeName", "DgeTradeName"));
            keyValues.Add(new Tuple<string, string>("DgeAddressLine1", "DgeAddressLine1"));
            keyValues.Add(new Tuple<string, string>("DgeAddressLine2", "DgeAddressLine2"));
            keyValues.Add(new Tuple<string, string>("DgeCity", "DgeCity"));
            keyValues.Add(new Tuple<string, string>("DgeState", "DgeState"));
            keyValues.Add(new Tuple<string, string>("DgeZip", "DgeZip"));
            keyValues.Add(new Tuple<string, string>("DgeForeignState", "DgeForeignState"));
            keyValues.Add(new Tuple<string, string>("DgeCountryCode", "DgeCountryCode"));
            keyValues.Add(new Tuple<string, string>("DgeContactFirstName", "DgeContactFirstName"));
            keyValues.Add(new Tuple<string, string>("DgeContactMiddleName", "DgeContactMiddleName"));
            keyValues.Add(new Tuple<string, string>("DgeContactLastName", "DgeContactLastName"));
            keyValues.Add(new Tuple<string, string>("DgeContactNameSuffix", "DgeContactNameSuffix"));
            keyValues.Add(new Tuple<string, string>("DgeContactPhone", "DgeContactPhone"));
            keyValues.Add(new Tuple<string, string>("DgeContactPhoneExt", "DgeContactPhoneExt"));
            Logger.Log("Company.ini updated, checking if corrections occurred...");

            // Any stops at the first pair that differs. After a difference is found, the remaining
            // pairs are neither logged nor compared.
            bool isCorrectionOccurred = keyValues.Any(kv =>
            {
                Logger.Log("Looking for \"{0}\" in company.ini object...", kv.Item1);
                // The value is read by reflection so the list can stay a table of names; a null
                // result is treated as empty text.
                string companyIniValue = (string)companyIni.GetType().GetProperty(kv.Item1).GetValue(companyIni);
                if (companyIniValue == null)
                    companyIniValue = "";
                Logger.Log("Looking for \"{0}\" in company entity object...", kv.Item2);
                // The comparison uses the entity's tracked original value rather than its current
                // one. A value changed in memory still counts as a correction when it differs from
                // what was first loaded.
                string companyEntityValue = (string)(company.GetProperty(kv.Item2) as AcaSupport.Entity.EntityProperty).OriginalValue;
                if (companyEntityValue == null)
                    companyEntityValue = "";
                Logger.Log("\"{0}\" = \"{1}\" ? {2}", companyIniValue, companyEntityValue, string.Compare(companyIniValue, companyEntityValue, true));
                // The comparison ignores case and treats null as empty text. Example: "ACME Inc"
                // against "Acme inc" is not a correction, while null against "Acme" is.
                return string.Compare(companyIniValue, companyEntityValue, true) != 0;
            });

            // Country codes are checked separately, and only when no listed property differed,
            // using areCountriesEqual's empty-means-US rule.
            if (!isCorrectionOccurred)
            {
                isCorrectionOccurred = !areCountriesEqual(companyIni.Country, company.CountryCode) ||
                    !areCountriesEqual(companyIni.DgeCountryCode, company.DgeCountryCode);
            }

            Entity.IsCompanySetupChanged = isCorrectionOccurred;

            //Reset ACD status which is one of the properties in the Employees table
            foreach (var employee in company.Employees)
            {
                // Each employee in company.Employees is logged by its Ssn value before the
                // recalculation.
                Logger.Log("Resetting ACD status on employee {0}...", employee.Get<string>("Ssn"));

                // This runs for each employee once the change flag has been set.
                Entity.RecalcAcdStatus(typeof(Employee), employee, company, false);
            }
        }
        /// <summary>
        /// Each side falls back to US when null or empty before a case-insensitive compare.
        /// Example: null against "us" compares US with us and returns true, while "CA" against
        /// empty compares CA with US and returns false.
        /// </summary>
        private static bool areCountriesEqual(string country1, string country2)
        {
            if (string.IsNullOrEmpty(country1))
                country1 = "US";

            if (string.IsNullOrEmpty(country2))
                country2 = "US";

            return string.Compare(country1, country2, true) == 0;
        }

        #endregion Private Methods
    }
}
