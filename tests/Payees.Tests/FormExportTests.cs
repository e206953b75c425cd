/*
 * Checks the payee-to-form exporters, which turn the payer and a list of payees into a Form of
 * numbered pages with fields filled from bindings. A Field binding copies a property, and a
 * Calculation binding runs a named resolver such as FIRSTLASTFULLNAME. A Repeater binding fills
 * one slot of a repeating group by item number. Each payee starts on a new page, and repeater
 * items that do not fit spill onto extra pages for the same payee. Values are formatted by the
 * data type each field has in the FormDefinition.
 */
using Bratalin.NuForms;
using Bratalin.NuForms.Forms;
using Bratalin.NuForms.Interfaces.Forms;
using Bratalin.NuForms.Payees;
using Bratalin.NuForms.Payees.T99Div;
using Bratalin.NuForms.Payees.T99Int;
using Bratalin.NuForms.Payees.T99K;
using Bratalin.NuForms.Payees.T99Misc;
using Bratalin.NuForms.Payees.T99Nec;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using NecStateItem = Bratalin.NuForms.Payees.T99Nec.StateItem;

namespace Payees.Tests
{
    public class FormExportTests
    {
        /// <summary>
        /// Shared payer; its city, state, zip and extension feed the COMPANYCITYSTATEZIP
        /// calculation.
        /// </summary>
        private static readonly Payer Payer = new Payer
        {
            CompanyName = "Acme", CompanyCity = "Austin", CompanyState = "TX", CompanyZip = "78701", CompanyZipExt = "1234"
        };

        /// <summary>
        /// A null className marks a payer binding such as CompanyName. The type defaults to a plain
        /// field, and item is set only for repeaters.
        /// </summary>
        private static PayeeToFormExportBinding Bind(string className, string expr, string field,
            PayeeToFormBindingType type = PayeeToFormBindingType.Field, int? item = null)
        {
            return new PayeeToFormExportBinding { ClassName = className, PropertyExpr = expr, BindTo = field, BindingType = type, ItemNumber = item };
        }

        /// <summary>
        /// Builds a calculation binding, with the resolver name placed in PropertyExpr.
        /// </summary>
        private static PayeeToFormExportBinding Calc(string className, string resolver, string field)
        {
            return Bind(className, resolver, field, PayeeToFormBindingType.Calculation);
        }

        /// <summary>Field names separated by spaces, by data type.</summary>
        private static FormDefinition Definition(string text, string decimals = "", string bools = "")
        {
            var definition = new FormDefinition { FormName = "TEST" };
            // An empty name list, such as the default "", adds no fields because
            // RemoveEmptyEntries drops the empty pieces.
            foreach (var (names, type) in new[] { (text, typeof(string)), (decimals, typeof(decimal)), (bools, typeof(bool)) })
            {
                definition.FormFieldDefinitions.AddRange(names.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Select(n => new FormFieldDefinition { FieldName = n, DataType = type }));
            }
            return definition;
        }

        /// <summary>
        /// The page must exist exactly once, but a field missing from the page gives null, which
        /// the tests use to show a field was not written.
        /// </summary>
        private static FormField Field(Form form, int page, string name)
        {
            return form.FormPages.Single(p => p.PageNumber == page).FormFields.SingleOrDefault(f => f.FieldName == name);
        }

        private static string Value(Form form, int page, string name)
        {
            return Field(form, page, name)?.Value;
        }

        [Fact]
        public void Exports1099NecPayees()
        {
            var payee = new T99NecEmployee { FirstName = "Ann", LastName = "Lee", TinType = "x", City = "Reno", State = "NV", Zip = "89501", NecNonemployee = 12.5m };
            var bindings = new List<PayeeToFormExportBinding>
            {
                Bind(null, "CompanyName", "PAYERNAME"),
                Calc(null, "COMPANYCITYSTATEZIP", "PAYERCSZ"),
                Calc("T99NecEmployee", "FIRSTLASTFULLNAME", "NAME"),
                Calc("T99NecEmployee", "EMPLOYEECITYSTATEZIP", "CSZ"),
                Calc("T99NecEmployee", "TINTYPECALC", "TINTYPE"),
                Bind("T99NecEmployee", "NecNonemployee", "BOX1"),
            };

            var form = new T99NecEmployeeToFormExporter(Payer, bindings, Definition("PAYERNAME PAYERCSZ NAME CSZ TINTYPE", "BOX1"))
                .ExportPayees(new List<T99NecEmployee> { payee });

            Assert.Equal("TEST", form.FormName);
            Assert.Equal("Acme", Value(form, 1, "PAYERNAME"));
            // City, a comma and the state, then two spaces, then the zip and extension joined by a
            // dash.
            Assert.Equal("Austin, TX  78701-1234", Value(form, 1, "PAYERCSZ"));
            // With no middle initial the name reads "Ann  Lee" with two spaces; compare "Ann B
            // Lee" in the SSN verification test.
            Assert.Equal("Ann  Lee", Value(form, 1, "NAME"));
            Assert.Equal("Reno, NV  89501", Value(form, 1, "CSZ"));
            // TINTYPECALC gives "X" here for "x" and in the Int test for "1", but gives an empty
            // value for "2" in the Div test.
            Assert.Equal("X", Value(form, 1, "TINTYPE"));
            // A decimal field gets two places: 12.5m becomes "12.50".
            Assert.Equal("12.50", Value(form, 1, "BOX1"));
        }

        [Fact]
        public void Exports1099MiscPayees()
        {
            var payee = new T99MiscEmployee { FirstName = "Ann", LastName = "Lee", Name = "Lee LLC", City = "Reno", MiscRents = 100m };
            var bindings = new List<PayeeToFormExportBinding>
            {
                Calc("T99MiscEmployee", "FIRSTLASTFULLNAME", "NAME"),
                Calc("T99MiscEmployee", "EMPLOYEECITYSTATEZIP", "CSZ"),
                Bind("T99MiscEmployee", "MiscRents", "BOX1"),
            };

            var form = new T99MiscEmployeeToFormExporter(Payer, bindings, Definition("NAME CSZ", "BOX1"))
                .ExportPayees(new List<T99MiscEmployee> { payee });

            // When both a first/last name and a Name are set, the full name comes first and Name
            // follows on a new line.
            Assert.Equal("Ann  Lee\nLee LLC", Value(form, 1, "NAME"));
            // With no state or zip, the city is followed by two spaces and no comma.
            Assert.Equal("Reno  ", Value(form, 1, "CSZ"));
            Assert.Equal("100.00", Value(form, 1, "BOX1"));
        }

        [Fact]
        public void Exports1099IntPayees()
        {
            var payee = new T99IntEmployee { Name = "Lee LLC", TinType = "1", IntInterest = 7m, IntForeignCountry = "CA" };
            var bindings = new List<PayeeToFormExportBinding>
            {
                Calc("T99IntEmployee", "FIRSTLASTFULLNAME", "NAME"),
                Calc("T99IntEmployee", "TINTYPECALC", "TINTYPE"),
                Bind("T99IntEmployee", "IntInterest", "BOX1"),
                Bind("T99IntEmployee", "IntForeignCountry", "BOX7"),
            };

            var form = new T99IntEmployeeToFormExporter(Payer, bindings, Definition("NAME TINTYPE BOX7", "BOX1"))
                .ExportPayees(new List<T99IntEmployee> { payee });

            // With only Name set, NAME is just that name, with no leading spaces.
            Assert.Equal("Lee LLC", Value(form, 1, "NAME"));
            Assert.Equal("X", Value(form, 1, "TINTYPE"));
            Assert.Equal("7.00", Value(form, 1, "BOX1"));
            Assert.Equal("CA", Value(form, 1, "BOX7"));
        }

        [Fact]
        public void Exports1099DivPayees()
        {
            var payee = new T99DivEmployee { FirstName = "Ann", LastName = "Lee", TinType = "2", DivOrdinaryDividends = 3.1m };
            var bindings = new List<PayeeToFormExportBinding>
            {
                Calc("T99DivEmployee", "FIRSTLASTFULLNAME", "NAME"),
                Calc("T99DivEmployee", "TINTYPECALC", "TINTYPE"),
                Bind("T99DivEmployee", "DivOrdinaryDividends", "BOX1A"),
                Bind("T99DivEmployee", "DivForeignCountry", "BOX8"),
            };

            var form = new T99DivEmployeeToFormExporter(Payer, bindings, Definition("NAME TINTYPE BOX8", "BOX1A"))
                .ExportPayees(new List<T99DivEmployee> { payee });

            Assert.Equal("Ann  Lee", Value(form, 1, "NAME"));
            // An unset text property, such as DivForeignCountry, is written as an empty string
            // rather than left out.
            Assert.Equal("", Value(form, 1, "TINTYPE"));
            Assert.Equal("3.10", Value(form, 1, "BOX1A"));
            Assert.Equal("", Value(form, 1, "BOX8"));
        }

        [Fact]
        public void Exports1099KPayees()
        {
            var payee = new T99KEmployee { Name = "Lee LLC", PayerEntityType = "P", ReportTransactionType = "c", KGrossPay = 900m };
            var bindings = new List<PayeeToFormExportBinding>
            {
                Calc("T99KEmployee", "PSETYPECALCP", "PSE"),
                Calc("T99KEmployee", "PSETYPECALCE", "EPF"),
                Calc("T99KEmployee", "TRANSTYPECALCC", "CARD"),
                Calc("T99KEmployee", "TRANSTYPECALCT", "NETWORK"),
                Bind("T99KEmployee", "KGrossPay", "BOX1A"),
            };

            var form = new T99KEmployeeToFormExporter(Payer, bindings, Definition("PSE EPF CARD NETWORK", "BOX1A"))
                .ExportPayees(new List<T99KEmployee> { payee });

            // Entity type "P" ticks PSE only, and transaction type "c" ticks CARD despite being
            // lower case.
            Assert.Equal("X", Value(form, 1, "PSE"));
            Assert.Equal("", Value(form, 1, "EPF"));
            Assert.Equal("X", Value(form, 1, "CARD"));
            Assert.Equal("", Value(form, 1, "NETWORK"));
            Assert.Equal("900.00", Value(form, 1, "BOX1A"));
        }

        [Fact]
        public void ExportsEConsentPages()
        {
            var bindings = new List<PayeeToFormExportBinding>
            {
                Calc("Employee", "FIRSTLASTFULLNAME", "NAME"),
                Calc("Employee", "LASTFOUR", "LAST4"),
            };
            var definition = Definition("NAME LAST4");

            var t99 = new Bratalin.NuForms.Payees.T99EConsent.T99EConsentEmployeeToFormExporter(Payer, bindings, definition)
                .ExportPayees(new List<Bratalin.NuForms.Payees.T99EConsent.T99EConsentEmployee> { new() { Name = "Lee Savings LLC", Tin = "123-45-6789" } });
            var t95 = new Bratalin.NuForms.Payees.T95EConsent.T95EConsentEmployeeToFormExporter(Payer, bindings, definition)
                .ExportPayees(new List<Bratalin.NuForms.Payees.T95EConsent.T95EConsentEmployee> { new() { Name = "Lee Savings LLC", Tin = "987654321" } });
            var w2 = new Bratalin.NuForms.Payees.W2EConsent.W2EConsentEmployeeToFormExporter(Payer, bindings, definition)
                .ExportPayees(new List<Bratalin.NuForms.Payees.W2EConsent.W2EConsentEmployee> { new() { Name = "Lee Savings LLC", Tin = "123-45-6789" } });

            // On the 1099 e-consent page, a payee with only a Name gets two spaces, while the 1095
            // and W-2 pages use the Name. LASTFOUR takes the last four digits whether or not the
            // TIN has dashes.
            Assert.Equal("  ", Value(t99, 1, "NAME"));
            Assert.Equal("6789", Value(t99, 1, "LAST4"));
            Assert.Equal("Lee Savings LLC", Value(t95, 1, "NAME"));
            Assert.Equal("4321", Value(t95, 1, "LAST4"));
            Assert.Equal("Lee Savings LLC", Value(w2, 1, "NAME"));
            Assert.Equal("6789", Value(w2, 1, "LAST4"));
        }

        [Fact]
        public void ExportsSsnVerificationPages()
        {
            var bindings = new List<PayeeToFormExportBinding> { Calc("SsnVerifEmployee", "FIRSTLASTFULLNAME", "NAME") };

            var form = new Bratalin.NuForms.Payees.SsnVerif.SsnVerifEmployeeToFormExporter(Payer, bindings, Definition("NAME"))
                .ExportPayees(new List<Bratalin.NuForms.Payees.SsnVerif.SsnVerifEmployee> { new() { FirstName = "Ann", MiddleInitial = "B", LastName = "Lee" }, new() { Name = "Lee Savings LLC" } });

            // With a middle initial the name parts are single-spaced, and each payee gets its own
            // page.
            Assert.Equal("Ann B Lee", Value(form, 1, "NAME"));
            Assert.Equal("Lee Savings LLC", Value(form, 2, "NAME"));
        }

        /// <summary>
        /// Two payees: the first has three states for two state rows (slot 2 listed first), the
        /// second none.
        /// </summary>
        private static Form ExportWithOverflow()
        {
            var first = new T99NecEmployee { FirstName = "Ann", LastName = "Lee", NecNonemployee = 5m };
            // Three states against two repeater slots force an overflow page.
            first.StateItems.AddRange(new[] { new NecStateItem { StateCode = "CA" }, new NecStateItem { StateCode = "NV" }, new NecStateItem { StateCode = "OR" } });
            var bindings = new List<PayeeToFormExportBinding>
            {
                Bind(null, "CompanyName", "PAYERNAME"),
                Calc("T99NecEmployee", "FIRSTLASTFULLNAME", "NAME"),
                Bind("T99NecEmployee", "NecNonemployee", "BOX1"),
                Bind("T99NecEmployee", "StateItems/2/StateCode", "ST2", PayeeToFormBindingType.Repeater, 2),
                Bind("T99NecEmployee", "StateItems/1/StateCode", "ST1", PayeeToFormBindingType.Repeater, 1),
            };
            return new T99NecEmployeeToFormExporter(Payer, bindings, Definition("PAYERNAME NAME ST1 ST2", "BOX1"))
                .ExportPayees(new List<T99NecEmployee> { first, new T99NecEmployee { Name = "Bo Inc" } });
        }

        [Fact]
        public void RepeaterItemsSpillOntoExtraPagesInItemOrder()
        {
            var form = ExportWithOverflow();

            // Pages 1 and 2 belong to the first payee (CA and NV, then OR), and page 3 to the
            // second payee.
            Assert.Equal(new[] { 1, 2, 3 }, form.FormPages.Select(p => p.PageNumber));
            Assert.Equal("CA", Value(form, 1, "ST1"));
            Assert.Equal("NV", Value(form, 1, "ST2"));
            Assert.Equal("OR", Value(form, 2, "ST1"));
            // A slot with no item is not written at all, and a payee with no state items gets no
            // repeater fields.
            Assert.Null(Field(form, 2, "ST2"));
            Assert.Null(Field(form, 3, "ST1"));
            Assert.Equal("Bo Inc", Value(form, 3, "NAME"));
        }

        [Fact]
        public void TextFieldsGoOnEveryPageAndOthersOnTheFirstOnly()
        {
            var form = ExportWithOverflow();

            // Text fields repeat on the overflow page. The decimal BOX1 is written only on the
            // payee's first page, and the second payee's unset amount becomes "0.00".
            Assert.Equal("Ann  Lee", Value(form, 2, "NAME"));
            Assert.Equal("5.00", Value(form, 1, "BOX1"));
            Assert.Null(Field(form, 2, "BOX1"));
            Assert.Equal("0.00", Value(form, 3, "BOX1"));
        }

        [Fact]
        public void PayerFieldsUseItemZeroAndPayeeFieldsThePageNumber()
        {
            var form = ExportWithOverflow();

            // Payer fields carry item number 0 on every page, while payee and repeater fields
            // carry the page number, here 2.
            Assert.Equal(0, Field(form, 2, "PAYERNAME").ItemNumber);
            Assert.Equal("Acme", Value(form, 2, "PAYERNAME"));
            Assert.Equal(2, Field(form, 2, "NAME").ItemNumber);
            Assert.Equal(2, Field(form, 2, "ST1").ItemNumber);
        }

        [Fact]
        public void DecimalsGetTwoPlacesAndBooleansAnX()
        {
            var payees = new List<T99NecEmployee> { new() { NecNonemployee = 1234.5m, IsDirectSales = true }, new() };
            var bindings = new List<PayeeToFormExportBinding>
            {
                Bind("T99NecEmployee", "NecNonemployee", "BOX1"),
                Bind("T99NecEmployee", "IsDirectSales", "DIRECT"),
            };

            var form = new T99NecEmployeeToFormExporter(Payer, bindings, Definition("", "BOX1", "DIRECT")).ExportPayees(payees);

            // No thousands separator is added; a true boolean becomes "X" and a false one is
            // empty.
            Assert.Equal("1234.50", Value(form, 1, "BOX1"));
            Assert.Equal("X", Value(form, 1, "DIRECT"));
            Assert.Equal("", Value(form, 2, "DIRECT"));
        }

        [Fact]
        public void APipeInAValueIsWrittenAsASlash()
        {
            var bindings = new List<PayeeToFormExportBinding> { Bind("T99NecEmployee", "Name", "NAME") };

            var form = new T99NecEmployeeToFormExporter(Payer, bindings, Definition("NAME"))
                .ExportPayees(new List<T99NecEmployee> { new() { Name = "Lee|Ng" } });

            // A pipe in a value is replaced by a slash, so "Lee|Ng" becomes "Lee/Ng".
            Assert.Equal("Lee/Ng", Value(form, 1, "NAME"));
        }
    }
}
