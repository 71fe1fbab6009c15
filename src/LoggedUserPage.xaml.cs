/*
 * Drives the profile screen of the signed-in account. The constructor stores the shared API client
 * and the saved username and wires single taps on five XAML controls, and OnAppearing loads
 * account details once, fills placeholders when there is no client, and reloads the favourites
 * list from the local database. The two like handlers walk that `result` list: for each favourite
 * they fetch one page of media, like the first one or three items, and collect the names whose
 * last like failed. The two ranking handlers fetch two pages of the user's own media once into
 * listRecentMedia, gather commenters or likers other than the user, and group them by Pk. The 30
 * most frequent go to a ranking page. A LoadingPage popup is pushed before network work and
 * removed on the usual paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoggedUserPage : ContentPage
    {
        public int CrushCount = 0;
        /// <summary>
        /// Static, so every instance of this page shares one client, and each constructor call
        /// replaces it. Every handler treats null as "not logged in" and offers the login popup
        /// instead.
        /// </summary>
        private static InstaSharper.API.IInstaApi _instaApi;
        /// <summary>
        /// Stays null when the "Usuario" key is absent. It is both the account looked up in
        /// GetFollow and the name excluded from the rankings.
        /// </summary>
        private string username;
        /// <summary>
        /// Two pages of the user's own media, fetched by whichever ranking handler runs first and
        /// then reused by both for the life of this page instance; a failed fetch is made again.
        /// </summary>
        public InstaSharper.Classes.IResult<InstaSharper.Classes.Models.InstaMediaList> listRecentMedia;
        public InstaSharper.Classes.IResult<InstaSharper.Classes.Models.InstaMediaList> usersMedia;

        /// <summary>
        /// Favourites read from the local database on every OnAppearing. The like handlers iterate
        /// it, and it is null only before the first appearance.
        /// </summary>
        public List<Zalsatra.Models.Favorites> result { get; set; }
        Zalsatra.Services.ApiAzureCall apiAzurecall = new Zalsatra.Services.ApiAzureCall();
        /// <summary>
        /// Used only by GetFollow; the handlers declare their own local LoadingPage with the same
        /// name, which hides this field inside them.
        /// </summary>
        LoadingPage popupPage = new LoadingPage("Atualizando dados...");

        /// <summary>
        /// Cleared at the end of the first OnAppearing whichever branch ran, so account details are
        /// requested at most once per page instance, and only if a client existed on that first
        /// appearance.
        /// </summary>
        public bool first = true;
        private List<ImageComments> ListOfComments = new List<ImageComments>();

        // Pega informações do usuario logado
        Models.InstaSelfUser InstaUser = new Models.InstaSelfUser();

        /// <summary>
        /// Frame and Image expose no Clicked event, so each tappable element gets its own one-tap
        /// recognizer bound to a handler.
        /// </summary>
        public LoggedUserPage(InstaSharper.API.IInstaApi instaApi)
        {
            InitializeComponent();

            // Indexing Properties with a missing key would throw, hence the ContainsKey guard.
            if (Application.Current.Properties.ContainsKey("Usuario"))
            {
                username = Application.Current.Properties["Usuario"].ToString();
            }

            // Written to the static field, so a newer page built with a null client also makes
            // older instances behave as logged out.
            _instaApi = instaApi;

            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            btnComment.GestureRecognizers.Add(tap);
            tap.Tapped += btnComentarios_Clicked;
            
            var tap2 = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            btnLikes.GestureRecognizers.Add(tap2);
            tap2.Tapped += btnLikes_Clicked;
            
            var tap3 = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            circleImage1.GestureRecognizers.Add(tap3);
            tap3.Tapped += AddNewFlerte_Clicked;
            
            var tap4 = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            circleImage2.GestureRecognizers.Add(tap4);
            tap4.Tapped += ChuvaLikes_Clicked;
            
            var tap5 = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            circleImage3.GestureRecognizers.Add(tap5);
            tap5.Tapped += triplelike_Clicked;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Chama quando for a primeira vez

            if (this.first == true && _instaApi != null)
            {
                // GetFollow is async void and not awaited: OnAppearing goes straight on to the
                // database read while the account request is still running.
                GetFollow();
            }

            // With no client, the images point at bundled files and the counts are zero. InstaUser
            // becomes the binding context so the count labels show those zeros.
            if (_instaApi == null)
            {
                InstaUser.followed_by = "0";
                circleImage.Source = "iconZalsatra.png";

                painelPerfil.Source = "SplashImage.png";
                circleImage.BorderColor = Color.White;
                InstaUser.follows = "0";
                InstaUser.mediaCount = 0;

                BindingContext = InstaUser;
            }

            // Refresh da contagem de flertes

            result = App.Database.GetItemsAsync().Result;
            // Count() on the list just reads its Count. `.Result` blocks the UI thread until the
            // database read finishes.
            CrushCount = result.Count();
            // Sets the label text directly, with a suffix: for 4 saved favourites it shows "4
            // flerte(s)".
            lblcountcrush.Text = Convert.ToString(CrushCount) + " flerte(s)";

            this.first = false;

            // Checked on every appearance, after the local refresh, so the count is updated even
            // when offline. The problem popup is pushed without awaiting.
            if (CrossConnectivity.Current.IsConnected == false)
            {
                PopupNavigation.PushAsync(new ConnectionProblemPage());
            }
        }

        /// <summary>
        /// Função para retorno de follow e following do usuario do instagram logado. Neste formato:
        /// <para>Person.follows: Número de usuários que você está seguindo</para>
        /// <para>Person.followed_by: Número de seguidores (número de pessoas seguindo você)</para>
        /// </summary>
        async void GetFollow()
        {
            // Any exception in the lookup or in copying its fields lands in the catch, which
            // closes the loading popup and shows a generic alert.
            try
            { 
                // The popup push is queued on the main thread, so the account request below may
                // start before the popup is visible.
                Device.BeginInvokeOnMainThread(async () => { await PopupNavigation.PushAsync(popupPage); });

                // If the result carries no Value, the property reads below throw a
                // NullReferenceException, which is handled by the catch.
                var follow = await _instaApi.GetUserInfoByUsernameAsync(username);

                InstaUser.followed_by = follow.Value.FollowerCount.ToString();
                InstaUser.id = follow.Value.Pk.ToString();
                InstaUser.follows = follow.Value.FollowingCount.ToString();
                InstaUser.username = username;
                InstaUser.profile_picture = follow.Value.ProfilePicUrl;
                // MediaCount is narrowed to int to fit the model's mediaCount field.
                InstaUser.mediaCount = (int)(follow.Value.MediaCount);
                // Assigning the context after every field is filled makes all bindings on the page
                // read the new values at once.
                BindingContext = InstaUser;

                Device.BeginInvokeOnMainThread(async () => { await PopupNavigation.RemovePageAsync(popupPage); });
            }
            catch (Exception e)
            {
                await PopupNavigation.RemovePageAsync(popupPage);
                await DisplayAlert("Erro", "Erro inesperado. Provavelmente falta de conexão. Tente novamente daqui a uns minutos", "OK");
            }
        }

        /// <summary>
        /// Flow: check the client, then connectivity, then ask for confirmation. Next it shows a
        /// popup and likes the first media item of every saved favourite in turn, and finally
        /// reports failures. Each favourite costs one media request plus at most one like request,
        /// all sequential.
        /// </summary>
        private async void ChuvaLikes_Clicked(object sender, EventArgs e)
        {
            var listUsersFail = new List<string>();

            if (_instaApi != null)
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var answer = await Application.Current.MainPage.DisplayAlert("Aviso", "Deseja realmente curtir a última foto de TODOS os flertes?", "Sim", "Não");
                    if (answer)
                    {
                        var popupPage = new LoadingPage("Curtindo fotos...");
                        await PopupNavigation.PushAsync(popupPage);

                        // result is null only when OnAppearing has not run. An empty list skips
                        // the loop and ends in the plain success message.
                        if (result != null)
                        {
                            for (int i = 0; i < result.Count; i++)
                            {
                                bool likeStatus = false;
                                var username = result[i].Username;

                                // MaxPagesToLoad(1) limits the request to the first page of that
                                // favourite's media.
                                var media = await _instaApi.GetUserMediaAsync(username, InstaSharper.Classes.PaginationParameters.MaxPagesToLoad(1));

                                if (media.Succeeded)
                                {
                                    foreach (var mediaItem in media.Value.Take(1))
                                    {
                                        var likeResult = await _instaApi.LikeMediaAsync(mediaItem.InstaIdentifier);
                                        // For a single item this is exactly that like's outcome.
                                        // When the page has no items the loop never runs,
                                        // likeStatus stays false, and the favourite is listed as
                                        // failed.
                                        likeStatus = likeResult.Succeeded;
                                    }

                                    if (likeStatus == false)
                                    {
                                        // Names are upper-cased only for the alert text; one name
                                        // is added per favourite at most.
                                        listUsersFail.Add(result[i].Username.ToUpper());
                                    }
                                }
                                else
                                {
                                    listUsersFail.Add(result[i].Username.ToUpper());
                                }
                                
                            }

                            if (listUsersFail.Count > 0)
                            {
                                // The popup removal and the alert are queued together on the main
                                // thread, and neither call is awaited.
                                Device.BeginInvokeOnMainThread(() => { PopupNavigation.RemovePageAsync(popupPage); DisplayAlert("Sucesso", "Fotos curtidas/comentadas com sucesso. Porém o(s) usuário(s) " + String.Join(", ", listUsersFail) + " é/são PRIVADO(S) e não é possível comentar/curtir. Os demais foram curtidos/comentados com sucesso.", "Ok"); });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() => { PopupNavigation.RemovePageAsync(popupPage); DisplayAlert("Sucesso", "Fotos curtidas com sucesso", "Ok"); });
                            }
                        }
                        else
                        {
                            // Reached only when result is null.
                            Device.BeginInvokeOnMainThread(() => { PopupNavigation.RemovePageAsync(popupPage); DisplayAlert("Erro", "Não possui nenhum favorito adicionado ainda.", "Ok"); });
                        }
                    }
                }
                else
                {
                    // Offline case: the connectivity popup replaces the whole operation, and
                    // nothing is liked.
                    PopupNavigation.PushAsync(new ConnectionProblemPage());
                }
            }
            else
            {
                // Not logged in: offers the login popup, and nothing is liked.
                bool popupanswer = await DisplayAlert("Erro", "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?", "Sim", "Não");
                if (popupanswer)
                {
                    await PopupNavigation.Instance.PushAsync(new LoginInstaPage());
                }
            }
        }

        /// <summary>
        /// Same flow as ChuvaLikes_Clicked, but it likes up to the first three items of each
        /// favourite's first media page. It covers every saved favourite, with no filter on the
        /// list.
        /// </summary>
        private async void triplelike_Clicked(object sender, EventArgs e)
        {
            var listUsersFail = new List<string>();

            if (_instaApi != null)
            {
                if (CrossConnectivity.Current.IsConnected)
                {

                    var answer = await Application.Current.MainPage.DisplayAlert("Aviso", "Curtir as ULTIMAS 3 fotos dos flertes com 3 estrelas?", "Sim", "Não");
                    if (answer)
                    {
                        var popupPage = new LoadingPage("Curtindo fotos...");
                        await PopupNavigation.PushAsync(popupPage);

                        if (result != null)
                        {
                            for (int i = 0; i < result.Count; i++)
                            {
                                bool likeStatus = false;
                                var username = result[i].Username;

                                var media = await _instaApi.GetUserMediaAsync(username, InstaSharper.Classes.PaginationParameters.MaxPagesToLoad(1));

                                if (media.Succeeded)
                                {
                                    foreach (var mediaItem in media.Value.Take(3))
                                    {
                                        var likeResult = await _instaApi.LikeMediaAsync(mediaItem.InstaIdentifier);
                                        // Only the last like counts. If the first two of three
                                        // likes fail and the third succeeds, the favourite is not
                                        // reported. If only the third fails, it is reported even
                                        // though two photos were liked.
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

                            // The popup removal and the result message are queued together, as in
                            // ChuvaLikes_Clicked.
                            if (listUsersFail.Count > 0)
                            {
                                Device.BeginInvokeOnMainThread(() => { PopupNavigation.RemovePageAsync(popupPage); DisplayAlert("Sucesso", "Fotos curtidas/comentadas com sucesso. Porém o(s) usuário(s) " + String.Join(", ", listUsersFail) + " é/são PRIVADO(S) e não é possível curtir. Os demais foram curtidos com sucesso.", "Ok"); });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() => { PopupNavigation.RemovePageAsync(popupPage); DisplayAlert("Sucesso", "Fotos curtidas com sucesso", "Ok"); });
                            }
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() => { PopupNavigation.RemovePageAsync(popupPage); DisplayAlert("Erro", "Não possui nenhum flerte adicionado ainda.", "Ok"); });
                        }
                    }
                }
                else
                {
                    PopupNavigation.PushAsync(new ConnectionProblemPage());
                }
            }
            else
            {
                bool popupanswer = await DisplayAlert("Erro", "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?", "Sim", "Não");
                if (popupanswer)
                {
                    await PopupNavigation.Instance.PushAsync(new LoginInstaPage());
                }
            }
        }

        private async void AddNewFlerte_Clicked(object sender, EventArgs e)
        {
            // Opens the favourite editor with a new empty Favorites as its binding context. The
            // current client is passed even when it is null.
            await Navigation.PushAsync(new FavoritesItemPage(_instaApi,false) { BindingContext = new Zalsatra.Models.Favorites() { } });
        }

        /// <summary>
        /// Função para analisar os comentários das últimas páginas de mídias.
        /// Retorna os usuários em ordem de quantidade de comentários decrescente.
        /// O primeiro é que mais comentou.
        /// </summary>
        async void btnComentarios_Clicked(object sender, EventArgs e)
        {
            // Flow: confirm, show the popup, load own media if not cached, then collect one entry
            // per preview comment by someone else. It then ranks the authors by entry count and
            // opens RankingCommentPage with the top 30.
            if (_instaApi != null)
            {
                var answer = await DisplayAlert("Aviso", "Isso pode demorar um pouco... ", "Continuar", "Cancelar");
                if (answer)
                {
                    List<InstaSharper.Classes.Models.InstaUserShort> usuarios = new List<InstaSharper.Classes.Models.InstaUserShort>();

                    var popupPage = new LoadingPage("Obtendo informações...");
                    await PopupNavigation.PushAsync(popupPage);

                    // Only the first run that succeeds makes this request; later runs reuse the
                    // cached listRecentMedia.
                    if (listRecentMedia == null || !listRecentMedia.Succeeded)
                    {
                        listRecentMedia = await _instaApi.GetUserMediaAsync(username, InstaSharper.Classes.PaginationParameters.MaxPagesToLoad(2));
                    }

                    try
                    { 
                        if (listRecentMedia == null)
                        {
                            await DisplayAlert("Ops", "Você não tem nenhuma mídia postada.", "OK");
                            return;
                        }

                        foreach (var recentMedia in listRecentMedia.Value)
                        {
                            // Only the comments carried in each item's PreviewComments are
                            // counted; no further comment pages are requested.
                            var comments = recentMedia.PreviewComments;
                            
                            // A media item with no comments adds nobody.
                            if (comments == null)
                            {
                                continue;
                            }

                            foreach (var data in comments)
                            {
                                // Each comment adds one entry, so someone who commented three
                                // times appears three times. Only the user's own comments are
                                // excluded, by matching the username.
                                if (data.User.UserName != username)
                                {
                                        usuarios.Add(data.User);
                                }
                            }
                        }

                        if (usuarios.Count == 0)
                        {
                            await PopupNavigation.RemovePageAsync(popupPage);
                            await DisplayAlert("Ops", "Você não tem nenhum comentário em suas fotos recentes.", "OK");
                            return;
                        }

                        // Groups entries by Pk, keeps one user per group, and sorts by group size.
                        // For entries A, B, A, C, A, B it yields A(3), B(2), C(1). Ties keep
                        // first-seen order because the LINQ sort is stable, and only the first 30
                        // are kept.
                        var ListaOrdenada = (from item in usuarios
                                              group item by item.Pk into g
                                              orderby g.Count() descending
                                              select g.FirstOrDefault()).Take(30).ToList();

                        // The ranking page is pushed first and the loading popup is removed
                        // afterwards.
                        await Navigation.PushAsync(new RankingCommentPage(ListaOrdenada, _instaApi));
                        await PopupNavigation.RemovePageAsync(popupPage);

                    }
                    catch (Exception ex)
                    {
                        await PopupNavigation.RemovePageAsync(popupPage);
                        await DisplayAlert("Erro", "Desculpe, tente novamente", "OK");
                    }
                }
            }
            else
            {
                bool popupanswer = await DisplayAlert("Erro", "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?", "Sim", "Não");
                if (popupanswer)
                {
                    await PopupNavigation.Instance.PushAsync(new LoginInstaPage());
                }
            }
        }

        /// <summary>
        /// Função para pegar os nomes dos usuarios que mais curtiram suas páginas recentes
        /// </summary>
        async void btnLikes_Clicked(object sender, EventArgs e)
        {
            // Flow: show the popup, then confirm, then load own media if not cached. It then
            // requests the likers of each item in turn and ranks them exactly as in
            // btnComentarios_Clicked, opening RankingLikesPage with the top 30.
            if (_instaApi != null)
            {
                var usuarios = new List<InstaSharper.Classes.Models.InstaUserShort>();

                var popupPage = new LoadingPage("Obtendo informações...");
                // Here the popup is shown before the confirmation, so the Cancel branch below has
                // to remove it.
                await PopupNavigation.PushAsync(popupPage);

                var answer = await DisplayAlert("Aviso", "Isso pode demorar um pouco... ", "Continuar", "Cancelar");
                if (answer)
                {
                    if (listRecentMedia == null || !listRecentMedia.Succeeded)
                    {
                        listRecentMedia = await _instaApi.GetUserMediaAsync(username, InstaSharper.Classes.PaginationParameters.MaxPagesToLoad(2));
                    }

                    if (listRecentMedia != null)
                    {
                        try
                        { 
                            foreach (InstaSharper.Classes.Models.InstaMedia recentMedia in listRecentMedia.Value)
                            {
                                // The media Pk is the identifier passed to the likers request.
                                string mediaId = recentMedia.Pk;


                                // One request per media item, made one after another, so the time
                                // grows with the number of posts on the two pages.
                                var usersMediaLikers = await _instaApi.GetMediaLikersAsync(mediaId);

                                // If a likers request yields no Value, iterating it throws and the
                                // catch shows the retry alert.
                                foreach (var data in usersMediaLikers.Value)
                                {
                                    // Garante de não colocar o próprio usuario para se curtir
                                    if (data.UserName != username)
                                    {
                                        usuarios.Add(data);
                                    }
                                }
                            }

                            if (usuarios.Count > 0)
                            {
                                // Each liker appears once per liked post, so the count per user is
                                // how many of the recent posts they liked. For likes on three
                                // posts by A, two by B and one by C, the order is A, B, C.
                                var ListaOrdenada = (from item in usuarios
                                                  group item by item.Pk into g
                                                  orderby g.Count() descending
                                                  select g.FirstOrDefault()).Take(30).ToList();
                            

                                await Navigation.PushAsync(new RankingLikesPage(ListaOrdenada, _instaApi));
                                await PopupNavigation.RemovePageAsync(popupPage);
                            }
                            else
                            {
                                await PopupNavigation.RemovePageAsync(popupPage);
                                await DisplayAlert("Ops", "Você não tem nenhum like em suas mídias recentes", "OK");
                            }
                        }

                        catch(Exception ex)
                        {
                            await PopupNavigation.RemovePageAsync(popupPage);
                            await DisplayAlert("Erro", "Desculpe, tente novamente", "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Ops", "Você não tem nenhuma mídia postada.", "OK");
                    }
                }
                else
                {
                    // Cancel path: removes the popup that was pushed before the question.
                    await PopupNavigation.RemovePageAsync(popupPage);
                }
            }
            else
            {
                bool popupanswer = await DisplayAlert("Erro", "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?", "Sim", "Não");
                if (popupanswer)
                {
                    await PopupNavigation.Instance.PushAsync(new LoginInstaPage());
                }
            }

        }

        /// <summary>
        /// Holds a media Id together with the full InstaUser records attached to it.
        /// </summary>
        public class ImageLikes
        {
            public string Id { get; set; }

            public List<InstaSharper.Classes.Models.InstaUser> Users { get; set; }
        }

        /// <summary>
        /// Holds a media Id together with short user records. The ListOfComments field is typed
        /// with this class.
        /// </summary>
        public class ImageComments
        {
            public string Id { get; set; }

            public List<InstaSharper.Classes.Models.InstaUserShort> User { get; set; }
        }
    }
}
