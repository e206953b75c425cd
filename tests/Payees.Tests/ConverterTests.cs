/*
 * Runs the generic payee converters against a plain dictionary. Import converters look up each
 * binding's BindTo through DataObjectResolver and set the payee property named by PropertyExpr,
 * converting the text to the property's type. Each subclass also gets a ConvertOtherValues hook.
 * The export converter reads payee properties through FormattedPropertyResolver, writes each value
 * into the dictionary through SetValue, then calls its own ConvertOtherValues.
 */
using Bratalin.NuForms;
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees;
using Bratalin.NuForms.Payees.T99Div;
using Bratalin.NuForms.Payees.T99Int;
using Bratalin.NuForms.Payees.T99K;
using Bratalin.NuForms.Payees.T99Misc;
using Bratalin.NuForms.Payees.T99Nec;
using System.Collections.Generic;
using Xunit;

namespace Payees.Tests
{
    /// <summary>
    /// A caller's data object: field name to value.
    /// </summary>
    public class DataObject : Dictionary<string, string>, IDataObject
    {
    }

    public class DataObjectResolver : IValueResolver<DataObject, string>
    {
        public string ResolverName => "";

        /// <summary>
        /// Returns null for a key the data object lacks.
        /// </summary>
        public string GetValue(DataObject dataSource, string expr)
        {
            return dataSource.TryGetValue(expr, out string value) ? value : null;
        }
    }

    public class NecImporter : T99NecImportConverter<DataObjectResolver, DataObject, ImportBindings, ImportBinding, string>
    {
        public override void ConvertOtherValues(T99NecEmployee payee, DataObject importData, ImportBindings propertySources) { }
    }

    public class MiscImporter : T99MiscImportConverter<DataObjectResolver, DataObject, ImportBindings, ImportBinding, string>
    {
        public override void ConvertOtherValues(T99MiscEmployee payee, DataObject importData, ImportBindings propertySources) { }
    }

    public class IntImporter : T99IntImportConverter<DataObjectResolver, DataObject, ImportBindings, ImportBinding, string>
    {
        public override void ConvertOtherValues(T99IntEmployee payee, DataObject importData, ImportBindings propertySources) { }
    }

    public class DivImporter : T99DivImportConverter<DataObjectResolver, DataObject, ImportBindings, ImportBinding, string>
    {
        public override void ConvertOtherValues(T99DivEmployee payee, DataObject importData, ImportBindings propertySources) { }
    }

    public class KImporter : T99KImportConverter<DataObjectResolver, DataObject, ImportBindings, ImportBinding, string>
    {
        /// <summary>
        /// Stores the number of entries in the data object, so the shared Data, with three entries,
        /// gives "3".
        /// </summary>
        public override void ConvertOtherValues(T99KEmployee payee, DataObject importData, ImportBindings propertySources)
        {
            payee.KNumberTransactions = importData.Count.ToString();
        }
    }

    public class NecExporter : PayeeExportConverter<T99NecEmployee, FormattedPropertyResolver<T99NecEmployee>, DataObject, ExportBindings, ExportBinding, string>
    {
        /// <summary>
        /// Export writes each bound value under its BindTo key, replacing any earlier value.
        /// </summary>
        protected override void SetValue(DataObject dataObject, string bindTo, string value)
        {
            dataObject[bindTo] = value;
        }

        /// <summary>
        /// Adds the number of state items under STATES; a new payee has none, which gives "0".
        /// </summary>
        protected override void ConvertOtherValues(DataObject dataObject, T99NecEmployee payee, ExportBindings propertySources)
        {
            dataObject["STATES"] = payee.StateItems.Count.ToString();
        }
    }

    public class ConverterTests
    {
        /// <summary>
        /// Takes property and field names in pairs, as in Bindings("FirstName", "NAME"), and makes
        /// each pair an import binding with ClassName "Employee".
        /// </summary>
        private static ImportBindings Bindings(params string[] propertyAndField)
        {
            var bindings = new ImportBindings();
            for (int i = 0; i < propertyAndField.Length; i += 2)
            {
                bindings.Add(new ImportBinding { ClassName = "Employee", PropertyExpr = propertyAndField[i], BindTo = propertyAndField[i + 1] });
            }
            return bindings;
        }

        /// <summary>
        /// Shared input: NAME and AMOUNT hold values, BLANK is empty, and any other key is absent.
        /// </summary>
        private static readonly DataObject Data = new DataObject { ["NAME"] = "Ann", ["AMOUNT"] = "12.50", ["BLANK"] = "" };

        [Fact]
        public void ImportsPayeesOfEachFormFromADataObject()
        {
            // "12.50" becomes 12.5m, and IsDirectSales, bound to the absent key MISSING, stays
            // false.
            var nec = new NecImporter().Convert(Data, Bindings("FirstName", "NAME", "NecNonemployee", "AMOUNT", "IsDirectSales", "MISSING"));
            Assert.Equal("Ann", nec.FirstName);
            Assert.Equal(12.5m, nec.NecNonemployee);
            Assert.False(nec.IsDirectSales);

            Assert.Equal(12.5m, new MiscImporter().Convert(Data, Bindings("MiscRents", "AMOUNT")).MiscRents);
            Assert.Equal(12.5m, new IntImporter().Convert(Data, Bindings("IntInterest", "AMOUNT")).IntInterest);
            // The empty BLANK value gives 0 for a decimal property.
            Assert.Equal(0m, new DivImporter().Convert(Data, Bindings("DivOrdinaryDividends", "BLANK")).DivOrdinaryDividends);
            var k = new KImporter().Convert(Data, Bindings("KGrossPay", "AMOUNT"));
            Assert.Equal(12.5m, k.KGrossPay);
            Assert.Equal("3", k.KNumberTransactions);
        }

        [Fact]
        public void ImportAddsTheQueriedCollectionItemOnceAndThenFindsIt()
        {
            // The first CA binding adds a state item with StateCode CA, and the second CA binding
            // finds and fills that same item. The NV binding adds a second item, so two items
            // result.
            var payee = new NecImporter().Convert(Data, Bindings(
                "StateItems[StateCode=CA]/Wages", "AMOUNT", "StateItems[StateCode=CA]/StateId", "NAME", "StateItems[StateCode=NV]/Withheld", "AMOUNT"));

            Assert.Equal(2, payee.StateItems.Count);
            Assert.Equal("CA", payee.StateItems[0].StateCode);
            Assert.Equal(12.5m, payee.StateItems[0].Wages);
            Assert.Equal("Ann", payee.StateItems[0].StateId);
            Assert.Equal("NV", payee.StateItems[1].StateCode);
        }

        [Fact]
        public void ExportsAPayeeToADataObject()
        {
            var payee = new T99NecEmployee { Tin = "123456789", NecNonemployee = 12.5m };
            var bindings = new ExportBindings
            {
                new ExportBinding { ClassName = "T99NecEmployee", PropertyExpr = "Tin", BindTo = "TIN" },
                new ExportBinding { ClassName = "T99NecEmployee", PropertyExpr = "NecNonemployee", BindTo = "BOX1" },
            };

            // Export writes decimals without fixed places: 12.5m gives "12.5".
            var data = new NecExporter().Convert(payee, bindings);

            Assert.Equal("123456789", data["TIN"]);
            Assert.Equal("12.5", data["BOX1"]);
            Assert.Equal("0", data["STATES"]);
        }
    }
}
