/*
 * Lays out payees onto the pages of one Form. PrepareForExport creates the Form and sorts the
 * payee bindings: non-repeater bindings whose target is a string-typed field go on every page of a
 * payee, other non-repeater ones on its first page only, and repeater bindings are grouped by
 * collection and row slot. ExportPayee gives each payee as many pages as its largest repeater
 * collection needs, writing payer fields, those payee fields and the next rows of each collection
 * on each page. Page numbers continue from one payee to the next.
 */
using Bratalin.NuForms.Interfaces.Forms;
using Bratalin.NuForms.Interfaces.Payees;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Bratalin.NuForms.Payees
{
    public class PayeeToFormExporter<T1> : PayeeExporterBase<T1, PayeeToFormExportBinding, string, PayeeToFormExportData, Form>
        where T1 : IPayee
    {
        private FormDefinition m_formDefinition = null;
        private List<string> m_textFieldNames = null;
        /// <summary>
        /// Both lists are rebuilt by PrepareForExport and hold no repeater bindings.
        /// </summary>
        private List<PayeeToFormExportBinding> m_firstPageOnlyPayeeBindings = null;
        private List<PayeeToFormExportBinding> m_everyPagePayeeBindings = null;

        /// <summary>
        /// One repeater target field with its PropertyExpr split at '/': segment 0 names the
        /// payee's collection property and segment 2 the item property read.
        /// </summary>
        private class RepeaterField
        {
            public string FieldName { get; set; }
            public List<string> SourcePath { get; set; }
        }
        /// <summary>
        /// A row slot, keyed by ItemNumber; all its fields read the same collection item.
        /// </summary>
        private class RepeaterIter
        {
            public RepeaterIter()
            {
                Fields = new List<RepeaterField>();
            }
            public int Index { get; set; }
            public List<RepeaterField> Fields { get; set; }
        }
        /// <summary>
        /// All row slots of one collection, so Repeats.Count is the number of items that fit on a
        /// page.
        /// </summary>
        private class RepeaterBindingInfo
        {
            public RepeaterBindingInfo()
            {
                Repeats = new List<RepeaterIter>();
            }
            public string BindingName { get; set; }
            public List<RepeaterIter> Repeats { get; set; }
        }
        private Dictionary<string, RepeaterBindingInfo> m_repeaterInfos = null;

        public PayeeToFormExporter(
            Payer payer, 
            List<PayeeToFormExportBinding> bindings, 
            List<IValueResolver<Entity, string>> propertyResolvers,
            FormDefinition formDef): base (payer, bindings, propertyResolvers)
        {
            m_formDefinition = formDef;
        }

        protected override void PrepareForExport(out PayeeToFormExportData exportData, out Form result)
        {
            result = new Form()
            {
                FormName = m_formDefinition.FormName
            };

            exportData = new PayeeToFormExportData();
            m_textFieldNames = m_formDefinition.FormFieldDefinitions.Where(fd => fd.DataType == typeof(string)).Select(fd => fd.FieldName).ToList();

            m_firstPageOnlyPayeeBindings = PayeeBindings.Where(b => !m_textFieldNames.Contains(b.BindTo) && b.BindingType != PayeeToFormBindingType.Repeater).ToList();
            m_everyPagePayeeBindings = PayeeBindings.Where(b => m_textFieldNames.Contains(b.BindTo) && b.BindingType != PayeeToFormBindingType.Repeater).ToList();
            m_repeaterInfos = _summarizeRepeaterBindings();
        }

        protected override void ExportPayee(T1 payee, PayeeToFormExportData exportData, Form result)
        {
            /* Figure out how many pages this payee will take */
            int totalPages = 0;
            foreach (var rib in m_repeaterInfos.Values)
            {
                int numItems = _getNumItems(payee, rib.BindingName);

                // Rounded up: 5 items over 2 slots gives 3 pages, and an empty collection gives 0.
                int numPages = (int)Math.Ceiling((double)numItems / rib.Repeats.Count);

                if (numPages > totalPages)
                {
                    totalPages = numPages;
                }
            }
            // A payee with no repeater items still gets one page.
            if (totalPages == 0)
            {
                totalPages = 1;
            }

            // Index of the next item to print per collection, restarting at 0 for each payee.
            Dictionary<RepeaterBindingInfo, int> repeaterRowProgressions = m_repeaterInfos.Values.ToDictionary(k => k, v => 0);

            for (int t = 0; t < totalPages; t++)
            {
                // CurrentPage is only ever incremented here, so a payee's first page follows the
                // previous payee's last.
                exportData.CurrentPage++;

                FormPage page = new FormPage()
                {
                    PageNumber = exportData.CurrentPage,
                };
                ((List<FormPage>)result.FormPages).Add(page);

                // Payer values appear on every page with item number 0; payee values carry the
                // page number.
                _addFieldsToPage(page, PayerBindings, Payer, 0);

                if (t==0)
                {
                    _addFieldsToPage(page, m_firstPageOnlyPayeeBindings, payee, exportData.CurrentPage);
                }

                _addFieldsToPage(page, m_everyPagePayeeBindings, payee, exportData.CurrentPage);

                var ribs = repeaterRowProgressions.Keys.ToList();
                foreach (var rib in ribs)
                {
                    int numItems = _getNumItems(payee, rib.BindingName);

                    // The counter advances once per slot even after the items run out, so leftover
                    // slots stay blank: 3 items over 2 slots put items 0 and 1 on page 1 and item
                    // 2 alone on page 2.
                    foreach (var repeat in rib.Repeats.OrderBy(r => r.Index))
                    {
                        int currentProgression = repeaterRowProgressions[rib];
                        if (currentProgression < numItems)
                        {
                            foreach (var field in repeat.Fields)
                            {
                                _addFormField(page, field.FieldName, exportData.CurrentPage, _getPathValue(payee, field.SourcePath, currentProgression));
                            }
                        }
                        repeaterRowProgressions[rib]++;
                    }

                }

            }        
        }
        /// <summary>
        /// Fetches the item at index through the collection's DefaultMember indexer and formats the
        /// property named by segment 2, so the path needs at least three segments.
        /// </summary>
        private string _getPathValue(IEntity dataSource, List<string> sourcePath, int index)
        {
            var collectionProperty = dataSource.GetType().GetProperty(sourcePath[0]);
            var collection = collectionProperty.GetValue(dataSource, null);

            var indexerName = ((DefaultMemberAttribute)collection.GetType().GetCustomAttributes(typeof(DefaultMemberAttribute), true)[0]).MemberName;
            var collectionItemProperty = collection.GetType().GetProperty(indexerName);

            var collectionItem = collectionItemProperty.GetValue(collection, new object[] { index });

            return collectionItem.GetType().GetValueAsNuFormFormattedString(collectionItem, sourcePath[2]);
        }
        private void _addFieldsToPage(FormPage page, List<PayeeToFormExportBinding> bindingDefs, IEntity dataSource, int itemNumber)
        {
            foreach (var bindingDef in bindingDefs)
            {
                _addFormField(page, dataSource, itemNumber, bindingDef);
            }
        }
        private void _addFormField(FormPage page, IEntity dataSource, int itemNumber, PayeeToFormExportBinding bindingDef)
        {
            IValueResolver<Entity,string> resolver = null;

            // Field bindings use the one resolver with an empty ResolverName, and Single throws
            // unless exactly one exists; other types use the resolver named by PropertyExpr, if
            // any.
            if (bindingDef.BindingType == PayeeToFormBindingType.Field)
            {
                /* for "Field" binding, use 'String' resolver */
                resolver = PropertyResolvers.Where(r => r.ResolverName == "").Single();
            }
            else
            {
                resolver = PropertyResolvers.Where(r => r.ResolverName == bindingDef.PropertyExpr).SingleOrDefault();
            }

            // Without a matching resolver the field is still added, with an empty value.
            if (resolver == null)
            {
                _addFormField(page, bindingDef.BindTo, itemNumber, "");
            }
            else {
                _addFormField(page, bindingDef.BindTo, itemNumber, resolver.GetValue((Entity)dataSource, bindingDef.PropertyExpr));
            }
        }
        private FormField _addFormField(FormPage page, string fieldName, int itemNumber, string value)
        {
            // Pipes become slashes before any type formatting.
            value = value.Replace('|', '/');

            var fieldDef = m_formDefinition.FormFieldDefinitions.Where(fd => fd.FieldName == fieldName).SingleOrDefault();
            // Field names missing from the definition, or empty values, are added as given.
            if (fieldDef!=null && value != "")
            {
                if (fieldDef.DataType == typeof(decimal))
                {
                    try
                    {
                        // Decimals get two places, so "12.5" becomes "12.50"; text that does not
                        // parse stays as it was.
                        decimal d = decimal.Parse(value);
                        value = d.ToString("0.00");
                    }
                    catch { }
                }
                else if (fieldDef.DataType == typeof(bool))
                {
                    try
                    {
                        // True becomes "X" and false becomes empty; non-boolean text stays as it
                        // was.
                        bool b = bool.Parse(value);
                        value = ((b == true) ? "X" : "");
                    }
                    catch { }
                }
            }

            FormField ff = new FormField()
            {
                FieldName = fieldName,
                ItemNumber = itemNumber,
                Value = value
            };

            ((List<FormField>)page.FormFields).Add(ff);

            return ff;
        }
        /// <summary>
        /// Reads the Count property of the named collection through reflection; the property must
        /// exist and hold a non-null value.
        /// </summary>
        private int _getNumItems(T1 dataSource, string collectionPropertyName)
        {
            var collectionProperty = dataSource.GetType().GetProperty(collectionPropertyName);

            var collection = collectionProperty.GetValue(dataSource, null);
            var countProperty = collection.GetType().GetProperty("Count");

            return (int)countProperty.GetValue(collection, null);
        }
        private Dictionary<string, RepeaterBindingInfo> _summarizeRepeaterBindings()
        {
            Dictionary<string, RepeaterBindingInfo> rbis = new Dictionary<string, RepeaterBindingInfo>();

            // Groups repeater bindings by the path segment before the first '/', then by
            // ItemNumber, which must be set; "Lines/x/Amount" and "Lines/x/Date", both with
            // ItemNumber 1, become two fields of one slot in collection "Lines".
            var repeaters = PayeeBindings.Where(b => b.BindingType == PayeeToFormBindingType.Repeater).ToList();
            foreach (var repeaterBinding in repeaters)
            {
                string[] paths = repeaterBinding.PropertyExpr.Split("/".ToCharArray());
                string name = paths[0];

                var rbi = rbis.Where(kv => kv.Value.BindingName == name).Select(kv=>kv.Value).SingleOrDefault();
                if (rbi == null)
                {
                    rbi = new RepeaterBindingInfo()
                    {
                        BindingName = name
                    };
                    rbis.Add(name, rbi);
                }

                var iter = rbi.Repeats.Where(r => r.Index == repeaterBinding.ItemNumber.Value).SingleOrDefault();
                if (iter == null)
                {
                    iter = new RepeaterIter()
                    {
                        Index = repeaterBinding.ItemNumber.Value
                    };
                    rbi.Repeats.Add(iter);
                }

                iter.Fields.Add(new RepeaterField()
                {
                    FieldName = repeaterBinding.BindTo,
                    SourcePath = paths.ToList()
                });

            }

            return rbis;
        }

        /// <summary>
        /// Pages and fields are added while each payee is exported, so nothing is left to do here.
        /// </summary>
        protected override void FinishExport(Form result)
        {

        }

    }
}
