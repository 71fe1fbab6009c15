/*
 * Builds the main tabbed screen. It styles the Android tab bar and places it at the bottom, then
 * adds five tabs in display order, giving the same API instance to every tab except settings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InstaSharper.API;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Zalsatra.Helpers;
using Zalsatra.Services;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabsPage : Xamarin.Forms.TabbedPage
    {
        /// <summary>
        /// Static, so each new TabsPage replaces the stored instance for all of them.
        /// </summary>
        static IInstaApi _instaApi;
            
        public TabsPage(IInstaApi instaApi)
        {
           InitializeComponent();

            
            // These Android-specific settings have no effect on other platforms; the unselected
            // colour is white with a 0x80 alpha, so about half transparent.
            On<Android>().SetBarSelectedItemColor(Color.White);
            On<Android>().SetBarItemColor(Color.FromHex("80ffffff"));
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);

            _instaApi = instaApi;

            BarBackgroundColor = Color.FromHex("8fb0b9");
            // The order of these Add calls sets the order of the tabs.
            Children.Add(new LoggedUserPage(instaApi) { Title = "Perfil", Icon = "ic_face.png"});
            Children.Add(new FunctionsPage(instaApi) { Title = "Funções", Icon = "ic_functions.png" });
            Children.Add(new FavoritesPage(instaApi) { Title = "Flertes", Icon = "ic_favorite.png" });
            Children.Add(new PersonsNearPage(instaApi) { Title = "Próximos", Icon = "ic_place.png" });
            Children.Add(new ConfigPage() { Title = "Config", Icon = "ic_settings.png" });
        }
    }
}
