/*
 * Only loads the compiled XAML; the four policy paragraphs are static markup with no bindings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class politicaPage : ContentPage
    {
        public politicaPage()
        {
            InitializeComponent();
        }
    }
}
