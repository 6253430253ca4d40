/*
 * Turns a PSADTConfigSetting into a new WPF editor control chosen by its DataType, with the
 * control's value two-way bound to the setting's "Value" property. The setting named
 * Toolkit_LogStyle gets a combo box with two fixed entries, other "string" or "path" settings get
 * a text box, "bool" gets a check box and "integer" gets a MahApps NumericUpDown. Any other
 * DataType returns null. The bindings name no Source, so they resolve against whatever DataContext
 * the control inherits once it is placed in the tree.
 */
using System;
using System.Windows.Data;
using PSADTPackageWizard.Model;
using System.Windows.Controls;
using System.Windows;
using MahApps.Metro.Controls;

namespace PSADTPackageWizard.Converter
{
    public class ConfigSettingToControl : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The DataType checks below assume a PSADTConfigSetting with non-null DataType and
            // Name.
            PSADTConfigSetting setting = value as PSADTConfigSetting;
            object ret = null;
            // These are separate ifs rather than else-ifs, but the DataType values are distinct,
            // so at most one branch assigns ret.
            if (setting.DataType.Equals("string") || setting.DataType.Equals("path"))
            {
                if (setting.Name.Equals("Toolkit_LogStyle"))
                {
                    ComboBox comboBox = new ComboBox();
                    ComboBoxItem empty = new ComboBoxItem();
                    ComboBoxItem val = new ComboBoxItem();
                    val.Content = "CMTrace";
                    comboBox.Items.Add(val);
                    val = new ComboBoxItem();
                    val.Content = "Legacy";
                    comboBox.Items.Add(val);


                    // Bound through Text rather than SelectedItem, so Value receives the plain
                    // text of the chosen entry, "CMTrace" or "Legacy", and writes back as soon as
                    // the selection changes.
                    Binding comboBoxBinding = new Binding("Value");
                    comboBoxBinding.Mode = BindingMode.TwoWay;
                    comboBoxBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    comboBox.SetBinding(ComboBox.TextProperty, comboBoxBinding);
                    ret = comboBox;
                }
                else
                {
                    TextBox txt = new TextBox();
                    Binding binding = new Binding("Value");
                    binding.Mode = BindingMode.TwoWay;
                    // Unlike the other controls here, the text box writes Value only when it loses
                    // focus, not on every keystroke.
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                    txt.SetBinding(TextBox.TextProperty, binding);
                    ret = txt;
                }
              
               
               
            }
            if(setting.DataType.Equals("bool"))
            {
                CheckBox checkBox = new CheckBox();
                Binding binding = new Binding("Value");
                binding.Mode = BindingMode.TwoWay;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                checkBox.SetBinding(CheckBox.IsCheckedProperty, binding);

                ret = checkBox;
            }

            if(setting.DataType.Equals("integer"))
            {
                NumericUpDown numericUpDown = new NumericUpDown();
                numericUpDown.FlowDirection = FlowDirection.RightToLeft;
                Binding binding = new Binding("Value");
                binding.Mode = BindingMode.TwoWay;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                numericUpDown.SetBinding(NumericUpDown.ValueProperty, binding);
                ret = numericUpDown;
            }

            return ret;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the incoming value's string form.
            return value.ToString();
        }
    }
}
