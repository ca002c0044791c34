/*
 * Turns a bound string into a WPF image for one-way bindings: a non-empty string is read as an
 * absolute URI and loaded as a BitmapImage, while null or an empty string yields no image.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows;

namespace MelviRix.Monitor
{
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value passes this cast and takes the empty branch; a relative path string
            // makes the Uri constructor throw.
            string v  = (string)value;
            if (!string.IsNullOrEmpty(v))
            {
                return new BitmapImage(new Uri(v, UriKind.Absolute));
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
