/*
 * The login popup: the user's Instagram user name and password. Entering saves both in the app's
 * properties, closes the popup and starts a new LoginPage, which logs in by itself when both are
 * saved. The privacy policy opens from here.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Zalsatra.Views
{
    public class LoginInstaPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        Entry entryUsuario;
        Entry entrySenha;

        public LoginInstaPage()
        {
            // KeyboardFlags.None switches off the capitalisation, spell check and suggestions of
            // the default keyboard, so the user name is saved exactly as typed.
            entryUsuario = new Entry { Placeholder = "Usuário", Keyboard = Keyboard.Create(KeyboardFlags.None) };
            entrySenha = new Entry { Placeholder = "Senha", IsPassword = true };

            var btnEntrar = new Button { Text = "Entrar", BackgroundColor = Color.FromHex("7bb0df"), TextColor = Color.White };
            btnEntrar.Clicked += BtnEntrarOnClicked;

            var lblPolitica = new Label { Text = "Politica de Privacidade", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.FromHex("7bb0df"), HorizontalTextAlignment = TextAlignment.Center };
            var tapPolitica = new TapGestureRecognizer();
            // The policy popup is pushed on top of the popup stack, so this login popup stays open
            // beneath it.
            tapPolitica.Tapped += async (sender, e) => await PopupNavigation.Instance.PushAsync(new PoliticaPrivacPopup());
            lblPolitica.GestureRecognizers.Add(tapPolitica);

            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(30, 20, 30, 20),
                Children =
                {
                    new Label { Text = "Login do Instagram", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = Color.DeepSkyBlue, HorizontalTextAlignment = TextAlignment.Center },
                    entryUsuario,
                    entrySenha,
                    btnEntrar,
                    lblPolitica
                }
            };

            // Black at 0.4 alpha dims the page behind the popup, while the white form in the
            // centre stays opaque.
            BackgroundColor = new Color(0, 0, 0, 0.4);
        }

        async void BtnEntrarOnClicked(object sender, EventArgs e)
        {
            // Both fields must hold some text, though whitespace alone passes this check. After
            // the alert the popup stays open and nothing is saved.
            if (string.IsNullOrEmpty(entryUsuario.Text) || string.IsNullOrEmpty(entrySenha.Text))
            {
                await DisplayAlert("Alerta", "Por favor preencha todos os campos.", "Ok");
                return;
            }

            Application.Current.Properties["Usuario"] = entryUsuario.Text;
            Application.Current.Properties["Senha"] = entrySenha.Text;
            // Properties change only in memory until SavePropertiesAsync writes them, so awaiting
            // it keeps the user name and password stored even if the app closes right after.
            await Application.Current.SavePropertiesAsync();

            // The popup is removed before MainPage is replaced. The new NavigationPage drops the
            // old navigation stack, so back no longer leads to the page this popup was opened
            // from.
            await PopupNavigation.Instance.RemovePageAsync(this);
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }
    }
}
