/*
 * The text field of the contact form.
 */
using Xamarin.Forms;

namespace Zalsatra.Helpers
{
    public class CustomEntry : Entry
    {
    }
}
