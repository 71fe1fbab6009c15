/*
 * Loads people who posted at places near the phone and lets the user act on them. OnAppearing
 * checks location permission and, on the first appearance with an API, calls
 * ObterLocal_EnviarDados, which gets coordinates, tags the device with OneSignal, searches nearby
 * locations and fills the list from the first one's feed. Pulling to refresh runs RefreshList,
 * which walks the remaining locations one per pull using the shared index contador. Tapping a
 * row's selection icon adds or removes that user in listaSelecionados, and the floating button
 * likes the first returned media of every user in that list. Most actions fall back to a login
 * prompt when the API is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.ComponentModel;
using FFImageLoading.Forms;
using InstaSharper.API;
using InstaSharper.API.Builder;
using InstaSharper.Classes;
using Zalsatra.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InstaSharper.Classes.Models;
using Rg.Plugins.Popup.Services;
using Com.OneSignal;
using Zalsatra.Helpers;
using Plugin.Connectivity;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using InstaUser = Zalsatra.Models.InstaUser;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonsNearPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Stores the API in a static field, so every instance of this page uses the API passed to
        /// the most recently constructed one.
        /// </summary>
        public PersonsNearPage(IInstaApi instaApi)
        {
            InitializeComponent();

            _instaApi = instaApi;

            // The pull-to-refresh header stays hidden until a list has been loaded.
            stackPuxe.IsVisible = false;

            // Arms the one-time load in OnAppearing; since the flag is static, building a new page
            // re-arms it for all instances.
            first = true;

            // XAML bindings such as IsVisible on the outer Grid resolve against the page itself.
            BindingContext = this;

            // Pull-to-refresh fires RefreshList, which loads the next nearby location instead of
            // reloading the current one.
            listView.RefreshCommand = new Command(() => {
                RefreshList();
            });
        }

        /// <summary>
        /// Stays true until an appearance with location permission and an API has started a load;
        /// shared across instances.
        /// </summary>
        public static bool first;

        /// <summary>
        /// Index into LocationIDs of the next location RefreshList will load; it starts at 1
        /// because index 0 is consumed by ObterLocal_EnviarDados, and goes back to 1 when the
        /// location is searched again.
        /// </summary>
        int contador = 1;

        /// <summary>
        /// Last coordinates from GetLocation; null until a lookup succeeds, and RefreshList uses
        /// that to decide whether a fresh location search is needed.
        /// </summary>
        Position coordenates;

        /// <summary>
        /// Nearby locations returned by SearchLocation, in the order the API returned them.
        /// </summary>
        InstaLocationShortList LocationIDs;

        static IInstaApi _instaApi = null;

        /// <summary>
        /// Upper-cased user names whose like did not succeed in the last run of
        /// btnCurtir_LikeSelected; cleared at the start of each run.
        /// </summary>
        List<string> listUsersFail = new List<string>();

        /// <summary>
        /// Users toggled on via the selection icon; it is never cleared on refresh, so picks from
        /// earlier locations stay in it.
        /// </summary>
        List<InstaUser> listaSelecionados = new List<InstaUser>();

        /// <summary>
        /// Media result of the last user processed in the like loop.
        /// </summary>
        public IResult<InstaMediaList> usersMedia;

        PermissionStatus locationStatus;

        protected override async void OnAppearing()
        {
            BindingContext = this;

            // Asks for location only when not already granted; if the request result lacks the
            // Location key, status keeps its earlier non-granted value and the error below is
            // shown.
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (status != PermissionStatus.Granted){

              if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location)){
                await DisplayAlert("Precisamos de sua localização", "Permitir acesso ao GPS", "OK");
              }

              var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);

              if (results.ContainsKey(Permission.Location)){
                status = results[Permission.Location];
              }
            }
            if (status == PermissionStatus.Granted){

                // Loads only while the flag is armed, so returning to the page from a profile or
                // favourite does not search again.
                if (first && _instaApi != null)
                {
                    this.listView.ItemsSource = null;

                    ObterLocal_EnviarDados();

                    first = false;
                }
                else if(_instaApi == null)
                {
                    // As in RefreshList and the toolbar handler, "Sim" opens the login popup.
                    if (await DisplayAlert("Erro",
                                  "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?",
                                 "Sim",
                                  "Não"))
                        await PopupNavigation.Instance.PushAsync(new LoginInstaPage());
                }
            }else{
              await DisplayAlert("Erro", "Localização não permitida", "OK");
              // Returns before base.OnAppearing when permission is refused.
              return;
            }
            base.OnAppearing();
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Clears any row highlight so a tap on the avatar or name does not also leave the row
            // selected.
            listView.SelectedItem = null;

            var grid = sender as Grid;

            if (grid != null)
            {
                var item = grid.BindingContext;

                // The tapped Grid inherits the row's BindingContext, so it carries the InstaUser
                // of that cell.
                if(item is InstaUser)
                {
                    InstaUser instaUser = (grid.BindingContext as InstaUser);

                    if (instaUser != null)
                    {
                        try
                        {
                            listView.SelectedItem = null;

                            // Tries the native app link first; if building or opening the URI
                            // throws, the catch opens the profile in WVInstaPage instead.
                            Device.OpenUri(new Uri("instagram://user?username=" + instaUser.UserName ?? ""));
                        }
                        catch (Exception ex)
                        {
                            Navigation.PushAsync(new WVInstaPage(instaUser.UserName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flips the tapped user's IsSelected, which is bound through ImageSelectionConverter to
        /// the selection icon, and keeps listaSelecionados in step with the flag.
        /// </summary>
        void TapGestureRecognizer_Tapped_1(object sender, System.EventArgs e)
        {
            listView.SelectedItem = null;

            var grid = sender as Grid;

            if (grid != null)
            {
                var item = grid.BindingContext;

                if(item is InstaUser)
                {
                    InstaUser instaUser = (grid.BindingContext as InstaUser);

                    // Example: a user with IsSelected false becomes true and is added; a second
                    // tap sets it false and removes the same object.
                    instaUser.IsSelected = !instaUser.IsSelected;

                    if (instaUser.IsSelected == true)
                    {
                        listaSelecionados.Add(instaUser);
                    }
                    else
                    {
                        if (instaUser.IsSelected == false)
                        {
                            listaSelecionados.Remove(instaUser);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves to the next nearby location on each pull, until the last one. Without coordinates
        /// or a location list it stops the spinner and starts the full lookup instead, which is not
        /// awaited, so this method returns before that load finishes.
        /// </summary>
        public async void RefreshList()
        {
            if (_instaApi != null)
            {
                if(coordenates == null)
                {
                    listView.IsRefreshing = false;
                    ObterLocal_EnviarDados();
                }
                else
                {
                    // Keeps the spinner on while the next feed loads; it is turned off only once a
                    // non-empty list is shown.
                    listView.IsRefreshing = true;

                    if (LocationIDs == null)
                    {
                        listView.IsRefreshing = false;
                        ObterLocal_EnviarDados();
                    }
                    else if (contador >= LocationIDs.Count)
                    {
                        // Every nearby location has been shown: the list stays as it is.
                        listView.IsRefreshing = false;
                    }
                    else
                    {
                        // Reads up to two pages of the location feed at index contador and maps
                        // each post's author to an InstaUser; a feed that can't be read counts as
                        // empty. Grouping by Pk keeps one entry per author, the first in feed
                        // order: posts by Pk 5, 7, 5 give users 5 and 7.
                        List<InstaUser> listUser = ((await _instaApi.GetLocationFeed(long.Parse(LocationIDs[contador].ExternalId),
                  PaginationParameters.MaxPagesToLoad(2))).Value?.Medias ?? new InstaMediaList())
                          .Select(media => new InstaUser
                          {
                              FullName = media.User.FullName,
                              Pk = media.User.Pk,
                              ProfilePicture = media.User.ProfilePicture,
                              UserName = media.User.UserName,
                              ProfilePictureId = media.User.ProfilePictureId
                          })
                          .GroupBy(user => user.Pk)
                          .Select(group => group.FirstOrDefault())
                          .ToList();

                        // Advances whether or not the feed had users, so an empty location is
                        // skipped next time.
                        contador++;

                        stackPuxe.IsVisible = true;

                        if (listUser.Count > 0)
                        {
                            // Replaces the whole list; users from the previous location are not
                            // kept in the view.
                            this.listView.ItemsSource = listUser;

                            listView.BindingContext = listUser;

                            listView.IsRefreshing = false;
                        }
                        else
                        {
                            // An empty location makes the method call itself, which reads the
                            // following index; the spinner stays on until some location yields
                            // users.
                            this.RefreshList();
                        }
                    }
                }
            }
            else
            {
                // Stops the spinner the pull started before showing the login prompt.
                listView.IsRefreshing = false;

                var result = await DisplayAlert("Erro",
                                    "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?",
                                   "Sim",
                                   "Não");
                if (result)
                {
                    await PopupNavigation.Instance.PushAsync(new LoginInstaPage());
                }
            }
        }

        /// <summary>
        /// Full lookup: checks connectivity and permission, asks the user to accept the wait, shows
        /// a loading popup, gets coordinates and an address, tags the device, searches nearby
        /// locations and shows the authors from the first one.
        /// </summary>
        async void ObterLocal_EnviarDados()
           {
               // Without a connection nothing is requested and a ConnectionProblemPage popup is
               // shown instead.
               if (CrossConnectivity.Current.IsConnected)
               {
                   var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                   if (status != PermissionStatus.Granted)
                   {
                     if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                     {
                       await DisplayAlert("Precisamos de sua localização", "Permitir acesso ao GPS", "OK");
                     }

                     var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);

                     if (results.ContainsKey(Permission.Location))
                     {
                       status = results[Permission.Location];
                     }
                   }

                   if (status == PermissionStatus.Granted)
                   {
                     // Cancelling the notice ends the method before any popup or location request.
                     if (await DisplayAlert("Aviso", "Pode ser que demore um pouco...", "Continuar", "Cancelar"))
                     {
                       var popupPage = new LoadingPage("Localizando...");

                       await PopupNavigation.PushAsync(popupPage);

                       GetLocation GetLocation = new GetLocation();
                       // A null result means no position was obtained; the error alert is posted
                       // to the main thread.
                       coordenates = await GetLocation.GetCoordenates();

                       if (coordenates == null)
                       {
                         await PopupNavigation.RemovePageAsync(popupPage);

                         Device.BeginInvokeOnMainThread(() =>
                         {
                           DisplayAlert("Erro", "Não foi possível obter sua localização.", "Ok");
                         });
                         return;
                       }
                       else
                       {
                         var address = await GetLocation.GetAddressName(coordenates);

                         // The coordinate is printed in the current culture and commas are swapped
                         // for dots, so a culture that gives "12,5" yields "12.5", which the
                         // invariant parse below reads as 12.5.
                         var lat = coordenates.Latitude.ToString().Replace(",", ".");
                         var lon = coordenates.Longitude.ToString().Replace(",", ".");

                         // The device's latitude, longitude and city are sent as OneSignal tags
                         // before the nearby search.
                         OneSignal.Current.SendTag("Latitude", lat);
                         OneSignal.Current.SendTag("Longitude", lon);
                         OneSignal.Current.PromptLocation();
                         OneSignal.Current.SendTag("Cidade", address.Locality);

                         // The parse results are ignored; a failed parse leaves the value at 0.
                         double.TryParse(lat, NumberStyles.Any, CultureInfo.InvariantCulture, out double latitude);
                         double.TryParse(lon, NumberStyles.Any, CultureInfo.InvariantCulture, out double longitude);

                         // Searches locations around the parsed coordinates with an empty query;
                         // when none come back the popup is removed and the shown list is left as
                         // it was.
                         LocationIDs = (await _instaApi.SearchLocation(latitude, longitude, string.Empty)).Value;
                         contador = 1;
                         if (LocationIDs == null || LocationIDs.Count == 0)
                         {
                           await PopupNavigation.RemovePageAsync(popupPage);

                           return;
                         }

                         // Same mapping and de-duplication by Pk as in RefreshList, but for the
                         // first location, which is why contador starts at 1.
                         List<InstaUser> listUser = ((await _instaApi.GetLocationFeed(long.Parse(LocationIDs.FirstOrDefault().ExternalId),
                                    PaginationParameters.MaxPagesToLoad(2))).Value?.Medias ?? new InstaMediaList())
                                    .Select(media => new InstaUser
                                    {
                                      FullName = media.User.FullName,
                                      Pk = media.User.Pk,
                                      ProfilePicture = media.User.ProfilePicture,
                                      UserName = media.User.UserName,
                                      ProfilePictureId = media.User.ProfilePictureId
                                    })
                                    .GroupBy(user => user.Pk)
                                    .Select(group => group.FirstOrDefault())
                                    .ToList();

                         if (listUser.Count > 0)
                         {
                           this.listView.ItemsSource = listUser;

                           listView.BindingContext = listUser;


                           // Reveals the pull header only once a list is shown.
                           stackPuxe.IsVisible = true;
                         }
                         else
                         {
                           // An empty first location hands over to RefreshList, which tries the
                           // location at contador.
                           this.RefreshList();
                         }
                       }

                       // Removes the loading popup once the list is shown; the not-found coordinate
                       // path has already removed it.
                       await PopupNavigation.RemovePageAsync(popupPage);
                     }
                     else
                     {
                       return;
                     }
                   }else{
                     await DisplayAlert("Erro", "Localização não permitida", "OK"); return;
                   }
               }
               else
               {
                 var popupConnection = new ConnectionProblemPage();

                 await PopupNavigation.PushAsync(popupConnection);
               }
           }

           /// <summary>
           /// Likes one media item for each user in listaSelecionados, one user at a time, and
           /// reports which ones failed. The selection itself is not changed, so the same users are
           /// processed again on the next press.
           /// </summary>
           async void btnCurtir_LikeSelected(object sender, EventArgs e)
           {
               if (_instaApi != null)
               {
                bool likeStatus = false;
                if (CrossConnectivity.Current.IsConnected)
                {
                    var popupPage = new LoadingPage("Curtindo fotos...");

                    await PopupNavigation.PushAsync(popupPage);
                    if (listaSelecionados != null)
                    {
                        if (listaSelecionados.Count > 0)
                        {
                            // Starts a fresh failure list so names from an earlier press are not
                            // reported again.
                            listUsersFail.Clear();

                            for (int i = 0; i < listaSelecionados.Count; i++)
                            {
                                var userName = listaSelecionados[i].UserName;

                                // Reset per user so a success for the previous user cannot hide a
                                // failure for this one.
                                likeStatus = false;

                                // Fetches one page of the user's media and likes only the first
                                // item returned; a failed fetch or an empty page leaves likeStatus
                                // false.
                                usersMedia = (await _instaApi.GetUserMediaAsync(userName, PaginationParameters.MaxPagesToLoad(1)));

                                if (usersMedia.Succeeded)
                                {
                                    foreach (var instaMedia in usersMedia.Value.Take(1))
                                    {
                                        likeStatus = (await _instaApi.LikeMediaAsync(instaMedia.InstaIdentifier)).Succeeded;
                                    }
                                }
                                if (!likeStatus)
                                {
                                    // Any user without a successful like is listed, whatever the
                                    // reason; the message below labels them all as private.
                                    listUsersFail.Add(listaSelecionados[i].UserName.ToUpper());
                                }
                            }

                            if (listUsersFail.Count > 0)
                            {
                                // The popup is removed and the alert shown on the main thread
                                // without awaiting either.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    PopupNavigation.RemovePageAsync(popupPage);

                                    DisplayAlert("Sucesso", "Fotos curtidas/comentadas com sucesso. Porém o(s) usuário(s) " + String.Join(", ", listUsersFail) + " é/são PRIVADO(S) e não é possível comentar/curtir. Os demais foram curtidos/comentados com sucesso.", "Ok");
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
                            // An empty selection still shows the loading popup briefly before this
                            // error.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                PopupNavigation.RemovePageAsync(popupPage);

                                DisplayAlert("Erro", "Não possui nenhum usuário selecionado ainda.", "Ok");
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            PopupNavigation.RemovePageAsync(popupPage);

                            DisplayAlert("Erro", "Não possui nenhum usuário selecionado ainda.", "Ok");
                        });
                    }
                }
                else
                {
                    var popupConnection = new ConnectionProblemPage();

                    PopupNavigation.PushAsync(popupConnection);
                }
            }
            else
              {
                   // Without an API none of this page's actions can run, so the user is offered
                   // the login popup.
                   var result = await DisplayAlert("Erro",
                                                   "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?",
                                                  "Sim",
                                                   "Não");
                   if (result)
                   {
                       await PopupNavigation.Instance.PushAsync(new LoginInstaPage());
                   }
               }
           }

        /// <summary>
        /// Builds a Favorites record from the tapped row's user and, after confirmation, opens
        /// FavoritesItemEditPage with it; the record is not stored by this method.
        /// </summary>
        async void Image_OnTapped(object sender, System.EventArgs e)
        {
            listView.SelectedItem = null;

            var favorite = new Favorites();
            var grid = sender as Grid;

            if (grid != null)
            {
                var item = grid.BindingContext;

                if (item is InstaUser)
                {
                    InstaUser instaUser = grid.BindingContext as InstaUser;

                    // Pk is numeric and is stored as text in IdInsta.
                    favorite.IdInsta = instaUser.Pk.ToString();
                    favorite.ProfilePicture = instaUser.ProfilePicture;
                    favorite.FullName = instaUser.FullName;
                    favorite.Username = instaUser.UserName;
                    // The inclusion time is kept as day-first text in the device's local time.
                    favorite.DtInclusao = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

                    var answer = await Application.Current.MainPage.DisplayAlert("Adicionar favorito", "Deseja adicionar o usuario @"+favorite.Username+" a seus flertes?", "Sim", "Não");

                    if (answer)
                    {
                        try
                        {
                            // Any exception from opening the edit page is swallowed, so the tap
                            // then does nothing visible.
                            await Navigation.PushAsync(new FavoritesItemEditPage(_instaApi, favorite));
                        }
                        catch(Exception ex)
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// A tap elsewhere in the row opens the profile the same way as
        /// TapGestureRecognizer_Tapped.
        /// </summary>
        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises ItemSelected again with a null item, which the null
            // check below ignores; it also lets the same row be tapped twice in a row.
            listView.SelectedItem = null;

            InstaUser instaUser = e.SelectedItem as InstaUser;

            if (instaUser != null)
            {
                try
                {
                    listView.SelectedItem = null;

                    Device.OpenUri(new Uri("instagram://user?username=" + instaUser.UserName ?? ""));
                }
                catch(Exception ex)
                {
                    Navigation.PushAsync(new WVInstaPage(instaUser.UserName));
                }
            }
        }

        /// <summary>
        /// When an API is present, the location toolbar button always runs a fresh location search,
        /// replacing LocationIDs and the shown list.
        /// </summary>
        async void toolbarItemLocation_Clicked(object sender, EventArgs e)
               {
                   if (_instaApi != null)
                   {
                   ObterLocal_EnviarDados();
               }
               else
                   {
                       var result = await DisplayAlert("Erro",
                                                       "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?",
                                                      "Sim",
                                                       "Não");
                       if (result)
                       {
                           await PopupNavigation.Instance.PushAsync(new LoginInstaPage());
                       }
                   }
               }
    }
}
