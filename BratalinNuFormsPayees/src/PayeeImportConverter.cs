/*
 * Builds a new payee from an import data object: for each binding, Convert gets the value at the
 * binding's BindTo key from a fresh T2 resolver and stores it, through _getTarget, into the payee
 * property named by the binding's slash-separated PropertyExpr. Bindings whose final segment names
 * no property are skipped, and ConvertOtherValues runs last for anything the bindings leave out.
 */
using Bratalin.NuForms.Interfaces.Payees;
using System;
using System.Linq;
using System.Reflection;

namespace Bratalin.NuForms.Payees
{
    public abstract class PayeeImportConverter<T1,T2,T3,T4,T5,T6>: IPayeeImportConverter<T1,T3,T4, T5, T6>
        where T1:IPayee,new() 
        where T2:IValueResolver<T3, T6>,new()
        where T3:IDataObject
        where T4:IPropertyImportBindingDefinitions<T5, T6>
        where T5:IPropertyImportBindingDefinition<T6>
    {
        public abstract void ConvertOtherValues(T1 payee, T3 importData, T4 propertySources);

        public T1 Convert(T3 importData, T4 propertySources)
        {
            T1 payee = new T1();
            T2 resolver = new T2();
            foreach (T5 source in propertySources)
            {
                _getTarget(payee, source.PropertyExpr, out object targetObject, out PropertyInfo targetProperty);
                // Every segment before the last must name an existing property, since _getTarget
                // uses each lookup result directly.
                targetProperty?.SetValueFromStringImportSource(targetObject, resolver.GetValue(importData, source.BindTo));
            }
            ConvertOtherValues(payee, importData, propertySources);
            return payee;
        }

        /// <summary>
        /// Walks every segment but the last, starting from target: a plain name steps into that
        /// property's value, and name[Prop=Value] steps into the first collection item whose Prop
        /// formats as Value, adding a new item when none does. A single-segment path leaves the
        /// payee itself as the target.
        /// </summary>
        private void _getTarget(object target, string propertyPath, out object targetObject, out PropertyInfo targetProperty)
        {
            var targets = propertyPath.Split("/".ToCharArray());
            object o = target;

            for (int i = 0; i < targets.Length - 1; i++)
            {
                string key1 = targets[i];
                string key2 = "";
                /* parses someList[Key=Value] if necessary */
                if (key1.Contains("["))
                {
                    // "Addresses[Kind=Home]" splits into key1 "Addresses" and key2 "Kind=Home".
                    var tempSplit = key1.Split("[".ToCharArray());
                    key1 = tempSplit[0];
                    key2 = tempSplit[1].Replace("]", "");
                }

                if (key2 == "")
                {
                    var property = o.GetType().GetProperty(key1);
                    o = property.GetValue(o, null);
                }
                else
                {
                    /* determine if the collection and query is as expected. ie someList[Key=Value] */
                    var collectionProperty = o.GetType().GetProperty(key1);
                    var collection = collectionProperty.GetValue(o, null);
                    var collectionCountProperty = collection.GetType().GetProperty("Count");
                    
                    int collectionCount = (int)collectionCountProperty.GetValue(collection, null);

                    // The indexer named by the collection's DefaultMemberAttribute is read with
                    // int positions, so the collection must carry that attribute and expose Count
                    // and Add.
                    var indexerName = ((DefaultMemberAttribute)collection.GetType().GetCustomAttributes(typeof(DefaultMemberAttribute), true)[0]).MemberName;
                    var collectionItemProperty = collection.GetType().GetProperty(indexerName); 

                    // A query with no '=' or with more than one is rejected.
                    var kvp = key2.Split("=".ToCharArray());
                    if (kvp.Length != 2)
                    {
                        throw new Exception("Invalid object query");
                    }
                    string propToFind = kvp[0];
                    string valueToFind = kvp[1];
                    bool found = false;
                    for (int j = 0; j < collectionCount; j++)
                    {
                        var collectionItem = collectionItemProperty.GetValue(collection, new object[] { j });
                        
                        /* if the value of the item is what we are looking for, we found our object */
                        var collectionItemPropertyInfo = collectionItem.GetType().GetProperty(propToFind);
                        // Matching compares formatted strings, and the first match wins.
                        if (collectionItemPropertyInfo.GetValueAsNuFormFormattedString(collectionItem) == valueToFind)
                        {
                            o = collectionItem;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        /* if not found in the collection, add a new instance to the collection  */
                        
                        o = System.Activator.CreateInstance(collectionItemProperty.PropertyType);
                       
                        var propToSet = o.GetType().GetProperty(propToFind);
                        propToSet.SetValueFromStringImportSource(o, valueToFind);

                        var methodAdd = collection.GetType().GetMethod("Add");

                        methodAdd.Invoke(collection, new object[]{o });
                    }
                }
            }

            targetObject = o;
            // A bracket query in the last segment is not parsed, so that lookup yields null and
            // Convert skips the binding.
            targetProperty = o.GetType().GetProperty(targets[targets.Length-1]);

        }

    }
}
