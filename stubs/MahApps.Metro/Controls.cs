// Stand-in for MahApps.Metro (not served by any package registry here): only the members the
// program uses, doing their work plainly. Written from the program's calls, not from the library.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public enum Position { Left, Right, Top, Bottom }

    public enum FlyoutTheme { Adapt, Inverse, Dark, Light, Accent }

    /// <summary>
    /// A window whose content is shown beside its open flyouts; a modal flyout disables the content.
    /// </summary>
    public class MetroWindow : Window
    {
        readonly DockPanel _host = new DockPanel();
        UIElement _content;

        public MetroWindow()
        {
            Flyouts = new FlyoutsControl();
            Flyouts.OpenFlyoutsChanged += (s, e) => UpdateFlyouts();
            _host.Children.Add(Flyouts);
        }

        public FlyoutsControl Flyouts { get; }

        /// <summary>
        /// Once the XAML has set the content, it moves into the panel beside the flyouts.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            _content = Content as UIElement;
            Content = _host;
            if (_content != null) _host.Children.Add(_content);
        }

        void UpdateFlyouts()
        {
            var open = Flyouts.Items.OfType<Flyout>().Where(f => f.IsOpen).ToList();
            if (open.Count > 0) DockPanel.SetDock(Flyouts, (Dock)open[0].Position);
            if (_content != null) _content.IsEnabled = !open.Any(f => f.IsModal);
        }
    }

    public class FlyoutsControl : ItemsControl
    {
        internal event EventHandler OpenFlyoutsChanged;

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (e.NewItems != null)
                foreach (var flyout in e.NewItems.OfType<Flyout>()) flyout.Owner = this;
            RaiseOpenFlyoutsChanged();
        }

        internal void RaiseOpenFlyoutsChanged() => OpenFlyoutsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A headed panel whose content is shown while IsOpen is true.
    /// </summary>
    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(Flyout), new PropertyMetadata(false, OnIsOpenChanged));

        const string FlyoutTemplate =
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='HeaderedContentControl'>" +
            "<Border Background='{TemplateBinding Background}' Padding='{TemplateBinding Padding}' BorderBrush='Gray' BorderThickness='1'>" +
            "<DockPanel><ContentPresenter DockPanel.Dock='Top' ContentSource='Header' TextElement.FontSize='16' Margin='0,0,0,8' />" +
            "<ContentPresenter /></DockPanel></Border></ControlTemplate>";

        public Flyout()
        {
            Template = (ControlTemplate)XamlReader.Parse(FlyoutTemplate);
            Visibility = Visibility.Collapsed;
            Background = SystemColors.WindowBrush;
            Padding = new Thickness(8);
        }

        internal FlyoutsControl Owner { get; set; }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public bool IsModal { get; set; }

        public Position Position { get; set; }

        public FlyoutTheme Theme { get; set; }

        static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var flyout = (Flyout)d;
            flyout.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            flyout.Owner?.RaiseOpenFlyoutsChanged();
        }
    }

    /// <summary>
    /// A text box that edits a number: Value follows the text, and the Up and Down keys step it by one.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (NumericUpDown)d;
            string text = e.NewValue == null ? "" : ((double)e.NewValue).ToString();
            if (box.Text != text) box.Text = text;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            double number;
            if (string.IsNullOrEmpty(Text)) Value = null;
            else if (double.TryParse(Text, out number) && Value != number) Value = number;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Value = (Value ?? 0) + (e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// The watermark shows as the text box's tool tip; with the clear text button set, Escape clears the text.
    /// </summary>
    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached(
            "Watermark", typeof(string), typeof(TextBoxHelper),
            new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ToolTip = e.NewValue));

        public static readonly DependencyProperty ClearTextButtonProperty = DependencyProperty.RegisterAttached(
            "ClearTextButton", typeof(bool), typeof(TextBoxHelper), new PropertyMetadata(false, OnClearTextButtonChanged));

        public static void SetWatermark(DependencyObject obj, string value) => obj.SetValue(WatermarkProperty, value);

        public static void SetClearTextButton(DependencyObject obj, bool value) => obj.SetValue(ClearTextButtonProperty, value);

        static void OnClearTextButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                textBox.PreviewKeyDown -= ClearOnEscape;
                if ((bool)e.NewValue) textBox.PreviewKeyDown += ClearOnEscape;
            }
        }

        static void ClearOnEscape(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) ((TextBox)sender).Clear();
        }
    }
}
