/*
 * Stand-in for Xamarin.Forms.MaskedEntry: an Entry whose Mask shapes what is typed. Each X in the
 * mask takes the next typed digit; any other mask character is written as it stands.
 */
using System.Linq;
using System.Text;

namespace Xamarin.Forms.MaskedEntry
{
    public class MaskedEntry : Entry
    {
        public static readonly BindableProperty MaskProperty = BindableProperty.Create(nameof(Mask), typeof(string), typeof(MaskedEntry), "");

        public string Mask
        {
            get => (string)GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

        public MaskedEntry()
        {
            TextChanged += (s, e) =>
            {
                var masked = Apply(e.NewTextValue);
                if (masked != Text) Text = masked;
            };
        }

        string Apply(string text)
        {
            if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(text)) return text;
            var digits = text.Where(char.IsDigit).ToList();
            var result = new StringBuilder();
            int next = 0;
            foreach (var m in Mask)
            {
                if (next == digits.Count) break;
                result.Append(m == 'X' ? digits[next++] : m);
            }
            return result.ToString();
        }
    }
}
