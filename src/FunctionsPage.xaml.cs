/*
 * Drives a page of two radial menus that stay open: the upper one runs Instagram actions over the
 * contacts stored in App.Database, the lower one offers three message templates from
 * App.DatabaseWhats for sharing through a WhatsApp link, plus an entry to edit them. The
 * constructor attaches a tap recognizer to each menu item's image or label. The Instagram taps
 * confirm with the user and then call one of four private action methods, or offer the Instagram
 * login popup when no API instance is set. OnAppearing fills the contact list and the template
 * labels, so each action reads whatever was loaded on the last appearance. The like actions walk
 * the contacts one at a time, collect the usernames whose like did not succeed, and end by closing
 * a loading popup and showing a summary alert.
 */
using Zalsatra.Models;
using InstaSharper.API;
using InstaSharper.Classes;
using InstaSharper.Classes.Models;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfRadialMenu.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FunctionsPage : ContentPage
    {
        /// <summary>
        /// Static, so every instance of this page shares one API object and each constructor call
        /// replaces it; a null value is what the tap handlers treat as not logged in to Instagram.
        /// </summary>
        private static IInstaApi _instaApi;
        /// <summary>
        /// Contacts read from App.Database in OnAppearing; null until the page first appears, and
        /// passed whole to the comment popups.
        /// </summary>
        public List<Favorites> result { get; set; }
        /// <summary>
        /// Loading popup held by the page; LikePhoto removes this instance in its no-contacts
        /// branch and on its last line.
        /// </summary>
        private LoadingPage popupPage = new LoadingPage("Buscando dados...");
        /// <summary>
        /// Receives the Instagram API, which may be null, and attaches every tap handler; the menu
        /// items in the XAML declare no handlers, so these recognizers carry all of their actions.
        /// </summary>
        public FunctionsPage(IInstaApi instaApi)
        {
            InitializeComponent();
            _instaApi = instaApi;
            var tapGestureRecognizer1 = new TapGestureRecognizer();
            // Same shape as the three Instagram handlers below: with an API instance, ask for
            // confirmation and start the action without awaiting it, since the action methods are
            // async void; without one, offer the login popup instead.
            tapGestureRecognizer1.Tapped += async (sender, e) =>
            {
                if (_instaApi != null)
                {
                    var answer = await Application.Current.MainPage.DisplayAlert("Aviso", "Comentar as fotos de TODOS os flertes?", "Sim", "Não");
                    if (answer == true)
                    {
                        CommentPhoto();
                    }
                    return;
                }
                else
                {

                    var answer = await DisplayAlert("Erro", "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?", "Sim", "Não");
                    if (answer)
                    {
                        // Shown as a popup over this page; the private static _instaApi is not
                        // touched here, so it changes only when another FunctionsPage is
                        // constructed.
                        await PopupNavigation.Instance.PushAsync(new LoginInstaPage());
                    }
                    return;
                }
            };
            imgcomment.GestureRecognizers.Add(tapGestureRecognizer1);

            var tapGestureRecognizer2 = new TapGestureRecognizer();
            tapGestureRecognizer2.Tapped += async (sender, e) =>
            {
                if (_instaApi != null)
                {
                    var answer = await Application.Current.MainPage.DisplayAlert("Aviso", "Curtir a ultima foto de TODOS os flertes?", "Sim", "Não");
                    if (answer == true)
                    {
                        LikePhoto();
                    }
                    return;
                }
                else
                {

                    var answer = await DisplayAlert("Erro", "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?", "Sim", "Não");
                    if (answer)
                    {
                        await PopupNavigation.Instance.PushAsync(new LoginInstaPage());
                    }
                    return;
                }
            };
            imglike1.GestureRecognizers.Add(tapGestureRecognizer2);


            var tapGestureRecognizer3 = new TapGestureRecognizer();
            tapGestureRecognizer3.Tapped += async (sender, e) =>
            {
                if (_instaApi != null)
                {
                    var answer = await Application.Current.MainPage.DisplayAlert("Aviso", "Curtir e comentar a ÚLTIMA foto de TODOS os flertes?", "Sim", "Não");
                    if (answer == true)
                    {
                        LikeCommentPhoto();
                    }
                    return;
                }
                else
                {

                    var answer = await DisplayAlert("Erro", "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?", "Sim", "Não");
                    if (answer)
                    {
                        await PopupNavigation.Instance.PushAsync(new LoginInstaPage());
                    }
                    return;
                }
            };
            imglikecomment.GestureRecognizers.Add(tapGestureRecognizer3);


            var tapGestureRecognizer4 = new TapGestureRecognizer();
            tapGestureRecognizer4.Tapped += async (sender, e) =>
            {
                if (_instaApi != null)
                {
                    var answer = await Application.Current.MainPage.DisplayAlert("Aviso", "Curtir as ULTIMAS 3 fotos dos flertes com 3 estrelas?", "Sim", "Não");
                    if (answer == true)
                    {
                        Like3Photos();
                    }
                    return;
                }
                else
                {

                    var answer = await DisplayAlert("Erro", "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?", "Sim", "Não");
                    if (answer)
                    {
                        await PopupNavigation.Instance.PushAsync(new LoginInstaPage());
                    }
                    return;
                }
            };
            imglike3.GestureRecognizers.Add(tapGestureRecognizer4);

            // The three template handlers share one pattern: confirm using the label's current
            // text, then open a WhatsApp share link with that text as the message.
            var tapMessage1 = new TapGestureRecognizer();
            tapMessage1.Tapped += async (sender, e) =>
            {
                var answer = await Application.Current.MainPage.DisplayAlert("Aviso", "Enviar a mensagem - " + lbl4.Text + " - via WhatsApp?", "Selecionar Contatos", "Cancelar");
                if (answer == true)
                {
                    // WebUtility.UrlEncode turns spaces into '+' and reserved characters into
                    // percent escapes, so the template "Oi tudo bem?" becomes text=Oi+tudo+bem%3F
                    // and the link stays a valid URI.
                    Device.OpenUri(new Uri("https://api.whatsapp.com/send?text=" + WebUtility.UrlEncode(lbl4.Text)));
                }
                return;
            };
            lbl4.GestureRecognizers.Add(tapMessage1);

            var tapMessage2 = new TapGestureRecognizer();
            tapMessage2.Tapped += async (sender, e) =>
            {
                var answer = await Application.Current.MainPage.DisplayAlert("Aviso", "Enviar a mensagem - " + lbl5.Text + " - via WhatsApp?", "Selecionar Contatos", "Cancelar");
                if (answer == true)
                {
                    Device.OpenUri(new Uri("https://api.whatsapp.com/send?text=" + WebUtility.UrlEncode(lbl5.Text)));
                }
                return;
            };
            lbl5.GestureRecognizers.Add(tapMessage2);

            var tapMessage3 = new TapGestureRecognizer();
            tapMessage3.Tapped += async (sender, e) =>
            {
                var answer = await Application.Current.MainPage.DisplayAlert("Aviso", "Enviar a mensagem - " + lbl6.Text + " - via WhatsApp?", "Selecionar Contatos", "Cancelar");
                if (answer == true)
                { 
                    // Unlike the other two template handlers, this one posts the OpenUri call to
                    // the main thread; the link it builds is formed the same way.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Device.OpenUri(new Uri("https://api.whatsapp.com/send?text=" + WebUtility.UrlEncode(lbl6.Text)));
                    });
                }
                return;
            };
            lbl6.GestureRecognizers.Add(tapMessage3);

            var tapMessage4 = new TapGestureRecognizer();
            tapMessage4.Tapped += async (sender, e) =>
            {
                // Uses the page's navigation stack, not the popup stack; when the editor page is
                // popped, OnAppearing runs again and reloads the three labels.
                await Navigation.PushAsync(new MensagensWhatsappPage());
                return;
            };
            lbl7.GestureRecognizers.Add(tapMessage4);
        }

        /// <summary>
        /// Runs each time the page becomes visible, so contacts and templates are re-read after
        /// returning from other pages.
        /// </summary>
        protected async override void OnAppearing()
        {
            // Opening both menus here, together with Radial_Menu_Closing cancelling every close,
            // keeps the items always showing.
            radialMenu1.IsOpen = true;
            radialMenu2.IsOpen = true;

            result = await App.Database.GetItemsAsync();

            // The three labels need at least three stored templates, taken in the order the
            // database returns them.
            List<whatsMessages> messages = await App.DatabaseWhats.GetItemsAsync();
            lbl4.Text = messages[0].message;
            lbl5.Text = messages[1].message;
            lbl6.Text = messages[2].message;

            base.OnAppearing();
        }

        /// <summary>
        /// Cancels every close request from either menu, so tapping a center button cannot fold the
        /// items away.
        /// </summary>
        private void Radial_Menu_Closing(object sender, ClosingEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Likes the newest post of each stored contact, one media query and one like per contact
        /// in list order; with no contacts it only shows an error alert.
        /// </summary>
        private async void LikePhoto()
        {
            List<string> listUsersFail = new List<string>();
            if (result != null && result.Count > 0)
            {
                // This local popup hides the field of the same name inside this branch; the alerts
                // in this branch remove the local one, while the else branch and the last line
                // remove the field.
                LoadingPage popupPage = new LoadingPage("Curtindo fotos...");
                await PopupNavigation.PushAsync(popupPage);

                for (int i = 0; i < result.Count; i++)
                {
                    bool likeStatus = false;

                    // One page of media is enough because only the first item is used; the query
                    // is made with the username exactly as stored.
                    var query = await _instaApi.GetUserMediaAsync(result[i].Username, PaginationParameters.MaxPagesToLoad(1));
                    if (query.Succeeded)
                    {
                        // On an empty media list the loop body never runs and likeStatus stays
                        // false, so a user with no posts is also listed as failed.
                        foreach (InstaMedia x in query.Value.Take(1))
                        {
                            var likeResult = await _instaApi.LikeMediaAsync(x.InstaIdentifier);
                            likeStatus = likeResult.Succeeded;
                        }
                        if (likeStatus == false)
                        {
                            listUsersFail.Add(result[i].Username.ToUpper());
                        }
                    }
                    else
                    {
                        listUsersFail.Add(result[i].Username.ToUpper());
                    }
                }
                // Usernames are joined with ", ", so failures for ana and bruno appear as ANA,
                // BRUNO in the alert text.
                if (listUsersFail.Count > 0)
                {
                    // Popup removal and the alert are posted together to the main thread and
                    // neither is awaited.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PopupNavigation.RemovePageAsync(popupPage);
                        DisplayAlert("Sucesso", "Fotos curtidas com sucesso. Porém o(s) usuário(s) " + string.Join(", ", listUsersFail) + " é/são PRIVADO(S) e não é possível curtir. Os demais foram curtidos com sucesso.", "Ok");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PopupNavigation.RemovePageAsync(popupPage);
                        DisplayAlert("Sucesso", "Fotos curtidas com sucesso", "Ok");
                    });
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopupNavigation.RemovePageAsync(popupPage);
                    DisplayAlert("Erro", "Não possui nenhum flerte adicionado ainda.", "Ok");
                });
            }
            PopupNavigation.RemovePageAsync(popupPage);
        }

        /// <summary>
        /// Likes up to the three newest posts of each contact rated 3, checking connectivity first
        /// and showing ConnectionProblemPage when offline.
        /// </summary>
        private async void Like3Photos()
        {
            List<string> listUsersFail = new List<string>();

            if (CrossConnectivity.Current.IsConnected)
            {
                LoadingPage popupPage = new LoadingPage("Curtindo fotos...");
                await PopupNavigation.PushAsync(popupPage);

                // ToList never returns null, so the Count check alone decides whether the
                // no-three-star error is shown.
                List<Favorites> result3Estrelas = result.Where(x => x.Rating == 3).ToList();
                if (result3Estrelas != null && result3Estrelas.Count > 0)
                {
                    for (int i = 0; i < result3Estrelas.Count; i++)
                    {
                        bool likeStatus = false;

                        var query = await _instaApi.GetUserMediaAsync(result3Estrelas[i].Username, PaginationParameters.MaxPagesToLoad(1));
                        if (query.Succeeded)
                        {
                            // likeStatus keeps only the outcome of the last like in this loop:
                            // success, success, failure marks the user as failed, while failure,
                            // failure, success does not; a user with fewer than three posts just
                            // gets fewer likes.
                            foreach (InstaMedia x in query.Value.Take(3))
                            {
                                var likeResult = await _instaApi.LikeMediaAsync(x.InstaIdentifier);
                                likeStatus = likeResult.Succeeded;
                            }
                            if (likeStatus == false)
                            {
                                listUsersFail.Add(result3Estrelas[i].Username.ToUpper());
                            }
                        }
                        else
                        {
                            listUsersFail.Add(result3Estrelas[i].Username.ToUpper());
                        }
                    }
                    // The loading popup is closed together with the result alert.
                    if (listUsersFail.Count > 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            PopupNavigation.RemovePageAsync(popupPage);
                            DisplayAlert("Sucesso", "Fotos curtidas com sucesso. Porém o(s) usuário(s) " + string.Join(", ", listUsersFail) + " é/são PRIVADO(S) e não é possível curtir. Os demais foram curtidos com sucesso.", "Ok");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            PopupNavigation.RemovePageAsync(popupPage);
                            DisplayAlert("Sucesso", "Fotos curtidas com sucesso", "Ok");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PopupNavigation.RemovePageAsync(popupPage);
                        DisplayAlert("Erro", "Não possui nenhum flerte com 3 estrelas adicionado ainda.", "Ok");
                    });
                }
            }
            else
            {
                // Not awaited, so the method returns while the popup is still being pushed.
                PopupNavigation.PushAsync(new ConnectionProblemPage());
            }
        }

        /// <summary>
        /// Opens the comment popup with all contacts and the API, then waits until it disappears;
        /// nothing follows the wait, so the method simply ends when the popup closes.
        /// </summary>
        private async void CommentPhoto()
        {
            if (result != null)
            {
                // AutoReset handle set by the popup's Disappearing event; waiting on it inside
                // Task.Run keeps the UI thread free, which the popup needs in order to run and
                // close.
                var waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
                ComentarioInstaPage comentarioInstaPage = new ComentarioInstaPage(result, _instaApi);
                comentarioInstaPage.Disappearing += (sender2, e2) => waitHandle.Set();

                await PopupNavigation.PushAsync(comentarioInstaPage);
                await Task.Run(() => waitHandle.WaitOne());
                waitHandle.Dispose();
            }
        }
        /// <summary>
        /// Same flow as CommentPhoto, using the popup that both likes and comments.
        /// </summary>
        private async void LikeCommentPhoto()
        {
            if (result != null)
            {
                var waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
                LikeComentarioInsta likeComentarioInsta = new LikeComentarioInsta(result, _instaApi);
                likeComentarioInsta.Disappearing += (sender2, e2) => waitHandle.Set();

                await PopupNavigation.PushAsync(likeComentarioInsta);
                await Task.Run(() => waitHandle.WaitOne());
                waitHandle.Dispose();
            }
        }
    }
}
