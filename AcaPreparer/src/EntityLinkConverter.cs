/*
 * Builds the display text for a validation error row from a multi-binding of target kind, id and
 * error text. Error text of the form "@n" is replaced by the ShortError of validation number n
 * from DataValidation.Validations, and employee errors are prefixed with the id. The single-value
 * members only throw.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls;
using AcaSupport;

namespace AcaPreparer
{
    public class EntityLinkConverter:IValueConverter,IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string error_target = values[0].ToString();
            string id = values[1].ToString();

            string errorText = translate(values[2].ToString());
            string retValue = "";
            // Example: the values "Employee", "42", "@7" give "42-" followed by validation 7's
            // ShortError, while any other target returns just the text.
            if (error_target == "Employee")
            {
                retValue = id + "-" + errorText;
            }
            else
            {
                retValue = errorText;
            }

            return retValue;


        }

        private string translate(string errorText)
        {
            string retValue = errorText.ToString();
            // Single throws when no validation or several validations share the number, and
            // ToInt32 throws on a non-numeric suffix; in either case the catch leaves the original
            // text, such as "@x", in place.
            try 
	        {   
                if (retValue.StartsWith("@"))
                {
                    int target = System.Convert.ToInt32(retValue.Substring(1));
                    retValue =  (from v in DataValidation.Validations where v.ValidationNumber == target select v).Single().ShortError;
                }

	        }
	        catch (Exception)
	        {
	          // do nothing
	        }
            
            return retValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
