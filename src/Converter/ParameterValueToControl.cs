/*
 * Builds an editor control for a PSADTVariable, two-way bound to its "Value": a combo box over
 * PossibleValues when there are any, otherwise a check box for "bool", "boolean" or "switch"
 * types, or a text box showing the description as a watermark and offering a clear button. The
 * single-value Convert reports each edit by raising LostFocusEvent on the control's logical
 * parent. The multi-value Convert instead takes an ICommand as its second value and executes it,
 * with a null parameter, on each edit. Neither ConvertBack writes anything back to the source.
 */
using System;
using System.Windows.Data;
using PSADTPackageWizard.Model;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace PSADTPackageWizard.Converter
{
    public class ParameterValueToControl : IMultiValueConverter, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object ret = null;
            PSADTVariable variable = value as PSADTVariable;
            // PossibleValues takes precedence over DataType, so a "bool" variable that lists
            // possible values still gets a combo box.
            if(variable.PossibleValues.Count > 0)
            {
                ComboBox comboBox = new ComboBox();
                comboBox.ItemsSource = variable.PossibleValues;
                Binding binding = new Binding("Value");
                binding.Mode = BindingMode.TwoWay;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // Bound through Text, so the selected or typed text is what goes into Value; the
                // multi-value path binds SelectedValue instead.
                comboBox.SetBinding(ComboBox.TextProperty, binding);
                comboBox.ToolTip = variable.Description;

                // Fire lostfocus when selection has changed
                comboBox.SelectionChanged += new SelectionChangedEventHandler((sender, e) =>
                {
                    // Parent is the logical parent; while the control has none, the cast yields
                    // null and no event is raised.
                    UIElement parent = (sender as ComboBox).Parent as UIElement;
                    if (parent != null)
                        parent.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
                });

                ret = comboBox;

            }
            else
            {
                // The "string" branch and the final else build the same text box, so any DataType
                // other than the three boolean names ends up in a text box.
                if (variable.DataType == "string")
                {
                    TextBox textBox = new TextBox();
                    Binding binding = new Binding("Value");
                    binding.Mode = BindingMode.TwoWay;
                    // This writes back on every keystroke, so the parent's listeners see the new
                    // value.
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    textBox.SetBinding(TextBox.TextProperty, binding);
                    TextBoxHelper.SetWatermark(textBox, variable.Description);
                    TextBoxHelper.SetClearTextButton(textBox,true);
                    // Fire lostfocus when text has changed
                    textBox.TextChanged += new TextChangedEventHandler((sender, e) =>
                    {
                        UIElement parent = (sender as TextBox).Parent as UIElement;
                        if (parent != null)
                            parent.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
                    });

                    ret = textBox;
                }else if(variable.DataType == "bool" || variable.DataType == "boolean" || variable.DataType == "switch")
                {
                    CheckBox checkBox = new CheckBox();
                    Binding binding = new Binding("Value");
                    // The converter turns strings such as "$True" into a bool for IsChecked and
                    // writes "$true" or "$false" back, so Value keeps PowerShell literal form.
                    binding.Converter = new PowershellBoolToBool();
                    binding.Mode = BindingMode.TwoWay;
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                    checkBox.SetBinding(CheckBox.IsCheckedProperty, binding);

                    // Fire lostfocus when checked or unchecked

                    checkBox.Checked += new RoutedEventHandler((sender, e) =>
                    {
                        UIElement parent = (sender as CheckBox).Parent as UIElement;
                        if (parent != null)
                            parent.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
                    });
                    checkBox.Unchecked += new RoutedEventHandler((sender, e) =>
                    {
                        UIElement parent = (sender as CheckBox).Parent as UIElement;
                        if (parent != null)
                            parent.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
                    });
                    

                    ret = checkBox;
                }
                else
                {
                    // Fallback for DataTypes that are neither "string" nor boolean, identical to
                    // the "string" text box.
                    TextBox textBox = new TextBox();
                    Binding binding = new Binding("Value");
                    binding.Mode = BindingMode.TwoWay;
                    // This writes back on every keystroke, so the parent's listeners see the new
                    // value.
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    textBox.SetBinding(TextBox.TextProperty, binding);
                    TextBoxHelper.SetWatermark(textBox, variable.Description);
                    TextBoxHelper.SetClearTextButton(textBox, true);
                    // Fire lostfocus when text has changed
                    textBox.TextChanged += new TextChangedEventHandler((sender, e) =>
                    {
                        UIElement parent = (sender as TextBox).Parent as UIElement;
                        if (parent != null)
                            parent.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
                    });

                    ret = textBox;
                }
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object ret = null;
            // The multi-binding must supply at least two values, with the variable first and the
            // command second; a shorter array throws IndexOutOfRangeException here.
            PSADTVariable variable = values[0] as PSADTVariable;
            ICommand commandToExecute = values[1] as ICommand;
             if (variable.PossibleValues.Count > 0)
            {
                ComboBox comboBox = new ComboBox();
                comboBox.ItemsSource = variable.PossibleValues;
                Binding binding = new Binding("Value");
                binding.Mode = BindingMode.TwoWay;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // Binds SelectedValue; with no SelectedValuePath set, WPF uses the selected entry
                // itself as the value, so Value becomes that PossibleValues entry.
                comboBox.SetBinding(ComboBox.SelectedValueProperty, binding);
                comboBox.ToolTip = variable.Description;

                // Execute the command when selection has changed
                comboBox.SelectionChanged += new SelectionChangedEventHandler((sender, e) =>
                {
                   // These handlers run whenever the control's value changes, which can include
                   // the binding pushing Value into the control, not only user edits.
                   commandToExecute.Execute(null);
                });

                ret = comboBox;

            }
            else
            {
           
                // This path has no separate "string" branch: every non-boolean type without
                // possible values falls to the text box below.
                if (variable.DataType == "bool" || variable.DataType == "boolean" || variable.DataType == "switch")
                {
                    CheckBox checkBox = new CheckBox();
                    Binding binding = new Binding("Value");
                    binding.Converter = new PowershellBoolToBool();
                    binding.Mode = BindingMode.TwoWay;
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                    checkBox.SetBinding(CheckBox.IsCheckedProperty, binding);

                    // Execute the command when checked or unchecked

                    checkBox.Checked += new RoutedEventHandler((sender, e) =>
                    {
                        commandToExecute.Execute(null);
                    });
                    checkBox.Unchecked += new RoutedEventHandler((sender, e) =>
                    {
                        commandToExecute.Execute(null);
                    });

                    ret = checkBox;
                }
                else
                {
                    TextBox textBox = new TextBox();
                    Binding binding = new Binding("Value");
                    binding.Mode = BindingMode.TwoWay;
                    // Writing back on every keystroke means the command runs against a Value that
                    // follows each character typed.
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    textBox.SetBinding(TextBox.TextProperty, binding);
                    TextBoxHelper.SetWatermark(textBox, variable.Description);
                    TextBoxHelper.SetClearTextButton(textBox, true);
                    // Execute the command when text has changed
                    textBox.TextChanged += new TextChangedEventHandler((sender, e) =>
                    {
                        commandToExecute.Execute(null);
                    });

                    ret = textBox;
                }
            }
            return ret;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Multi-bindings using this converter must never write back, since any attempt throws.
            throw new NotSupportedException();
        }
    }
}
