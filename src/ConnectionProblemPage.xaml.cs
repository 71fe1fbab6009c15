/*
 * Shows a blocking popup that tells the user there is no internet connection, with an image, a red
 * message and a close button. Only the button closes it, by popping the top page off the popup
 * stack.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using InstaSharper.API;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

namespace Zalsatra.Views
{
    public class ConnectionProblemPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ConnectionProblemPage()
        {
            var btnToClose = new Button { Text = "Fechar", BackgroundColor = Color.Red, TextColor = Color.White };

            btnToClose.Clicked += BtnCloseOnClicked;

            var layoutWindow = new StackLayout {
                BackgroundColor = Color.Transparent,
                Children =
                {
                    new Image{Source=ImageSource.FromFile("noConnection.png"),VerticalOptions=LayoutOptions.Center,
                                              HorizontalOptions=LayoutOptions.Center,Aspect=Aspect.AspectFit},
                    new Label { Text = "OOOppss...sem conexão de internet", FontSize=14,FontAttributes=FontAttributes.Bold, TextColor = Color.Red, HorizontalTextAlignment = TextAlignment.Center },
                    btnToClose
                },
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(30, 30, 30, 30)
            };

            Content = layoutWindow;
            // Black at 60 percent opacity, a darker backdrop than the comment popup uses.
            BackgroundColor = new Color(0, 0, 0, 0.6);
        }

        private void BtnCloseOnClicked(object sender, EventArgs eventArgs)
        {
            PopupNavigation.PopAsync();
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open on background taps, so the user has to press
            // Fechar.
            return false;
        }
    }
}
