/*
 * Runs a page in one of two modes, picked by the constructor flag. In search mode the user finds
 * an Instagram account in the following list (cached or freshly loaded), types a username, or
 * loads the phone contacts. In profile mode the page shows one saved Favorites record and acts on
 * it. The following list and the contacts are kept as JSON strings in
 * Application.Current.Properties under "Seguidores" and "Contatos", so later visits skip the
 * network or contact read. Accounts chosen in search mode go on to FavoritesItemEditPage for
 * saving, while profile mode takes its record from BindingContext in OnAppearing.
 */
using Zalsatra.Models;
using Zalsatra.Services;
using InstaSharper.API;
using InstaSharper.Classes;
using InstaSharper.Classes.Models;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesItemPage : ContentPage
    {
        /// <summary>
        /// Static, so every instance of this page shares the API handle last passed to any
        /// constructor; null means no Instagram session.
        /// </summary>
        private static IInstaApi _instaApi;
        /// <summary>
        /// True selects profile mode and false selects search mode; OnSearchClicked does nothing
        /// unless it is false.
        /// </summary>
        public bool isvisible;
        /// <summary>
        /// Record the profile buttons act on; OnAppearing sets it from BindingContext, and
        /// OnSearchClicked replaces it with a fresh one before a lookup.
        /// </summary>
        public Favorites favorite;
        /// <summary>
        /// Contacts read from the "Contatos" cache in OnAppearing or built in btnContatos_Clicked;
        /// once non-null, the contacts button reuses it without touching the phone again.
        /// </summary>
        public List<Favorites> listaContatos;
        /// <summary>
        /// Unfiltered following list behind listView, kept whole so OnTextChanged can filter it
        /// again from scratch on every keystroke.
        /// </summary>
        InstaUserShortList listaSeguidores;
        /// <summary>
        /// Limits OnEditClicked to one pushed edit page per appearance; OnAppearing sets it back to
        /// true.
        /// </summary>
        private bool firstEditPage = true;

        public FavoritesItemPage(IInstaApi instaApi, bool isvisible)
        {
            InitializeComponent();
            _instaApi = instaApi;
            this.isvisible = isvisible;
            // OnEditClicked is also attached in the XAML, so one tap runs it twice; firstEditPage
            // makes the second run do nothing.
            btnEdit.Clicked += OnEditClicked;

            // favorite is still null at this point, so the record to show has to come from a
            // BindingContext set later, which OnAppearing reads.
            BindingContext = favorite;

            if (isvisible)
            {
                stackID.IsVisible = false;
                stackperfil.IsVisible = true;
                Title = "Dados flerte";
                btnEdit.IsVisible = true;
            }
            else
            {
                stackID.IsVisible = true;
                stackperfil.IsVisible = false;
                Title = "Buscar flertes";
                btnEdit.IsVisible = false;

                // "Seguidores" holds the following list as JSON from an earlier GetFollowing; null
                // here means it has never been cached.
                string seguidores = null;
                if (Application.Current.Properties.ContainsKey("Seguidores"))
                {
                    seguidores = Convert.ToString(Application.Current.Properties["Seguidores"]);
                }

                // Three cases: a session with no cache loads the list in the background, a session
                // with a cache reuses it, and no session hides the list so only the username and
                // contacts options remain.
                if (_instaApi != null && seguidores == null)
                {
                    // Runs off the UI thread so the constructor returns at once; GetFollowing
                    // moves its UI work back with BeginInvokeOnMainThread.
                    Task.Run(async () =>
                    {
                        await GetFollowing();
                    });
                    stackOu.IsVisible = true;
                    listView.IsVisible = true;
                }
                else if (_instaApi != null && seguidores != null)
                {
                    // Rebuilds the same list GetFollowing stored, so the list shows without any
                    // network call.
                    listaSeguidores = JsonConvert.DeserializeObject<InstaUserShortList>(seguidores);

                    listView.ItemsSource = listaSeguidores;

                    stackOu.IsVisible = true;
                    listView.IsVisible = true;
                }
                else
                {
                    stackOu.IsVisible = false;
                    listView.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Shows a loading popup, loads up to 20 pages of the accounts followed by the saved
        /// "Usuario", binds them to listView and rewrites the "Seguidores" cache. It is called from
        /// the constructor's background task and from the toolbar refresh.
        /// </summary>
        public async Task GetFollowing()
        {
            var popupPage = new LoadingPage("Carregando seguidores...");
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.PushAsync(popupPage, true);
            });

            string usuario = null;
            // Check if my key exists in the dictionary
            if (Application.Current.Properties.ContainsKey("Usuario"))
            {
                usuario = Application.Current.Properties["Usuario"].ToString();
            }
            else
            {
                // Without a saved "Usuario" there is no account to query, so nothing is loaded or
                // cached.
                Device.BeginInvokeOnMainThread(async () => await PopupNavigation.RemovePageAsync(popupPage, true));
                return;
            }
            // Retreiving IResult<InstaUserShortList> here, which will contain follower list and Pagination helper
            listaSeguidores = (await _instaApi.GetUserFollowingAsync(usuario, PaginationParameters.MaxPagesToLoad(20), "")).Value;
            // A failed or empty result leaves both listView and the existing cache as they were;
            // the popup is removed and the alert shown on the main thread.
            if (listaSeguidores == null)
            {
                Device.BeginInvokeOnMainThread(async () => { await PopupNavigation.RemovePageAsync(popupPage, true); await DisplayAlert("Erro", "Desculpe, tente novamente", "Ok"); });
                return;
            }
            if (listaSeguidores.Count <= 0)
            {
                Device.BeginInvokeOnMainThread(async () => { await PopupNavigation.RemovePageAsync(popupPage, true); await DisplayAlert("Ops", "Você não está seguindo ninguém", "Ok"); });
                return;
            }
            else
            {
                // Binding and popup removal go through the main thread because this method can run
                // on a Task.Run thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    listView.ItemsSource = listaSeguidores;
                    await PopupNavigation.RemovePageAsync(popupPage, true);
                });
                var seguidoresJson = JsonConvert.SerializeObject(listaSeguidores);
                // The old value is removed and saved before the new JSON is set and saved, so the
                // stored key ends holding only the latest list.
                Application.Current.Properties.Remove("Seguidores");
                await Application.Current.SavePropertiesAsync();
                Application.Current.Properties["Seguidores"] = seguidoresJson;
                await Application.Current.SavePropertiesAsync();
            }
        }

        /// <summary>
        /// Asks for contacts permission, loads any cached contacts, then takes the shown record
        /// from BindingContext and copies its fields into the named controls.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Contacts);
            if (status != PermissionStatus.Granted)
            {
                // The answer is not used here; btnContatos_Clicked checks the status again before
                // reading contacts.
                var results =
                    await CrossPermissions.Current.RequestPermissionsAsync(Permission.Contacts);
                var result = results[Permission.Contacts];
            }

            string contactsSerialized = null;
            if (Application.Current.Properties.ContainsKey("Contatos"))
            {
                contactsSerialized = Convert.ToString(Application.Current.Properties["Contatos"]);
            }

            if (contactsSerialized != null)
            {
                listaContatos = JsonConvert.DeserializeObject<List<Favorites>>(contactsSerialized);
            }

            // Reset on each appearance so that after returning from the edit page the edit button
            // works once more.
            firstEditPage = true;
            favorite = (Favorites)BindingContext;
            BindingContext = favorite;

            // Copies the fields into the controls directly, on the main thread, in addition to the
            // XAML bindings.
            Device.BeginInvokeOnMainThread(() => {
                observations.Text = favorite.Observations;
                gridProfilePic.IsVisible = favorite.HasInstagram;
                entryUsername.Text = favorite.Username;
                circleImage.Source = favorite.ProfilePicture;
            });
        }

        async void OnListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as InstaUserShort;
            if (item != null)
            {
                try
                {
                    // Clearing the selection first lets the same row be tapped again later.
                    listView.SelectedItem = null;
                    Device.OpenUri(new Uri("instagram://user?username=" + item.UserName ?? ""));
                }
                catch (Exception ex)
                {
                    await Navigation.PushAsync(new WVInstaPage(item.UserName));
                }
            }
        }

        /// <summary>
        /// Handles the add icon in a list row, whose CommandParameter is that row's InstaUserShort,
        /// and turns the account into a new Favorites.
        /// </summary>
        async void Image_OnTapped(object sender, EventArgs e)
        {
            var favorite = new Favorites();
            var item = ((TappedEventArgs)e).Parameter as InstaUserShort;
            if (item != null)
            {
                favorite.IdInsta = item.Pk.ToString();
                favorite.ProfilePicture = item.ProfilePicture;
                favorite.FullName = item.FullName;
                favorite.Username = item.UserName;
                // DtInclusao is stored as text in day/month/year order with a 24-hour clock.
                favorite.DtInclusao = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

                // The confirmation comes before the duplicate check; an existing username shows
                // the error only if the user confirmed, and only a new, confirmed user opens
                // FavoritesItemEditPage.
                var alertResult = await Application.Current.MainPage.DisplayAlert("Adicionar flerte",
                    "Deseja adicionar o usuario @" + favorite.Username + " a seus favoritos?", "Sim", "Não");
                var exists = await App.Database.GetItemAsyncByUsername(favorite.Username);
                if (!exists)
                {
                    if (alertResult)
                    {
                        await Navigation.PushAsync(new FavoritesItemEditPage(_instaApi, favorite));
                    }
                }
                else if (alertResult)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Erro usuário", "Usuário já existe no Banco de Dados", "Ok");
                    });
                }
            }
            listView.SelectedItem = null;
        }

        /// <summary>
        /// Looks up a typed username on Instagram and, if it is not already saved, fills a new
        /// Favorites and opens FavoritesItemEditPage. Each failure path (empty text, duplicate, no
        /// session, lookup error) ends in an alert instead.
        /// </summary>
        private async void OnSearchClicked(object sender, EventArgs e)
        {
            var username = "";

            favorite = new Favorites();
            username = entryusername.Text;

            var popupPage = new LoadingPage("Localizando...");
            if (!isvisible)
            { 
                if (!string.IsNullOrEmpty(username))
                {
                    var exists = await App.Database.GetItemAsyncByUsername(username);
                    if (!exists)
                    {
                        if (_instaApi != null)
                        {
                            await PopupNavigation.PushAsync(popupPage, true);
                            try
                            {
                                // If the lookup comes back with a null Value, reading Pk throws
                                // and the catch shows the error alert.
                                var userResult = await _instaApi.GetUserAsync(username);
                                var id = userResult.Value.Pk.ToString();
                                var userpicture = userResult.Value.ProfilePicture;
                                var userComplete = userResult.Value.FullName;
                                // The username returned by Instagram replaces the typed text, so
                                // the saved spelling matches the account.
                                username = userResult.Value.UserName;
                                // Copies whatever value the rating control in the hidden profile
                                // stack currently holds.
                                favorite.Rating = rating.Value;
                                favorite.IdInsta = id;
                                favorite.ProfilePicture = userpicture;
                                favorite.FullName = userComplete;
                                favorite.Username = username;
                                favorite.DtInclusao = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

                                // The popup is removed only after the edit page is pushed.
                                await Navigation.PushAsync(new FavoritesItemEditPage(_instaApi, favorite)); 

                                await PopupNavigation.RemovePageAsync(popupPage, true);
                            }
                            catch (Exception ex)
                            {
                                await PopupNavigation.RemovePageAsync(popupPage, true);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Erro", "Erro ao salvar usuário. Tente novamente.", "Ok");
                                });
                            }
                        }
                        else
                        {
                            if (await DisplayAlert("Erro", "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?", "Sim", "Não"))
                            {
                                await PopupNavigation.Instance.PushAsync(new LoginInstaPage(), true);
                            }
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Erro usuário", "Usuário já existe no Banco de Dados", "Ok");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Erro usuário", "Digite o nome de usuário", "Ok");
                    });
                }
            }
        }

        /// <summary>
        /// Deletes the current favorite from App.Database and goes back; any exception is shown
        /// with its message and the page stays open.
        /// </summary>
        private async void OnDeleteClicked(object sender, EventArgs e)
        {
            try
            {
                await App.Database.DeleteItemAsync(favorite);
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro ao Deletar", "Erro: " + ex.Message ?? "", "Ok");
            }
            
        }

        private async void OnEditClicked(object sender, EventArgs e)
        {
            if (firstEditPage)
            {
                firstEditPage = false;
                await Navigation.PushAsync(new FavoritesItemEditPage(_instaApi, favorite));
            }
        }

        /// <summary>
        /// Fetches one page of the saved username's media and likes only its first item. The
        /// loading popup is pushed and removed without awaiting. Without a session it offers the
        /// login, and a failed fetch is reported as an error.
        /// </summary>
        private async void curtir1foto(object sender, EventArgs e)
        {
            if (!await LoggedIn()) return;
            var popupPage = new LoadingPage("Curtindo fotos...");
            PopupNavigation.PushAsync(popupPage, true);

            // Get last of user (Y)
            var mediaList = await _instaApi.GetUserMediaAsync(favorite.Username, PaginationParameters.MaxPagesToLoad(1));
            // Like them
            if (mediaList.Succeeded)
            {
                // count starts at 1 and is checked right after the first like, so the loop always
                // breaks after one item.
                var count = 1;
                foreach (var media in mediaList.Value)
                {
                    await _instaApi.LikeMediaAsync(media.InstaIdentifier);
                    if (count == 1)
                    {
                        break;
                    }
                    count++;
                }
            }

            PopupNavigation.RemovePageAsync(popupPage, true);
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(mediaList.Succeeded ? "Foto curtida" : "Erro", mediaList.Succeeded ? "Ultima foto curtida com sucesso" : "Desculpe, tente novamente", "Ok");
            });
        }

        /// <summary>
        /// True with a session; without one it offers the login popup, as the other handlers do.
        /// </summary>
        async Task<bool> LoggedIn()
        {
            if (_instaApi != null) return true;
            if (await DisplayAlert("Erro", "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?", "Sim", "Não"))
                await PopupNavigation.Instance.PushAsync(new LoginInstaPage(), true);
            return false;
        }

        private async void curtir3fotos(object sender, EventArgs e)
        {
            if (!await LoggedIn()) return;
            var popupPage = new LoadingPage("Curtindo fotos...");
            PopupNavigation.PushAsync(popupPage, true);

            // Get last of user (Y)
            var mediaList = await _instaApi.GetUserMediaAsync(favorite.Username, PaginationParameters.MaxPagesToLoad(1));
            // Like them
            if (mediaList.Succeeded)
            {
                // Trace: count 1 likes the first item, then count 2 the second, then count 3 the
                // third and breaks; with fewer than three items the loop simply ends.
                var count = 1;
                foreach (var media in mediaList.Value)
                {
                    await _instaApi.LikeMediaAsync(media.InstaIdentifier);
                    if (count == 3)
                    {
                        break;
                    }
                    count++;
                }
            }

            PopupNavigation.RemovePageAsync(popupPage, true);
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(mediaList.Succeeded ? "Fotos curtidas" : "Erro", mediaList.Succeeded ? "Ultimas 3 fotos curtidas com sucesso" : "Desculpe, tente novamente", "Ok");
            });
        }

        /// <summary>
        /// Opens ContatosPage with the phone contacts, reusing listaContatos when present.
        /// Otherwise it checks permission, reads every contact through IUserContactsService, keeps
        /// those with a number sorted by name, and caches them.
        /// </summary>
        async void btnContatos_Clicked(System.Object sender, System.EventArgs e)
        {
            if (listaContatos != null)
            {
                await Navigation.PushAsync(new ContatosPage(_instaApi, listaContatos, null));
                return;
            }
            // On denial the method stops with an alert before any contact is read.
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Contacts);
            if (status != PermissionStatus.Granted)
            {
                var results = 
                    await CrossPermissions.Current.RequestPermissionsAsync(Permission.Contacts);
                var result = results[Permission.Contacts];
                if (result != PermissionStatus.Granted)
                {
                    await DisplayAlert("Erro", "Permissão para acessar sua agenda não concedida.", "Ok");
                    return;
                }
            }

            if (await DisplayAlert("Aviso", "Isso pode demorar um pouco...", "Continuar", "Cancelar"))
            {
                var popupPage = new LoadingPage("Carregando contatos...");
                await PopupNavigation.PushAsync(popupPage, true);

                List<PhoneContact> listaContactsPhone = null;
                try
                {
                    listaContactsPhone = (await DependencyService.Get<IUserContactsService>().GetAllContacts()).ToList();
                }
                catch (Exception)
                {
                    // Nothing is cached, so the next tap reads the phone again.
                    await PopupNavigation.RemovePageAsync(popupPage, true);
                    await DisplayAlert("Erro", "Desculpe, tente novamente", "Ok");
                    return;
                }

                // Every contact gets the same local placeholder image in place of a profile
                // picture.
                var offlineimage = "offlineimage.png";
                // On iOS the number arrives as longer text, so betweenStrings keeps only the part
                // between "stringValue=" and the next comma; on other platforms it is used as is.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    listaContatos = listaContactsPhone.Where(x => !string.IsNullOrEmpty(x.Number))
                        .Select(x => new Favorites
                        {
                            FullName = x.Name,
                            Number = betweenStrings(x.Number, "stringValue=", ","),
                            ProfilePicture = offlineimage,
                        }).OrderBy(x => x.FullName).ToList();
                }
                else
                {
                    listaContatos = listaContactsPhone.Where(x => !string.IsNullOrEmpty(x.Number))
                        .Select(x => new Favorites
                        {
                            FullName = x.Name,
                            Number = x.Number,
                            ProfilePicture = offlineimage,
                        }).OrderBy(x => x.FullName).ToList();
                }

                var contatosJson = JsonConvert.SerializeObject(listaContatos);
                // Reached only when listaContatos was null, meaning no "Contatos" cache was
                // loaded; later taps use the early return above.
                Application.Current.Properties.Add("Contatos", contatosJson);
                await Application.Current.SavePropertiesAsync();

                PopupNavigation.RemovePageAsync(popupPage, true);
                // The popup removal is not awaited before the next page is pushed.
                if (listaContatos.Count > 0)
                {
                    await Navigation.PushAsync(new ContatosPage(_instaApi, listaContatos, null));
                }
                else
                {
                    await DisplayAlert("Ops", "Sem contatos no telefone", "Ok");
                }
            }
        }

        /// <summary>
        /// Returns the text between the first start and the first end after it, or everything after
        /// start when end is empty. Trace: text "a[b]c", start "[", end "]": IndexOf("[") = 1, so
        /// p1 = 2, p2 = 3, and Substring(2, 1) = "b".
        /// </summary>
        public static string betweenStrings(string text, string start, string end)
        {
            int p1 = text.IndexOf(start) + start.Length;
            int p2 = text.IndexOf(end, p1);

            if (end == "") return (text.Substring(p1));
            else return text.Substring(p1, p2 - p1);
        }

        /// <summary>
        /// Opens a WhatsApp send link with the stored number appended as it is; a record without a
        /// number shows an alert instead.
        /// </summary>
        private void btnWhats_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(favorite.Number))
            {
                DisplayAlert("Ops", "Precisa cadastrar o numero desta pessoa.", "Ok");
                return;
            }
            Device.OpenUri(new Uri("https://api.whatsapp.com/send?phone=" + favorite.Number));
        }

        /// <summary>
        /// Loads the following list fresh, without touching the "Seguidores" cache, and opens
        /// MeusSeguidoresPage with it.
        /// </summary>
        private async void btnprocurarInsta_Clicked(object sender, EventArgs e)
        {
            if (_instaApi == null)
            {
                if (await DisplayAlert("Erro", "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?", "Sim", "Não"))
                {
                    await PopupNavigation.Instance.PushAsync(new LoginInstaPage(), true);
                }
                return;
            }
            string usuario = null;
            // Check if my key exists in the dictionary
            if (Application.Current.Properties.ContainsKey("Usuario"))
            {
                usuario = Application.Current.Properties["Usuario"].ToString();
            }
            else
            {
                return;
            }
            // This popup removal is not awaited either, so the result check can run while the
            // popup closes.
            var popupPage = new LoadingPage("Carregando...");
            await PopupNavigation.PushAsync(popupPage, true);
            // Retreiving IResult<InstaUserShortList> here, which will contain follower list and Pagination helper
            var lists = (await _instaApi.GetUserFollowingAsync(usuario, PaginationParameters.MaxPagesToLoad(20), "")).Value;
            PopupNavigation.RemovePageAsync(popupPage, true);
            if (lists == null)
            {
                await DisplayAlert("Erro", "Desculpe, tente novamente", "Ok");
            }
            else if (lists.Count <= 0)
            {
                await DisplayAlert("Ops", "Você não está seguindo ninguém", "Ok");
                return;
            }
            else
            {
                await Navigation.PushAsync(new MeusSeguidoresPage(lists, _instaApi));
            }
        }

        /// <summary>
        /// Toolbar refresh: reloads the following list through GetFollowing even when a cache
        /// exists, replacing both the list and "Seguidores".
        /// </summary>
        private async void toolbarItemRefresh_Clicked(object sender, EventArgs e)
        {
            if (_instaApi != null)
            {
                await GetFollowing();
            }
            else
            {
                if (await DisplayAlert("Erro", "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?", "Sim", "Não"))
                {
                    await PopupNavigation.Instance.PushAsync(new LoginInstaPage(), true);
                    return;
                }
            }
        }

        /// <summary>
        /// Filters listaSeguidores by case-insensitive substring on FullName or UserName, treating
        /// null fields as empty. For example, "ana" matches the full name "Mariana Souza". The
        /// query is lazy, so ListView evaluates it, and the source list is never changed.
        /// </summary>
        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (listaSeguidores == null) return;
            var texto = contatosSearchBar.Text ?? "";
            listView.ItemsSource = listaSeguidores.Where(x => (x.FullName ?? "").ToLower().Contains(texto.ToLower()) || (x.UserName ?? "").ToLower().Contains(texto.ToLower()));
        }
    }
}
