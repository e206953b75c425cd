/*
 * Checks the two binding file readers. A file starts with a header line naming its kind of
 * bindings, followed by a [BINDINGS] section of ClassName|PropertyExpr|BindTo lines, which are
 * parsed into a list in file order.
 */
using Bratalin.NuForms.Payees;
using System.IO;
using Xunit;

namespace Payees.Tests
{
    public class BindingsFileReaderTests
    {
        [Fact]
        public void ReadsExportBindings()
        {
            // The empty first column gives a null ClassName, the blank line yields no binding, and
            // CRLF line endings are accepted as well as LF.
            var bindings = new ExportBindingsFileReader().Parse(
                "NUFORM PAYEE EXPORT BINDINGS\r\n[BINDINGS]\r\n|CompanyName|PAYERNAME\r\n\r\nT99NecEmployee|NecNonemployee|BOX1\r\n");

            Assert.Equal(2, bindings.Count);
            Assert.Null(bindings[0].ClassName);
            Assert.Equal("CompanyName", bindings[0].PropertyExpr);
            Assert.Equal("PAYERNAME", bindings[0].BindTo);
            Assert.Equal("T99NecEmployee", bindings[1].ClassName);
            Assert.Equal("BOX1", bindings[1].BindTo);
        }

        [Fact]
        public void ReadsImportBindings()
        {
            var bindings = new ImportBindingsFileReader().Parse(
                "NUFORM PAYEE IMPORT BINDINGS\n[BINDINGS]\nT99NecEmployee|StateItems[StateCode=CA]/Wages|CA_WAGES\n");

            var binding = Assert.Single(bindings);
            Assert.Equal("T99NecEmployee", binding.ClassName);
            Assert.Equal("StateItems[StateCode=CA]/Wages", binding.PropertyExpr);
            Assert.Equal("CA_WAGES", binding.BindTo);
        }

        [Fact]
        public void RefusesAFileWithAnotherHeader()
        {
            // Giving the export reader a file with an import header throws InvalidDataException.
            Assert.Throws<InvalidDataException>(() => new ExportBindingsFileReader().Parse(
                "NUFORM PAYEE IMPORT BINDINGS\n[BINDINGS]\n|CompanyName|PAYERNAME\n"));
        }

        [Fact]
        public void AFileWithoutABindingsSectionGivesNoBindings()
        {
            // Lines outside a [BINDINGS] section are ignored, so the result is empty rather than
            // an error.
            Assert.Empty(new ImportBindingsFileReader().Parse(
                "NUFORM PAYEE IMPORT BINDINGS\n[OTHER]\nT99NecEmployee|Tin|TIN\n"));
        }
    }
}
