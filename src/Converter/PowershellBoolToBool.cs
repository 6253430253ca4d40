/*
 * Two-way converter between PowerShell boolean strings and the bool that a check box's IsChecked
 * expects.
 */
using System;
using System.Windows.Data;

namespace PSADTPackageWizard.Converter
{
    /// <summary>
    /// Maps PowerShell literals such as "$True" to true/false for IsChecked, and maps back to
    /// "$true"/"$false".
    /// </summary>
    public class PowershellBoolToBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object ret = null;
            string val = (string)value;
            // A null string leaves the target unchanged; a non-string value would fail the cast
            // above.
            if (val == null) return Binding.DoNothing;
            
            // Only "$"-prefixed text is read, case-insensitively: "$TRUE" gives true, "$false" or
            // "$1" gives false, and plain "true" returns null.
            if(val.StartsWith("$"))
                ret = val.TrimStart("$".ToCharArray()).ToLower() == "true";
            
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object ret = null;
            // bool.ToString gives "True" or "False", so after lowercasing and the "$" prefix the
            // result is "$true" or "$false".
            string val = ((bool)value).ToString().ToLower();
            if (val == null) return Binding.DoNothing;

            if (!val.StartsWith("$"))
            {
                ret = "$" + val;
            }
                

            return ret;
        }
    }
}
