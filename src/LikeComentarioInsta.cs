/*
 * Asks the user for one comment, then likes and comments on the first photo returned for each
 * favourite account, and reports the accounts where that did not work. The comment popup reads the
 * entry text when the send button is clicked. It then covers the screen with a loading overlay and
 * walks the favourites list in order. Each account gets one media fetch, then a like and a comment
 * on at most one item. Finally it removes the overlay and shows an alert built from the collected
 * failure names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using InstaSharper.API;
using InstaSharper.Classes;
using InstaSharper.Classes.Models;
using Zalsatra.Helpers;
using Plugin.Messaging;
using Zalsatra.Models;

namespace Zalsatra.Views
{
    public class LikeComentarioInsta : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Static, so every instance shares it, and each constructor call replaces it with the
        /// instance passed in.
        /// </summary>
        static IInstaApi _instaApi;
        /// <summary>
        /// Favourites are processed in list order, one media fetch per entry.
        /// </summary>
        private List<Favorites> result;
        public string novamarcaNome;
        /// <summary>
        /// Its text is read only at send time and posted unchanged as the comment on every
        /// account's photo.
        /// </summary>
        public Entry entry = new Entry { VerticalOptions = LayoutOptions.Center, Placeholder = "Ex: Linda foto! " };
        public LikeComentarioInsta(List<Favorites> _result, IInstaApi instaApi)
        {
            result = _result;
            _instaApi = instaApi;

            Button btnClose = new Button { Text = "Fechar", BackgroundColor = Color.Red, TextColor = Color.White };
            Button btnEnviar = new Button { Text = "Enviar", BackgroundColor = Color.DeepSkyBlue, TextColor = Color.White };

            btnClose.Clicked += BtnCloseOnClicked;
            btnEnviar.Clicked += btnEnviarOnClicked;

            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(30, 20, 30, 20),

                Children =
                {
                    new Label{ Text = "Digite o comentário", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = Color.DeepSkyBlue, HorizontalTextAlignment = TextAlignment.Center},
                    entry,                              
                    btnClose,
                    btnEnviar,
                }

            };

            // Black at 0.4 alpha dims the page behind the popup without hiding it.
            BackgroundColor = new Color(0, 0, 0, 0.4);
        }

        /// <summary>
        /// Runs the steps one after another, awaiting each API call before the next, so accounts
        /// are handled one at a time.
        /// </summary>
        public async void btnEnviarOnClicked(object sender, EventArgs e)
        {
            bool likeStatus = false;
            bool commentStatus = false;
            List<string> listUsersFail = new List<string>();


            // Null or empty text makes no API calls; it shows an alert and pops the topmost popup.
            if (string.IsNullOrEmpty(entry.Text))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Erro", "Digite seu comentário ou clique em FECHAR para voltar.", "Ok");
                    PopupNavigation.PopAsync();
                });
            }
            else {
                // The overlay is pushed before the loop so it stays up for the whole sequence of
                // calls.
                LoadingPage popupPage = new LoadingPage("Comentando e Curtindo fotos...");
                PopupNavigation.PushAsync(popupPage);
                for (int i = 0; i < result.Count; i++)
                {
                    var user = result[i].Username;
                    // Reset for each account, so one with no media counts as failed.
                    likeStatus = false;
                    commentStatus = false;
                    // Loads only one page of the account's media, and only its first item is used
                    // below.
                    var userMedia = await _instaApi.GetUserMediaAsync(user, PaginationParameters.MaxPagesToLoad(1));

                    if (userMedia.Succeeded)
                    {
                        // Take(1) restricts the work to the first item returned; an empty page
                        // skips the like and comment entirely.
                        foreach (var mediaItem in userMedia.Value.Take(1))
                        {
                            var like = await _instaApi.LikeMediaAsync(mediaItem.InstaIdentifier);
                            likeStatus = like.Succeeded;
                            var comment = await _instaApi.CommentMediaAsync(mediaItem.InstaIdentifier, entry.Text);
                            commentStatus = comment.Succeeded;
                        }

                        // Either result failing puts the account on the list. For example, a like
                        // that succeeds with a comment that fails still adds the name.
                        if (!likeStatus || !commentStatus)
                        {
                            listUsersFail.Add(result[i].Username.ToUpper());
                        }
                    }
                    else
                    {
                        // A failed media fetch also adds the account, in upper case like the other
                        // entries.
                        listUsersFail.Add(result[i].Username.ToUpper());
                    }
                }

                // The overlay is taken off the stack with either alert.
                if (listUsersFail.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PopupNavigation.RemovePageAsync(popupPage);
                        // Failed names are joined with ", ". For example, "ANA" and "BIA" appear
                        // as "ANA, BIA" in the message.
                        DisplayAlert("Sucesso", "Fotos curtidas e comentadas com sucesso. Porém o(s) usuário(s) " + string.Join(", ", listUsersFail) + " é/são PRIVADO(S) e não é possível comentar/curtir. Os demais foram curtidos e comentados com sucesso.", "Ok");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PopupNavigation.RemovePageAsync(popupPage);
                        DisplayAlert("Sucesso", "Fotos curtidas e comentadas com sucesso", "Ok");
                    });
                }
            }
        }

        private void BtnCloseOnClicked(object sender, EventArgs eventArgs)
        {
            PopupNavigation.PopAsync();
        }

        /// <summary>
        /// Returning false keeps the popup open on a tap outside it, so only the close button or
        /// the empty-text path dismisses it.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }

    /// <summary>
    /// Shows a spinner, a fixed wait label and the caller's message; it never closes itself, so the
    /// caller must remove it.
    /// </summary>
    public class LoadingPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public LoadingPage(string mensagem)
        {

            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(30, 20, 30, 20),

                Children =
                {
                    new ActivityIndicator {
                        IsRunning = true, Color = Color.FromHex("ffc33e"),                     
                    },
                    new Label
                    {
                        Margin = new Thickness(0, 15, 0, 0),
                        Text = "Por favor, aguarde.",
                        TextColor = Color.FromHex("ffc33e"),
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                    new Label{ Text = mensagem, TextColor = Color.FromHex("ffc33e"), HorizontalTextAlignment = TextAlignment.Center},

                }            
            };

            // A darker 0.6 alpha backdrop than the comment popup.
            BackgroundColor = new Color(0, 0, 0, 0.6);
            IsAnimating = true;
        }

        /// <summary>
        /// A tap outside cannot dismiss the overlay while work is still running.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }



    }
}
