using System;
using System.Collections.Generic;
using InstaSharper.API;
using Xamarin.Forms;
using InstaSharper.Classes.Models;
using Zalsatra.Models;

namespace Zalsatra.Views
{
    public partial class RankingCommentPage : ContentPage
    {
        public IInstaApi instaApi;
        public RankingCommentPage (List<InstaUserShort> rankComments, IInstaApi _instaApi)
		{
			InitializeComponent();
            instaApi = _instaApi;
            // Each row binds to one InstaUserShort from this list.
            listView.ItemsSource = rankComments;
            listView.BindingContext = rankComments;
        }

        async void OnListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var itemModel = e.SelectedItem as InstaUserShort;
            if (itemModel != null)
            {
                try
                {
                    // Clearing the selection raises ItemSelected again with a null item, which the
                    // null check above skips.
                    listView.SelectedItem = null;
                    Device.OpenUri(new Uri("instagram://user?username=" + itemModel.UserName ?? ""));
                }
                catch(Exception e1)
                {
                    await Navigation.PushAsync(new WVInstaPage(itemModel.UserName));

                }

            }
        }


        async void Image_OnTapped(object sender, EventArgs e)
        {
            Favorites favorites = new Favorites();
            // The icon's CommandParameter binds to the whole row item, so this is that row's
            // InstaUserShort.
            var instaUser = ((TappedEventArgs)e).Parameter as InstaUserShort;
            if (instaUser != null)
            {
                favorites.IdInsta = instaUser.Pk.ToString();
                favorites.ProfilePicture = instaUser.ProfilePicture;
                favorites.FullName = instaUser.FullName;
                favorites.Username = instaUser.UserName;
                // Stored as day-first, 24-hour text rather than a DateTime.
                favorites.DtInclusao = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

                var alertResult = await Application.Current.MainPage.DisplayAlert(
							"Adicionar flerte",
							"Deseja adicionar o usuario @" + favorites.Username + 
                            " a seus favoritos?", "Sim", "Não");
                // Nothing happens on "Não". On "Sim" an existing username gets the error alert,
                // and a new one opens the edit page.
                if (!await App.Database.GetItemAsyncByUsername(favorites.Username))
                {
                    if (alertResult)
                    {
                        await Navigation.PushAsync(new FavoritesItemEditPage(instaApi, favorites));
                    }
                }
                else if (alertResult)
                {
                    // The alert is not awaited, and return leaves only the lambda.
                    Device.BeginInvokeOnMainThread(() =>
					{
                        DisplayAlert("Erro usuário", "Usuário já existe no Banco de Dados", "Ok");
                        return;
                    });

                }

            }

            listView.SelectedItem = null;

        }
	}
}
