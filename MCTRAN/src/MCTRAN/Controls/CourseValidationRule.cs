/*
 * Checks a WPF binding group by reading the first field of its first bound row as a number,
 * refusing text that won't convert and any value below zero.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
namespace MCTRAN.Controls
{
    public class CourseValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double result = 0;

            try
            {
                // A failed cast, an empty item list or unparsable text throws and ends in the
                // catch below, the same as a negative value; zero is accepted.
                result = Convert.ToDouble(((value as System.Windows.Data.BindingGroup).Items[0] as System.Data.DataRowView).Row.ItemArray[0].ToString());
                if (result < 0)
                {
                    var exception = new Exception("Negative Value.");
                    throw exception;
                }
            }
            catch (Exception) {
                return new ValidationResult(false, "ddd");
            }
            // Only a valid row is accepted, so a refused edit can still be cancelled.
            ((value as System.Windows.Data.BindingGroup).Items[0] as System.Data.DataRowView).Row.AcceptChanges();
            return ValidationResult.ValidResult;
        }
    }
}
