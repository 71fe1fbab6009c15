/*
 * Code-behind for a title view whose markup alone defines its look.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavBarTitle : ContentView
    {
        public NavBarTitle()
        {
            InitializeComponent();
        }
    }
}
