using System;
using System.Collections.Generic;
using InstaSharper.Classes.Models;
using InstaSharper.Logger;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InstaSharper.API;
using Zalsatra.Models;
using InstaSharper.Classes;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeusSeguidoresPage : ContentPage
    {
        public IInstaApi instaApi;

        public MeusSeguidoresPage(List<InstaUserShort> friendsList, IInstaApi _instaApi)
        {
            InitializeComponent();
            instaApi = _instaApi;
            listView.ItemsSource = friendsList;
            listView.BindingContext = friendsList;
        }

        async void OnListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var itemSelected = e.SelectedItem as InstaUserShort;
            if (itemSelected != null)
            {
                try
                {
                    // Clearing the selection lets the same row fire ItemSelected again; the
                    // resulting null-selection event stops at the null check above.
                    listView.SelectedItem = null;
                    Device.OpenUri(new Uri("instagram://user?username=" + itemSelected.UserName ?? ""));
                }
                catch (Exception ex)
                {
                    // Reached when OpenUri throws, so the profile opens in-app by username
                    // instead.
                    await Navigation.PushAsync(new WVInstaPage(itemSelected.UserName));
                }
            }
        }

        async void Image_OnTapped(object sender, EventArgs e)
        {
            Favorites favorite = new Favorites();

            // The parameter is the row's own InstaUserShort, bound through
            // CommandParameter="{Binding .}".
            var InstaFriend = ((TappedEventArgs)e).Parameter as InstaUserShort;

            if (InstaFriend != null)
            {
                favorite.IdInsta = InstaFriend.Pk.ToString();
                favorite.ProfilePicture = InstaFriend.ProfilePicture;
                favorite.FullName = InstaFriend.FullName;
                favorite.Username = InstaFriend.UserName;
                favorite.DtInclusao = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");



                // The question is asked before the duplicate check, so an existing user gets the
                // error only after answering "Sim".
                bool alertResult = await Application.Current.MainPage.DisplayAlert("Adicionar flerte", "Deseja adicionar o usuario @" + favorite.Username + " a seus favoritos?", "Sim", "Não");

                var userExists = await App.Database.GetItemAsyncByUsername(favorite.Username);

                if (userExists == false)
                {
                    if (alertResult == true)
                    {
                        await Navigation.PushAsync(new FavoritesItemEditPage(instaApi, favorite));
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
            // Clears any row selection after the tap.
            listView.SelectedItem = null;
        }
    }
}
