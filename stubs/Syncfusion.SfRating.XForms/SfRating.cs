/*
 * Stand-in for Syncfusion's SfRating: a row of stars whose Value is bound both ways.
 */
using Xamarin.Forms;

namespace Syncfusion.SfRating.XForms
{
    public enum Precision { Standard, Half, Exact }

    public class SfRatingSettings
    {
        public Color RatedFill { get; set; }
        public Color RatedStroke { get; set; }
        public Color UnRatedFill { get; set; }
        public Color UnRatedStroke { get; set; }
    }

    /// <summary>
    /// Draws nothing and ignores touches here; Value changes only through code or binding.
    /// </summary>
    public class SfRating : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfRating), 0.0, BindingMode.TwoWay);

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public int ItemCount { get; set; } = 5;
        public double ItemSize { get; set; }
        public Precision Precision { get; set; }
        public bool ReadOnly { get; set; }
        public SfRatingSettings RatingSettings { get; set; }
    }
}
