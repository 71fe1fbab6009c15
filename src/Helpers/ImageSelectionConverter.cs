/*
 * Shows a row's selection icon: checked when the user is selected.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zalsatra.Helpers
{
    public class ImageSelectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            ImageSource.FromFile(value is bool selected && selected ? "ic_selected.png" : "ic_unselected.png");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
