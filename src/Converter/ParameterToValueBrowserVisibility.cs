/*
 * Shows the bound element only for a PSADTVariable that has no possible values and whose DataType
 * is "string" or empty; null input and every other variable give Hidden.
 */
using System;
using System.Windows.Data;
using PSADTPackageWizard.Model;
using System.Windows;

namespace PSADTPackageWizard.Converter
{
    public class ParameterToValueBrowserVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility ret = Visibility.Visible;
            if (value == null)
            {
                ret = Visibility.Hidden;
            }
            else
            {
                ret = Visibility.Hidden;
                PSADTVariable variable = value as PSADTVariable;
                // Example: a "string" variable with an empty PossibleValues list is Visible, but
                // one with any PossibleValues entry stays Hidden.
                if (variable.PossibleValues.Count == 0 && (variable.DataType == "string" || variable.DataType == string.Empty))
                {
                    ret = Visibility.Visible;
                }
            }
            if (parameter != null)
            {
                string collapse = parameter as string;
                // With the "collapse" parameter, Hidden becomes Collapsed, so the element also
                // gives up its layout space.
                if (collapse == "collapse")
                {
                    if (ret == Visibility.Hidden)
                        ret = Visibility.Collapsed;
                }

            }
            return ret;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
