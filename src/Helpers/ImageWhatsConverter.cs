/*
 * Shows the WhatsApp icon on a favourite that has a phone number.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zalsatra.Helpers
{
    public class ImageWhatsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool hasPhoneNumber && hasPhoneNumber ? ImageSource.FromFile("ic_whatsapp.png") : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
