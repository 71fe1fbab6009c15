/*
 * Code-behind for a static FAQ page, whose constructor only loads the questions and answers
 * defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class faqPage : ContentPage
    {
        public faqPage()
        {
            InitializeComponent();
        }
    }
}
