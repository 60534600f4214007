/*
 * A WPF validation rule for a binding group: it casts the incoming value to BindingGroup and then
 * reports every value as valid.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace SensorTester.Validators
{
    public class WindowSizeValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            BindingGroup bindingGroup = (BindingGroup)value;

            return ValidationResult.ValidResult;
        }
    }
}
