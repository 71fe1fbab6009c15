/*
 * Shows a modal popup where the user types one comment and sends it to every favourite in the list
 * it was given. On send, the first page of each favourite's media is fetched and the first item
 * returned gets the comment. Users whose media can't be read or whose comment fails are collected
 * and named in the closing alert. A loading popup covers the work and is removed before the alert,
 * and tapping outside the popup never closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using InstaSharper.API;
using Rg.Plugins.Popup.Services;
using Zalsatra.Models;

namespace Zalsatra.Views
{
    public class ComentarioInstaPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Static, so every instance uses the client passed to the most recent one.
        /// </summary>
        private static IInstaApi _instaApi;
        List<Favorites> result;
        public string novamarcaNome;
        public Entry entry;

        public ComentarioInstaPage(List<Favorites> _result, IInstaApi instaApi)
        {
            entry = new Entry() {
                VerticalOptions = LayoutOptions.Center,
                Placeholder = "Ex: Linda foto! ",
            };

            result = _result;
            _instaApi = instaApi;

            var btnToClose = new Button { Text = "Fechar", BackgroundColor = Color.Red, TextColor = Color.White };
            var btnToSend = new Button { Text = "Enviar", BackgroundColor = Color.DeepSkyBlue, TextColor = Color.White };

            btnToClose.Clicked += BtnCloseOnClicked;
            btnToSend.Clicked += btnEnviarOnClicked;

            var messageLabel = new Label { Text = "Digite o comentário", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = Color.DeepSkyBlue, HorizontalTextAlignment = TextAlignment.Center };

            var layoutWindow = new StackLayout {
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(30, 20, 30, 20),
                Children =
        {
            messageLabel,
                                entry,
            btnToClose,
            btnToSend
        }
            };

            Content = layoutWindow;
            // Black at 40 percent opacity dims the page behind the popup.
            BackgroundColor = new Color(0, 0, 0, 0.4);
        }

        //Nova comentário básico nas fotos
        public async void btnEnviarOnClicked(object sender, EventArgs e)
        {
            bool commentStatus = false;
            List<string> listUsersFail = new List<string>();

            // An empty or null comment shows an error and closes this popup, so nothing is sent.
            if (string.IsNullOrEmpty(entry.Text)) {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Erro", "Digite seu comentário ou clique em FECHAR para voltar.", "Ok");
                    PopupNavigation.PopAsync();
                });
            } else {
                var popupPage = new LoadingPage("Comentando fotos...");
                PopupNavigation.PushAsync(popupPage);

                for (int i = 0; i < result.Count; i++) {
                    try {
                        string _userNameInsta = result[i].Username;
                        // Reset for each user so a success on the previous favourite can't mark
                        // this one as commented; a user with no media never enters the loop below
                        // and therefore counts as failed.
                        commentStatus = false;

                        var userMediaList = await _instaApi.GetUserMediaAsync(_userNameInsta, InstaSharper.Classes.PaginationParameters.MaxPagesToLoad(1));

                        if (userMediaList.Succeeded) {
                            // Take(1) limits the comment to one post per favourite.
                            foreach (InstaSharper.Classes.Models.InstaMedia media in userMediaList.Value.Take(1)) {
                                var res = await _instaApi.CommentMediaAsync(media.InstaIdentifier, entry.Text);
                                commentStatus = res.Succeeded;
                            }

                            if (!commentStatus) {
                                // Names are upper-cased for the alert; for example, favourites
                                // "ana" and "bia" with only bia failing produce "o(s) usuário(s)
                                // BIA é/são PRIVADO(S)", and several names are joined with ", ".
                                listUsersFail.Add(result[i].Username.ToUpper());
                            }
                        } else {
                            listUsersFail.Add(result[i].Username.ToUpper());
                        }
                    } catch (Exception) {
                        // A favourite whose media or comment call throws counts as failed, and the
                        // loop goes on with the next.
                        listUsersFail.Add(result[i].Username.ToUpper());
                    }
                }

                // The loading popup is removed with the alert, so the alert is not hidden behind
                // it.
                if (listUsersFail.Count > 0) {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PopupNavigation.RemovePageAsync(popupPage);
                        DisplayAlert("Sucesso", "Fotos comentadas com sucesso. Porém o(s) usuário(s) " + String.Join(", ", listUsersFail) + " é/são PRIVADO(S) e não é possível comentar. Os demais foram comentados com sucesso.", "Ok");
                    });
                } else {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PopupNavigation.RemovePageAsync(popupPage);
                        DisplayAlert("Sucesso", "Fotos comentadas com sucesso", "Ok");
                    });
                }
            }
        }

        private void BtnCloseOnClicked(object sender, EventArgs eventArgs)
        {
            PopupNavigation.PopAsync();
        }

        protected override bool OnBackgroundClicked() {
            // Returning false keeps the popup open when the dimmed background is tapped, so only
            // Fechar closes it.
            return false;
        }
    }
}
