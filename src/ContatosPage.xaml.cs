/*
 * Lists phone contacts as Favorites items, filters them by search text, and sends a tapped contact
 * to FavoritesItemEditPage after a confirmation. The constructor receives the starting list and an
 * optional favourite. When a favourite is given, a tap copies the contact's number onto it instead
 * of building a new one. The refresh handler gets contacts permission, reads contacts through
 * IUserContactsService, and caches them as JSON under the "Contatos" application property. It then
 * rebinds the list. listaContatos is the shared source that every search filters, so a refresh
 * changes what later searches see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsatra.Helpers;
using Zalsatra.Models;
using Zalsatra.Services;
using InstaSharper.API;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContatosPage : ContentPage
    {
        /// <summary>
        /// Static, so every instance holds the value passed by the most recent constructor; it is
        /// only forwarded to the edit page.
        /// </summary>
        private static IInstaApi _instaApi;
        /// <summary>
        /// Full unfiltered list; ItemsSource may hold a filtered query over it.
        /// </summary>
        private List<Favorites> listaContatos;
        /// <summary>
        /// When non-null, a tap updates this favourite instead of creating a new one.
        /// </summary>
        private Favorites _favorite;
        public ContatosPage(IInstaApi instaApi, List<Favorites> _listaContatos, Favorites favorite = null)
        {
            listaContatos = _listaContatos;
            InitializeComponent();
            lstContacts.ItemsSource = listaContatos;
            lstContacts.BindingContext = listaContatos;

            _instaApi = instaApi;
            _favorite = favorite;
        }

        /// <summary>
        /// The sender is the inner Grid carrying the tap gesture, whose BindingContext is the row's
        /// Favorites item.
        /// </summary>
        async void Image_OnTapped(object sender, System.EventArgs e)
        {
            var contato = new Favorites();
            lstContacts.SelectedItem = null;
            if(_favorite == null)
            {
                var favorite = new Favorites();
                if ((sender as Grid)?.BindingContext is Favorites)
                {
                    contato = (sender as Grid)?.BindingContext as Favorites;

                    favorite.ProfilePicture = contato.ProfilePicture;
                    // A number without a leading "+" gets "+55" prepended, so "11987654321"
                    // becomes "+5511987654321"; numbers starting with "+" are copied unchanged.
                    if (!contato.Number.StartsWith("+"))
                    {
                        favorite.Number = "+55" + contato.Number;
                    }
                    else
                    {
                        favorite.Number = contato.Number;
                    }
                    favorite.FullName = contato.FullName;
                    favorite.DtInclusao = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                    bool _resposta = await Application.Current.MainPage.DisplayAlert("Adicionar favorito", "Deseja realmente adicionar a seus flertes?", "Sim", "Não");
                    if (_resposta)
                    {
                        // Any exception from pushing the edit page is caught and discarded, so the
                        // tap ends with no message.
                        try
                        {
                            await Navigation.PushAsync(new FavoritesItemEditPage(_instaApi, favorite));
                        }
                        catch (Exception exp)
                        {
                        }
                    }
                }
            }
            else
            {
                if ((sender as Grid)?.BindingContext is Favorites)
                {
                    contato = (sender as Grid)?.BindingContext as Favorites;
                    // Only the number and timestamp are overwritten here, and the number is copied
                    // without the prefix rule used for new favourites.
                    _favorite.Number = contato.Number;
                    _favorite.DtInclusao = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                }
                // This confirmation runs even when the sender had no Favorites context, in which
                // case _favorite is pushed unchanged.
                bool _resposta = await Application.Current.MainPage.DisplayAlert("Adicionar favorito", "Deseja realmente adicionar este telefone ao flerte?", "Sim", "Não");
                if (_resposta)
                {
                    await Navigation.PushAsync(new FavoritesItemEditPage(_instaApi, _favorite));
                }
            }


        }


        /// <summary>
        /// Clears the selection at once, so selecting a row does nothing; only the add icon's tap
        /// gesture acts.
        /// </summary>
        private void lstContacts_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            lstContacts.SelectedItem = null;
        }

        /// <summary>
        /// Altera a lista de contatos, mostrando apenas os que atendem ao critério do texto
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var texto = contatosSearchBar.Text ?? string.Empty;

            // The match is a case-insensitive substring test on FullName, with null names treated
            // as empty. Empty text matches everything, and "ana" matches "Mariana".
            lstContacts.ItemsSource = listaContatos.Where(x => (x.FullName ?? string.Empty).ToLower().Contains(texto.ToLower()));
        }

        private async void toolbarItemRefresh_Clicked(object sender, System.EventArgs e)
        {
            PermissionStatus statusPhone = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Contacts);
            // Permission is only requested when the check did not return Granted, and the
            // request's result for Contacts decides what follows.
            if (statusPhone != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Contacts });
                statusPhone = results[Permission.Contacts];
            }

            if (statusPhone != PermissionStatus.Granted)
            {
                await DisplayAlert("Erro", "Permissão para acessar sua agenda não concedida.", "Ok");
                return;

            }
            LoadingPage popupPage = new LoadingPage("Atualizando contatos...");

            //exibe tela loading
            await PopupNavigation.PushAsync(popupPage);

            IUserContactsService phoneContact = DependencyService.Get<IUserContactsService>();
            List<PhoneContact> _listaContatos = (await phoneContact.GetAllContacts()).ToList();
            string offlineimage = "offlineimage.png";
            // Contacts with a null or empty number are dropped, each item gets the same
            // placeholder picture, and the result is ordered by name.
            listaContatos = _listaContatos.Where(x => !string.IsNullOrEmpty(x.Number)).Select(x=> 
                                                new Favorites()
                                                { 
                                                    FullName = x.Name, 
                                                    Number = x.Number, 
                                                    ProfilePicture = offlineimage
                                                }).
                                                OrderBy(x => x.FullName).ToList();

            var contatosJson = JsonConvert.SerializeObject(listaContatos);


            // The old cache entry is removed and saved before the new JSON is stored and saved
            // again.
            Application.Current.Properties.Remove("Contatos");
            await Application.Current.SavePropertiesAsync();
            Application.Current.Properties["Contatos"] = contatosJson;
            await Application.Current.SavePropertiesAsync();

            // The popup closes before the count check, so it also closes when no contacts were
            // found.
            await PopupNavigation.RemovePageAsync(popupPage);

            // On an empty result, listaContatos is still replaced, but the ListView keeps its old
            // items until the next search.
            if (listaContatos.Count > 0)
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Nulling ItemsSource first forces a full rebind. Any current search text is
                    // not reapplied, so the whole list shows.
                    lstContacts.ItemsSource = null;

                    lstContacts.ItemsSource = listaContatos;
                });
            }
            else
            {
                await DisplayAlert("Ops", $"Sem contatos no telefone", "Ok");
            }
        }
    }
}
