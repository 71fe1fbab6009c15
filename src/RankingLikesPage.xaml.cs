/*
 * Lists the people who liked the user's posts in the order the caller passes them, with two
 * actions on each row. Selecting a row tries the network app's profile deep link and opens an
 * in-app web page if that throws. Tapping the row's add icon builds a Favorites record and asks
 * for confirmation. It then rejects usernames already stored locally, and otherwise opens the
 * favourite edit page with the same API instance.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InstaSharper.API;
using InstaSharper.Classes.Models;
using Zalsatra.Models;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RankingLikesPage : ContentPage
    {
        /// <summary>
        /// Kept only to pass on to the favourite edit page.
        /// </summary>
        public IInstaApi instaApi;
        public RankingLikesPage(List<InstaUserShort> rankLikers, IInstaApi _instaApi)
        {
            InitializeComponent();
            instaApi = _instaApi;
            // The list is shown as received, with no sorting, so the rank order is the caller's.
            listView.ItemsSource = rankLikers;
            listView.BindingContext = rankLikers;
        }

        async void OnListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var instaUser = e.SelectedItem as InstaUserShort;
                        
            // Clearing the selection inside the try raises ItemSelected again with a null item,
            // and this check skips that second call.
            if (instaUser != null)
            {
                try
                {

                    ((ListView)sender).SelectedItem = null;
                    Device.OpenUri(new Uri("instagram://user?username=" + instaUser.UserName ?? ""));
                }
                catch (Exception ex)
                {
                    await Navigation.PushAsync(new WVInstaPage(instaUser.UserName));
                }
            }
        }

        async void Image_OnTapped(object sender, EventArgs e)
        {
            var fav = new Favorites();
            // The icon's CommandParameter binds to the whole row, so Parameter is that row's
            // InstaUserShort.
            var user = ((TappedEventArgs)e).Parameter as InstaUserShort;

            if (user != null)
            {
                fav.IdInsta = user.Pk.ToString();
                fav.ProfilePicture = user.ProfilePicture;
                fav.FullName = user.FullName;
                fav.Username = user.UserName;
                // Day/month/year with a 24-hour clock.
                fav.DtInclusao = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

                var alertResult = await App.Current.MainPage.DisplayAlert("Adicionar favorito", "Deseja adicionar o usuario @" + fav.Username + " a seus favoritos?", "Sim", "Não");

                // With a "Sim" answer, a username already stored shows the error and only a new
                // username reaches the edit page.
                if (alertResult && await App.Database.GetItemAsyncByUsername(fav.Username))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Erro usuário", "Usuário já existe no Banco de Dados", "Ok");
                    });
                }
                else
                {
                    if (alertResult)
                    {
                        await Navigation.PushAsync(new FavoritesItemEditPage(instaApi, fav));
                    }
                }
            }
            listView.SelectedItem = null;
        }
    }
}
