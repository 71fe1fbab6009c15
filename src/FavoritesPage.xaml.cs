/*
 * Loads the saved favourites from App.Database each time the page appears and shows them sorted by
 * rating, then by inclusion date, behind a loading popup. Typing in the search bar refilters the
 * last loaded list by name or username. Tapping a row or the add button pushes FavoritesItemPage
 * with the shared API instance: true for an existing item, false for a new one.
 */
using InstaSharper.API;
using InstaSharper.API.Builder;
using InstaSharper.Classes;
using InstaSharper.Logger;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Zalsatra.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FavoritesPage : ContentPage
	{
        /// <summary>
        /// Static, so every FavoritesPage uses the instance passed to the most recent constructor.
        /// </summary>
        private static IInstaApi _instaApi;        
        LoadingPage popupPage = new LoadingPage("Buscando dados...");        
        /// <summary>
        /// Unsorted list from the last load; searches filter this list, so search results follow
        /// database order rather than rating order.
        /// </summary>
        List<Models.Favorites> result;

        public FavoritesPage (IInstaApi instaApi)
		{
			InitializeComponent ();
            _instaApi = instaApi;
            listView.ItemTapped += ListView_ItemTapped;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();            
            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(popupPage);
            result = await App.Database.GetItemsAsync();
            if (result != null && result.Count > 0)
            {                
                listView.ItemsSource = result.OrderByDescending(x => x.Rating).ThenByDescending(x=> x.DtInclusao).ToList();
                // The search bar starts hidden and is shown only once at least one favourite
                // exists.
                stackSearch.IsVisible = true;
            }
            else
            {
                listView.ItemsSource = result.ToList();
            }            
            await Rg.Plugins.Popup.Services.PopupNavigation.RemovePageAsync(popupPage);
        }

        async void OnItemAdded(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new FavoritesItemPage(_instaApi,false)
            {
                BindingContext = new Models.Favorites()
            });
        }

        async void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            await Navigation.PushAsync(new FavoritesItemPage(_instaApi, true)
            {
                BindingContext = (e.ItemData as Models.Favorites)
            });
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {            
            string texto = contatosSearchBar.Text;
            // Both sides are lowercased, so the match ignores case and succeeds on either the full
            // name or the username.
            listView.ItemsSource = result.Where(x=> x.FullName.ToLower().Contains(texto.ToLower())
            || x.Username.ToLower().Contains(texto.ToLower()));
        }
    }
}
