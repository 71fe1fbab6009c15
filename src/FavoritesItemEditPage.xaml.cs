/*
 * Edits one saved Favorites record through entries bound to it, then either writes the edits to
 * the local database or, when the username entry has changed, looks that username up through the
 * InstaSharper API to refresh the picture, name and id before a later save. OnAppearing snapshots
 * the record so that OnSaveClicked can tell whether the username changed, and it restores any
 * cached contact list. The contact search icon either reuses that cache or builds it from the
 * phone's contacts, stores it as JSON in the application properties and opens ContatosPage with
 * it. DateMask reshapes birthday typing, and PopUntilDestination trims the navigation stack after
 * a save.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions;
using Rg.Plugins.Popup.Services;
using Plugin.Permissions.Abstractions;
using Zalsatra.Views;
using InstaSharper.API;
using InstaSharper.Classes;
using Zalsatra.Models;
using InstaSharper.API.Builder;
using Newtonsoft.Json;
using Zalsatra.Services;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesItemEditPage : ContentPage
    {
        /// <summary>
        /// Record under edit; it is also the BindingContext, so the bound controls show its values.
        /// </summary>
        public Favorites favorite;
        /// <summary>
        /// Static, so every instance shares it and each constructor call replaces it; a null value
        /// sends the username lookup to the login-prompt branch.
        /// </summary>
        static IInstaApi _instaApi = null;
        /// <summary>
        /// Birthday text read from the entry at the last save click.
        /// </summary>
        string dtDigitada = "";

        /// <summary>
        /// Values captured in OnAppearing before any edit; OnSaveClicked compares oldusername with
        /// the entry to choose between a lookup and a save.
        /// </summary>
        private double oldRating;
        private string oldname;
        private string oldbirthday;
        private string oldnumber;
        private string oldobserv;
        private string oldusername;
        /// <summary>
        /// Contact list built from the phone and cached as JSON under "Contatos"; while it is null,
        /// the search icon builds it again.
        /// </summary>
        public List<Favorites> listaContatos;

        public FavoritesItemEditPage(IInstaApi instaApi, Favorites favorite)
        {
            InitializeComponent();

            this.favorite = favorite;
            _instaApi = instaApi; 

            this.BindingContext = favorite;
        }


        /// <summary>
        /// Runs each time the page appears: it asks for contacts permission up front, restores the
        /// cached contact list and retakes the snapshot.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Contacts);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Contacts);

                status = results[Permission.Contacts];
            }

            // "Contatos" holds the JSON written by btnContatos_Clicked.
            if (Application.Current.Properties.ContainsKey("Contatos"))
            {
                var contactsJson = Convert.ToString(Application.Current.Properties["Contatos"]);
                listaContatos = JsonConvert.DeserializeObject<List<Favorites>>(contactsJson);
            }

            oldRating = favorite.Rating;
            oldname = favorite.FullName;
            oldnumber = favorite.Number;
            oldobserv = favorite.Observations;
            oldusername = favorite.Username;
            oldbirthday = favorite.Birthday;
        }
        


        /// <summary>
        /// Validates the input, then either starts a username lookup or saves; a lookup never
        /// saves, so a second click is needed to store its result.
        /// </summary>
        async void OnSaveClicked(object sender, EventArgs e)
        {
            string nameDigitado = entryname.Text;
            dtDigitada = entrybirthday.Text;
            double ratingDigitada = rating.Value;
            string observDigitado = observations.Text;
            string numberDigitado = entryNumber.Text;
            string usernameDigitado = entryUsername.Text;

            // Only a null name is rejected; an empty string passes.
            if (nameDigitado == null)
            {
                await DisplayAlert("Ops", "Você deve dar um nome ao seu flerte.", "Ok");
                return;
            }

            // Zero means no star is chosen; ProcuraNoInsta also resets the rating to zero, so
            // after a lookup the user must rate again before saving.
            if(ratingDigitada == 0)
            {
                await DisplayAlert("Ops", "Você deve dar uma nota para seu flerte.", "Ok");
                return;
            }

            try
            {
                // When the entry differs from the snapshot, for example "ana" changed to "ana.b",
                // nothing is saved on this click.
                if (usernameDigitado != oldusername)
                {
                    ProcuraNoInsta(usernameDigitado);
                }
                else
                {
                    favorite.FullName = nameDigitado;
                    favorite.Birthday = dtDigitada;
                    favorite.Rating = ratingDigitada;
                    favorite.Observations = observDigitado;
                    favorite.Number = numberDigitado;
                    // Stamps local time as day/month/year and hours:minutes:seconds.
                    favorite.DtInclusao = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

                    await App.Database.SaveItemAsync(favorite);

                    await DisplayAlert("Sucesso", "Salvo com sucesso.", "Ok");

                    // Returns to the FavoritesItemPage below this page and drops any pages in
                    // between.
                    PopUntilDestination(typeof(FavoritesItemPage));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro ao salvar", "Erro: " + ex.Message ?? "", "Ok");
            }
        }


        /// <summary>
        /// Removes the pages between the current page and the nearest DestinationPage below it,
        /// then pops the current page.
        /// </summary>
        private void PopUntilDestination(Type DestinationPage)
        {
            int firstIndexToPop = 0;

            int numberOfPagesToPop = 0;

            // Walks down from the page just below the current one and stops at the first match;
            // index 0 is never tested, so with no match every page above the root is removed.
            for (int i = Navigation.NavigationStack.Count - 2; i > 0; i--)
            {
                if (Navigation.NavigationStack[i].GetType().Equals(DestinationPage))
                {
                    break;
                }
                else
                {
                    firstIndexToPop = i;
                    numberOfPagesToPop++;
                }
            }

            for (int i = 0; i < numberOfPagesToPop; i++)
            {
                // Uses the same index on every pass because each removal shifts the later pages
                // down. For the stack Root, A, FavoritesItemPage, X, Edit, the loop records index
                // 3 once, X is removed, and PopAsync leaves FavoritesItemPage on top.
                Navigation.RemovePage(Navigation.NavigationStack[firstIndexToPop]);
            }
            Navigation.PopAsync();

            return;
        }
        /// <summary>
        /// Looks a username up only when no saved record already has it; on success it fills the
        /// picture, name and id on the page and the record, and moves the snapshot so that the next
        /// save click takes the save branch.
        /// </summary>
        private async void ProcuraNoInsta(string usuarioDigitado)
        {
            var popupPage = new LoadingPage("Localizando...");

            var userFromDatabase = await App.Database.GetItemAsyncByUsername(usuarioDigitado);


            // The database call yields true when the username is already stored.
            if (!userFromDatabase)
            {
                if (_instaApi != null)
                {
                    await PopupNavigation.PushAsync(popupPage);

                    try
                    {
                        // Any exception from this call or from reading its result is caught below,
                        // which removes the loading popup and shows an alert.
                        var clientResult = await _instaApi.GetUserAsync(usuarioDigitado);
                        string id = clientResult.Value.Pk.ToString();
                        string imageUrl = clientResult.Value.ProfilePicture;
                        string nameUser = clientResult.Value.FullName;

                        favorite.IdInsta = id;
                        circleImage.Source = imageUrl;
                        favorite.ProfilePicture = imageUrl;
                        entryname.Text = nameUser;
                        oldusername = usuarioDigitado;
                        // Clearing the rating makes the save check fail until the user rates the
                        // contact again.
                        rating.Value = 0;
                        favorite.DtInclusao = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

                        await PopupNavigation.RemovePageAsync(popupPage);

                    }
                    catch (Exception ex)
                    {
                        await PopupNavigation.RemovePageAsync(popupPage);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Erro", "Erro ao salvar usuário. Tente novamente.", "Ok");
                        });
                    }
                }
                else
                {
                    // Without an API object the username entry is cleared and the user is offered
                    // the login popup.
                    entryUsername.Text = "";
                    var logar = await DisplayAlert("Erro", "É necessário que esteja logado no Instagram para usar essa função. É bem simples. Deseja fazer login agora ?", "Sim", "Não");

                    if (logar)
                    {
                        await PopupNavigation.Instance.PushAsync(new LoginInstaPage());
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

            return;
        }

        /// <summary>
        /// Reshapes birthday typing into digit groups of two, two and four separated by slashes,
        /// dropping any other characters.
        /// </summary>
        private void DateMask(object sender, EventArgs e)
        {
            var textChangedEventArgs = e as TextChangedEventArgs;
            if (textChangedEventArgs.NewTextValue != textChangedEventArgs.OldTextValue)
            {
                var entryDate = (Entry)sender;
                // For "1203": padded to "1203    ", slashes give "12/03/    ", and trimming gives
                // "12/03". For "120319901": truncated to "12031990", giving "12/03/1990".
                var numbersOnly = Regex.Replace(textChangedEventArgs.NewTextValue, "[^0-9]", "");
                var textWithMask = numbersOnly.PadRight(8);

                if (textWithMask.Length > 8)
                {
                    textWithMask = textWithMask.Remove(8);
                }

                textWithMask = textWithMask.Insert(2, "/").Insert(5, "/").TrimEnd(' ', '/');

                // Writing Text raises TextChanged again; the second pass builds the same text, so
                // this check ends the cycle.
                if (entryDate.Text != textWithMask)
                {
                    entryDate.Text = textWithMask;
                }
            }
        }

        /// <summary>
        /// Opens ContatosPage with the cached list, or builds the list after permission and
        /// confirmation.
        /// </summary>
        private async void btnContatos_Clicked(object sender, EventArgs e)
        {

            if (listaContatos != null)
            {
                await this.Navigation.PushAsync(new ContatosPage(_instaApi, listaContatos, favorite));
            }
            else
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Contacts);
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Contacts);

                    status = results[Permission.Contacts];
                }

                if (status == PermissionStatus.Granted)
                {
                    var continuar = await DisplayAlert("Aviso", "Isso pode demorar um pouco...", "Continuar", "Cancelar");

                    if (continuar)
                    {
                        var popupPage = new LoadingPage("Carregando contatos...");
                        await PopupNavigation.PushAsync(popupPage);

                        List<PhoneContact> listaContactsPhone = null;

                        try
                        {
                            // The contacts come from the platform implementation of
                            // IUserContactsService registered with DependencyService.
                            listaContactsPhone = (await DependencyService.Get<IUserContactsService>().GetAllContacts()).ToList();
                        }
                        catch (Exception ex)
                        {
                            // Nothing is cached, so the next tap reads the phone again.
                            await PopupNavigation.RemovePageAsync(popupPage);
                            await DisplayAlert("Erro", "Desculpe, tente novamente", "Ok");
                            return;
                        }

                        // Every imported contact gets this image as its picture.
                        var offlineimage = "offlineimage.png";

                        // On iOS, Number is cut down to the text between "stringValue=" and the
                        // next comma; on other platforms it is kept whole. On both, contacts with
                        // an empty number are dropped and the rest are sorted by name.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            listaContatos = listaContactsPhone.Where(x => !string.IsNullOrEmpty(x.Number)).Select(x => new Favorites()
                            {
                                FullName = x.Name,
                                Number = betweenStrings(x.Number, @"stringValue=", ","),
                                ProfilePicture = offlineimage
                            }).OrderBy(x => x.FullName).ToList();
                        }
                        else
                        {
                            listaContatos = listaContactsPhone.Where(x => !string.IsNullOrEmpty(x.Number)).Select(x => new Favorites()
                            {
                                FullName = x.Name,
                                Number = x.Number,
                                ProfilePicture = offlineimage
                            }).OrderBy(x => x.FullName).ToList();
                        }

                        // The cache lets OnAppearing restore the list next time, so later clicks
                        // skip reading the phone.
                        var JsonContatos = JsonConvert.SerializeObject(listaContatos);
                        Application.Current.Properties.Add("Contatos", JsonContatos);
                        await Application.Current.SavePropertiesAsync();

                        PopupNavigation.RemovePageAsync(popupPage);

                        if (listaContatos.Count > 0)
                        {
                            await this.Navigation.PushAsync(new ContatosPage(_instaApi, listaContatos, favorite));
                        }
                        else
                        {
                            await DisplayAlert("Ops", "Sem contatos no telefone", "Ok");
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Erro", "Permissão para acessar sua agenda não concedida.", "Ok");
                }
            }
        }

        /// <summary>
        /// Helper Method.
        /// </summary>
        public static string betweenStrings(string text, string start, string end)
        {
            // For text "x stringValue=123, y" with start "stringValue=" and end ",": p1 = 2 + 12 =
            // 14, p2 = 17, and the result is "123". With an empty end, everything after start is
            // returned.
            int p1 = text.IndexOf(start) + start.Length;
            int p2 = text.IndexOf(end, p1);

            if (end == "") return (text.Substring(p1));
            else return text.Substring(p1, p2 - p1);
        }
    }
}
