/*
 * Runs one 1099-NEC export from start to finish. It loads the raw bindings and classifies each one
 * by the shape of its expression, then describes the form's fields and their data types. A payer
 * and two payees, one a person and one an organization, are filled in by hand. They go to the
 * exporter in a single call, together with the bindings and the form definition. The resulting
 * form's pages are walked in order, and every field is written to the console.
 */
using Bratalin.NuForms;
using Bratalin.NuForms.Forms;
using Bratalin.NuForms.Payees;
using Bratalin.NuForms.Payees.T99Nec;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PayeesExample
{
    /// <summary>
    /// Reads the 1099-NEC bindings file shipped beside this program, exports two payees to form
    /// pages and prints each page's fields.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Resolving against AppContext.BaseDirectory finds the file in the program's folder,
            // whatever the working directory is.
            ExportBindings read = new ExportBindingsFileReader().Load(Path.Combine(AppContext.BaseDirectory, "nec-bindings.txt"));

            // The file names no binding type: a path is a repeater whose middle segment is the row,
            // an upper-case expression names a calculator, anything else is a property.
            List<PayeeToFormExportBinding> bindings = read.Select(b => new PayeeToFormExportBinding()
            {
                ClassName = b.ClassName,
                PropertyExpr = b.PropertyExpr,
                BindTo = b.BindTo,
                BindingType = b.PropertyExpr.Contains('/') ? PayeeToFormBindingType.Repeater
                    : b.PropertyExpr == b.PropertyExpr.ToUpperInvariant() ? PayeeToFormBindingType.Calculation : PayeeToFormBindingType.Field,
                ItemNumber = b.PropertyExpr.Contains('/') ? int.Parse(b.PropertyExpr.Split('/')[1]) : null,
            }).ToList();

            // Nine string fields, four decimal fields and one bool field are defined, each field
            // name paired with its DataType.
            FormDefinition formDef = new FormDefinition() { FormName = "1099-NEC" };
            foreach (string name in new[] { "PAYERNAME", "PAYERTIN", "PAYERCSZ", "NAME", "TIN", "TINTYPE", "CSZ", "ST1", "ST2" })
            {
                formDef.FormFieldDefinitions.Add(new FormFieldDefinition() { FieldName = name, DataType = typeof(string) });
            }
            foreach (string name in new[] { "BOX1", "BOX4", "STWAGES1", "STWAGES2" })
            {
                formDef.FormFieldDefinitions.Add(new FormFieldDefinition() { FieldName = name, DataType = typeof(decimal) });
            }
            formDef.FormFieldDefinitions.Add(new FormFieldDefinition() { FieldName = "BOX2", DataType = typeof(bool) });

            Payer payer = new Payer()
            {
                CompanyName = "Acme Tools", CompanyEin = "12-3456789", CompanyCity = "Austin", CompanyState = "TX", CompanyZip = "78701"
            };
            T99NecEmployee ann = new T99NecEmployee()
            {
                FirstName = "Ann", MiddleInitial = "B", LastName = "Lee", Tin = "123-45-6789", City = "Reno", State = "NV", Zip = "89501",
                NecNonemployee = 1200.5m, IsDirectSales = true
            };
            // The three state wages add up to 700 + 300 + 200.5 = 1200.5, the same as
            // NecNonemployee; lee gets no StateItems at all.
            ann.StateItems.Add(new StateItem() { StateCode = "NV", Wages = 700m });
            ann.StateItems.Add(new StateItem() { StateCode = "CA", Wages = 300m });
            ann.StateItems.Add(new StateItem() { StateCode = "OR", Wages = 200.5m });
            // lee sets the organization Name and no personal name, plus TinType and ZipExt, which
            // ann leaves null, and it has federal withholding instead of IsDirectSales.
            T99NecEmployee lee = new T99NecEmployee()
            {
                Name = "Lee Consulting LLC", Tin = "98-7654321", TinType = "X", City = "Boise", State = "ID", Zip = "83702", ZipExt = "1234",
                NecNonemployee = 800m, NecFederalWithheld = 80m
            };

            var form = new T99NecEmployeeToFormExporter(payer, bindings, formDef).ExportPayees(new List<T99NecEmployee> { ann, lee });

            Console.WriteLine(form.FormName);
            foreach (var page in form.FormPages)
            {
                foreach (var field in page.FormFields)
                {
                    // A field whose ItemNumber is null interpolates as an empty string, so it
                    // prints with empty brackets, for example "BOX1[]".
                    Console.WriteLine($"page {page.PageNumber}  {field.FieldName}[{field.ItemNumber}] = {field.Value}");
                }
            }
        }
    }
}
