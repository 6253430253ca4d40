using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace PSADTPackageWizard.Converter
{
    /// <summary>
    /// Picks black or white text for a brush background. The multi-value form passes a given
    /// background through unchanged.
    /// </summary>
    public class BackgroundToForeground : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// Returns a black or white <see cref="SolidColorBrush"/> depending on 
        /// which color makes sense to use with the given background.
        /// <remarks>
        /// The formula for calculating perceived brightness can be found here:
        /// https://www.w3.org/TR/AERT/#color-contrast
        /// </remarks>
        /// </summary>
        private static Color IdealTextColor(Color bg)
        {
            // The constants in the formula multiplied must add up to 1 or you have an 
            // implicit lighten or darken in the formula.  We want neither, just the best
            // contrast possible.
            int brightness = System.Convert.ToInt32(((bg.R * 0.299) +
                                              (bg.G * 0.587) +
                                              (bg.B * 0.114)));
            // I can't find a good reference for the number '105' below but the idea is
            // a number between 127 (half of 255) and 186 seems pretty reasonable.
            Color ret = (255 - brightness < 105) ? Colors.Black : Colors.White;
            return ret;
        }


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is SolidColorBrush)
            {
                Color idealColor = IdealTextColor(((SolidColorBrush)value).Color);
                var brush = new SolidColorBrush(idealColor);
                brush.Freeze();
                return brush;
            }
            // Any value that is not a solid brush, including null, gets white.
            return Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue; //returns an "unset" value 
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is the brush to base the color on, and values[1] is an optional explicit
            // brush that wins when it is present.
            Brush foreground = values.Length > 0 ? values[0] as Brush : null;
            var background = values.Length > 1 ? values[1] as Brush : null;

            if (background == null)
            {
                return Convert(foreground, targetType, parameter, culture);
            }
            return background;
        }

        public object[] ConvertBack(object value,
                                    Type[] targetTypes,
                                    object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            return targetTypes.Select(t => (object)System.Windows.DependencyProperty.UnsetValue).ToArray();
        }
    }
}
