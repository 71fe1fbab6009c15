/*
 * Shows the Instagram icon on a favourite that has an Instagram user.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zalsatra.Helpers
{
    public class ImageInstaConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool hasInstagram && hasInstagram ? ImageSource.FromFile("ic_instagram.png") : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
