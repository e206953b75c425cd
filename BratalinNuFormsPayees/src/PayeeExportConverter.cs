/*
 * Builds a new T3 data object from a payee: Convert asks a fresh T2 resolver for the payee's value
 * at each binding's PropertyExpr and passes it, with that binding's BindTo target, to the
 * subclass's SetValue in binding order. ConvertOtherValues then runs once for values the bindings
 * do not cover.
 */
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees
{
    public abstract class PayeeExportConverter<T1,T2,T3,T4,T5,T6>: IPayeeExportConverter<T1,T3,T4,T5,T6>
        where T1:IPayee,new() 
        where T2:IValueResolver<T1, string>,new()
        where T3:IDataObject,new()
        where T4:IPropertyExportBindingDefinitions<T5,T6>
        where T5:IPropertyExportBindingDefinition<T6>
    {
        protected abstract void SetValue(T3 dataObject, T6 bindTo, string value);
        protected abstract void ConvertOtherValues(T3 dataObject, T1 payee, T4 propertySources);

        public T3 Convert(T1 payee, T4 propertySources)
        {
            T3 dataObject = new T3();
            T2 resolver = new T2();
            foreach (T5 source in propertySources)
            {
                SetValue(dataObject, source.BindTo, resolver.GetValue(payee, source.PropertyExpr));
            }
            ConvertOtherValues(dataObject, payee, propertySources);
            return dataObject;
        }
    }
}
