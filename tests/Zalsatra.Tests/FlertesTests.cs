/*
 * The Flertes tab: the favourites list, FavoritesItemPage in search and profile mode, the edit
 * page and the phone's contacts.
 */
using System.Linq;
using InstaSharper;
using StandIn;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;
using Zalsatra.Models;
using Zalsatra.Views;

namespace Zalsatra.Tests
{
    public class FlertesTests
    {
        /// <summary>
        /// Switches to the Flertes tab, taps the floating action button Phone.Find returns, and
        /// hands back the FavoritesItemPage that opens, which is that page in search mode.
        /// </summary>
        static FavoritesItemPage OpenSearch()
        {
            TestPhone.Tab<FavoritesPage>("Flertes");
            TestPhone.Screen<FavoritesPage>();
            Phone.Run(() => Phone.Tap(Phone.Find<SuaveControls.Views.FloatingActionButton>()));
            return TestPhone.Screen<FavoritesItemPage>();
        }

        /// <summary>
        /// The rating is set through the SfRating's Value because that stub draws nothing to tap;
        /// the page is then saved and the success alert awaited.
        /// </summary>
        static void Save(double rating)
        {
            var edit = TestPhone.Screen<FavoritesItemEditPage>();
            Phone.Run(() => edit.FindByName<Syncfusion.SfRating.XForms.SfRating>("rating").Value = rating);
            Phone.Tap("Salvar");
            Phone.WaitLog("Salvo com sucesso.");
        }

        /// <summary>
        /// Adds a favourite by Instagram user name from start to end, then pops back to the tab
        /// root so the next step starts from the list.
        /// </summary>
        static void Add(string username, double rating)
        {
            OpenSearch();
            Phone.Type("Usuário Instagram", username);
            Phone.Tap("Procurar no Instagram");
            Save(rating);
            Phone.Run(() => Application.Current.MainPage.Navigation.PopToRootAsync());
        }

        /// <summary>
        /// Three favourites are saved straight to the database before the tab opens; the list must
        /// put the higher ratings first and keep that order while filtered.
        /// </summary>
        [Fact]
        public void FavoritesAreListedBestFirstAndSearchedByNameOrUserName()
        {
            TestPhone.StartSignedIn();
            // Wait blocks until each save finishes, so all rows exist before the page reads the
            // database.
            App.Database.SaveItemAsync(new Favorites { Username = "ana.souza", FullName = "Ana Souza", Rating = 2, DtInclusao = "01/02/2026 10:00:00" }).Wait();
            App.Database.SaveItemAsync(new Favorites { Username = "bruno.lima", FullName = "Bruno Lima", Rating = 3, DtInclusao = "01/02/2026 09:00:00" }).Wait();
            App.Database.SaveItemAsync(new Favorites { FullName = "Juliana Prado", Number = "+5511987654321", Rating = 3, DtInclusao = "01/02/2026 11:00:00" }).Wait();
            var page = TestPhone.Tab<FavoritesPage>("Flertes");
            // Reads the names behind the list's current ItemsSource rather than the laid-out rows.
            string[] Shown() => Phone.Run(() => page.FindByName<SfListView>("listView").ItemsSource.Cast<Favorites>().Select(f => f.FullName).ToArray());
            // The search bar turning visible is the cue this test takes that loading is done
            // before the first read.
            Phone.WaitFor(() => page.FindByName<StackLayout>("stackSearch").IsVisible);
            Assert.Equal(new[] { "Juliana Prado", "Bruno Lima", "Ana Souza" }, Shown());
            // Search ignores case and looks at both names: "JULI" finds a full name written in
            // mixed case, and "ana.s", which no full name contains, is found through the user
            // name.
            Phone.Type("Procurar", "JULI");
            Assert.Equal(new[] { "Juliana Prado" }, Shown());
            Phone.Type("Procurar", "ana.s");
            Assert.Equal(new[] { "Ana Souza" }, Shown());
            Phone.Tap("Ana Souza");
            var profile = TestPhone.Screen<FavoritesItemPage>();
            // Tapping a listed favourite opens FavoritesItemPage in profile mode, which this test
            // tells apart from search mode by its title.
            Assert.Equal("Dados flerte", profile.Title);
        }

        [Fact]
        public void TheFollowingListIsKeptFilteredAndAddedFrom()
        {
            TestPhone.StartSignedIn();
            var search = OpenSearch();
            // The following list is kept in Application.Current.Properties under Seguidores; the
            // test waits for that key before filtering.
            Phone.WaitFor(() => Application.Current.Properties.ContainsKey("Seguidores"));
            Phone.Type("Procurar", "bru");
            // The filter works on the fetched list: the query keeps one account and hides another.
            Phone.WaitFor(() => Phone.Shows("Bruno Lima") && !Phone.Shows("Ana Souza"));
            Phone.Type("Procurar", "");
            // Clearing the query restores the full list before a row's add icon is tapped.
            Phone.TapIcon("Ana Souza", "ic_add.png");
            Save(2);
            TestPhone.Screen<FavoritesItemPage>();
            Assert.True(App.Database.GetItemAsyncByUsername("ana.souza").Result);
            // Adding the same account a second time is refused with the already-in-database alert.
            Phone.TapIcon("Ana Souza", "ic_add.png");
            Phone.WaitLog("Usuário já existe no Banco de Dados");
            // Account 8 is added to what user 1 follows on the fake network; the search page
            // opened next still shows the stored list without it, and only the toolbar refresh
            // fetches it again.
            Network.Current.User(1).Following.Add(8);
            Phone.Run(() => Application.Current.MainPage.Navigation.PopAsync());
            OpenSearch();
            Phone.See("Eva Martins");
            Assert.False(Phone.Shows("Gabriela Nunes"));
            Phone.Toolbar();
            Phone.See("Gabriela Nunes");
            // Tapping a row's body rather than its add icon opens the account's Instagram page,
            // titled with @ and the user name.
            Phone.Tap("Bruno Lima");
            Assert.Equal("@bruno.lima", TestPhone.Screen<WVInstaPage>().Title);
        }

        [Fact]
        public void SearchingInstagramByUserName()
        {
            TestPhone.StartSignedIn();
            App.Database.SaveItemAsync(new Favorites { Username = "ana.souza", FullName = "Ana Souza" }).Wait();
            OpenSearch();
            // An empty user name is refused before any lookup is made.
            Phone.Tap("Procurar no Instagram");
            Phone.WaitLog("Digite o nome de usuário");
            Phone.Type("Usuário Instagram", "ana.souza");
            Phone.Tap("Procurar no Instagram");
            // A user name already saved is caught before any save, and a name the fake network
            // does not know ends in the save error.
            Phone.WaitLog("Usuário já existe no Banco de Dados");
            Phone.Type("Usuário Instagram", "nao.existe");
            Phone.Tap("Procurar no Instagram");
            Phone.WaitLog("Erro ao salvar usuário. Tente novamente.");
            Phone.Type("Usuário Instagram", "gabi.nunes");
            Phone.Tap("Procurar no Instagram");
            var edit = TestPhone.Screen<FavoritesItemEditPage>();
            // A known user name opens the edit page with full name and Instagram id filled from
            // the network.
            Assert.Equal("Gabriela Nunes", edit.favorite.FullName);
            Assert.Equal("8", edit.favorite.IdInsta);
        }

        [Fact]
        public void LoggedOutTheSearchOffersTheLogin()
        {
            TestPhone.Start();
            Phone.Tap("Clique aqui para continuar sem fazer login.");
            OpenSearch();
            Phone.Type("Usuário Instagram", "gabi.nunes");
            Phone.Tap("Procurar no Instagram");
            // Without signing in, an Instagram search opens the LoginInstaPage popup in place of
            // the lookup.
            TestPhone.Screen<LoginInstaPage>();
        }

        [Fact]
        public void LoggedOutMeusSeguidoresOnlyOffersTheLogin()
        {
            TestPhone.Start();
            // A wrong password leaves the user signed out with the login popup shown; the
            // background tap sent to it must close it before the start page's link can be tapped.
            TestPhone.SignIn("zalsatra.teste", "errada");
            var popup = TestPhone.Screen<LoginInstaPage>();
            Phone.Run(() => popup.SendBackgroundClicked());
            Phone.Tap("Clique aqui para continuar sem fazer login.");
            OpenSearch();
            // Queues false as the answer to the next question the phone asks, so the offer to log
            // in is declined.
            Phone.Answers.Enqueue(false);
            Phone.Tap("Meus seguidores");
            Phone.WaitLog("Deseja fazer login agora ?");
            // Settle lets pending work finish, so that a failure arriving late would show up in
            // Phone.Crashes.
            Phone.Settle();
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void OfflineTheFollowingListsSayTheyFailed()
        {
            TestPhone.StartSignedIn();
            // With the phone offline, opening the search page already fails its following-list
            // fetch and shows the try-again alert.
            Phone.Connected = false;
            OpenSearch();
            Phone.WaitLog("Desculpe, tente novamente");
            TestPhone.Screen<FavoritesItemPage>();
            // The log count taken before the tap is passed to WaitLog so it looks past the alert
            // already logged and waits for a new one.
            var count = Phone.LogCount;
            Phone.Tap("Meus seguidores");
            Phone.WaitLog("Desculpe, tente novamente", count);
            Phone.Settle();
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void PhoneContactsWithANumberAreListedByNameAndAddedWithTheCountryCode()
        {
            TestPhone.StartSignedIn();
            OpenSearch();
            Phone.Tap("Procurar da agenda telefônica");
            var contatos = TestPhone.Screen<ContatosPage>();
            // Cells come in list order: a contact with no name has a null FullName and comes
            // first, and the named contacts follow in alphabetical order.
            Phone.Run(() => Assert.Equal(new[] { null, "Beatriz Alves", "Juliana Prado", "Mariana Costa" },
                Phone.Cells(contatos.FindByName<ListView>("lstContacts")).Select(c => ((Favorites)c.BindingContext).FullName)));
            // The contacts that were read are kept in Application.Current.Properties under
            // Contatos.
            Assert.True(Phone.Run(() => Application.Current.Properties.ContainsKey("Contatos")));
            Phone.Type("Procurar", "jul");
            Phone.TapIcon("Juliana Prado", "ic_add.png");
            var edit = TestPhone.Screen<FavoritesItemEditPage>();
            // A contact added from the phone keeps its number with the country code and is marked
            // as having no Instagram.
            Assert.Equal("+5511987654321", edit.favorite.Number);
            Assert.False(edit.favorite.HasInstagram);
        }

        [Fact]
        public void ContactsWithoutPermissionAreRefused()
        {
            TestPhone.StartSignedIn();
            // With Phone.DenyPermissions set, the Permissions stub refuses the contacts request,
            // and the refusal alert must show.
            Phone.DenyPermissions = true;
            OpenSearch();
            Phone.Tap("Procurar da agenda telefônica");
            Phone.WaitLog("Permissão para acessar sua agenda não concedida.");
        }

        [Fact]
        public void MeusSeguidoresListsTheAccountsFollowedToAdd()
        {
            TestPhone.StartSignedIn();
            OpenSearch();
            Phone.Tap("Meus seguidores");
            TestPhone.Screen<MeusSeguidoresPage>();
            Phone.TapIcon("Eva Martins", "ic_add.png");
            // Adding from the followed-accounts page opens the edit page with that account's user
            // name filled in.
            Assert.Equal("eva.martins", TestPhone.Screen<FavoritesItemEditPage>().favorite.Username);
        }

        [Fact]
        public void TheProfileLikesMessagesAndDeletes()
        {
            TestPhone.StartSignedIn();
            // Add leaves the app on the Flertes list with the new favourite, so its name can be
            // tapped.
            Add("ana.souza", 3);
            Phone.Tap("Ana Souza");
            TestPhone.Screen<FavoritesItemPage>();
            Phone.Tap("Curtir última foto");
            Phone.WaitLog("Ultima foto curtida com sucesso");
            // Likes are checked on the fake network: liking the last photo marks media 2001 as
            // liked by user 1, and liking the last three adds 2002 and 2003.
            Assert.Equal(new[] { "2001" }, Network.Current.Media.Where(m => m.Likers.Contains(1)).Select(m => m.Pk));
            Phone.Tap("Curtir últimas 3 fotos");
            Phone.WaitLog("Ultimas 3 fotos curtidas com sucesso");
            Assert.Equal(new[] { "2001", "2002", "2003" }, Network.Current.Media.Where(m => m.Likers.Contains(1)).Select(m => m.Pk));
            Phone.Tap("Mensagem Whatsapp");
            // No number is stored for this favourite, so the WhatsApp message is refused.
            Phone.WaitLog("Precisa cadastrar o numero desta pessoa.");
            Phone.Tap("Excluir");
            TestPhone.Screen<FavoritesPage>();
            // Deleting returns to FavoritesPage and removes the only saved row.
            Assert.Empty(App.Database.GetItemsAsync().Result);
        }

        [Fact]
        public void TheProfileSaysALikeFailedOrOffersTheLogin()
        {
            TestPhone.StartSignedIn();
            // A favourite saved through TestPhone.Favorite under this user name cannot be liked,
            // and the failure shows as the try-again alert.
            TestPhone.Favorite("diego.rocha");
            TestPhone.Tab<FavoritesPage>("Flertes");
            Phone.Tap("diego.rocha");
            Phone.Tap("Curtir última foto");
            Phone.WaitLog("Desculpe, tente novamente");
            // Start is called again mid-test to restart the phone signed out, so that a like turns
            // into a login offer.
            TestPhone.Start();
            Phone.Tap("Clique aqui para continuar sem fazer login.");
            TestPhone.Favorite("ana.souza");
            TestPhone.Tab<FavoritesPage>("Flertes");
            Phone.Tap("ana.souza");
            Phone.Answers.Enqueue(false);
            Phone.Tap("Curtir últimas 3 fotos");
            Phone.WaitLog("Deseja fazer login agora ?");
            Phone.Settle();
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void TheEditPageChecksLooksUpAndSavesBackToTheProfile()
        {
            TestPhone.StartSignedIn();
            Add("ana.souza", 3);
            Phone.Tap("Ana Souza");
            var profile = TestPhone.Screen<FavoritesItemPage>();
            Phone.Run(() => Phone.Tap(profile.FindByName<Button>("btnEdit")));
            var edit = TestPhone.Screen<FavoritesItemEditPage>();
            // Tab page, profile and edit page: the edit page is pushed over the profile, giving a
            // stack of three.
            Phone.Run(() => Assert.Equal(3, Application.Current.MainPage.Navigation.NavigationStack.Count));
            // The third entry takes nine digits, and the result shows a day/month/year mask: the
            // first eight digits fill it as 12/03/1990 and the ninth is dropped once the mask runs
            // out.
            Phone.Type(2, "120319901");
            Phone.Run(() => Assert.Equal("12/03/1990", edit.FindByName<Entry>("entrybirthday").Text));
            // The first save fills the Instagram id and full name from the typed user name, and
            // the second is refused because no rating is set yet.
            Phone.Type(0, "eva.martins");
            Phone.Tap("Salvar");
            Phone.WaitFor(() => edit.favorite.IdInsta == "6" && edit.FindByName<Entry>("entryname").Text == "Eva Martins");
            Phone.Tap("Salvar");
            Phone.WaitLog("Você deve dar uma nota para seu flerte.");
            Phone.Run(() => edit.FindByName<Syncfusion.SfRating.XForms.SfRating>("rating").Value = 1);
            // The ic_search image opens the contacts page from the edit page, and picking a
            // contact there opens a second, separate edit page.
            Phone.Run(() => Phone.Tap(Phone.Find<Image>(i => (i.Source as FileImageSource)?.File == "ic_search.png")));
            TestPhone.Screen<ContatosPage>();
            Phone.TapIcon("Mariana Costa", "ic_add.png");
            var second = TestPhone.Screen<FavoritesItemEditPage>();
            Assert.NotSame(edit, second);
            Phone.Tap("Salvar");
            Phone.WaitLog("Salvo com sucesso.");
            // Saving on the second edit page comes back to the same profile page instance, not a
            // new one.
            Assert.Same(profile, TestPhone.Screen<FavoritesItemPage>());
            var saved = App.Database.GetItemsAsync().Result.Single();
            // The single saved row keeps the first page's user name, name, birthday and rating,
            // and takes only the picked contact's number.
            Assert.Equal(("eva.martins", "Eva Martins", "+5521998765432", "12/03/1990", 1.0), (saved.Username, saved.FullName, saved.Number, saved.Birthday, saved.Rating));
            // Both edit pages and the contacts page are gone from the stack, leaving only the tab
            // page and the profile.
            Phone.Run(() => Assert.Equal(new[] { "TabsPage", "FavoritesItemPage" }, Application.Current.MainPage.Navigation.NavigationStack.Select(p => p.GetType().Name)));
            Phone.Tap("Mensagem Whatsapp");
            // The WhatsApp button opens the WhatsApp send link built with the saved number.
            Phone.WaitFor(() => Phone.OpenedUris.Contains("https://api.whatsapp.com/send?phone=+5521998765432"));
        }

        [Fact]
        public void AFavouriteWithoutANameIsNotSaved()
        {
            TestPhone.StartSignedIn();
            OpenSearch();
            Phone.Tap("Procurar da agenda telefônica");
            TestPhone.Screen<ContatosPage>();
            // The contact without a name is picked by its number, so the edit page has no name and
            // the save is refused.
            Phone.TapIcon("11955554444", "ic_add.png");
            TestPhone.Screen<FavoritesItemEditPage>();
            Phone.Tap("Salvar");
            Phone.WaitLog("Você deve dar um nome ao seu flerte.");
        }

        [Fact]
        public void RefreshingContactsRereadsThePhone()
        {
            TestPhone.StartSignedIn();
            OpenSearch();
            Phone.Tap("Procurar da agenda telefônica");
            TestPhone.Screen<ContatosPage>();
            // Clearing the phone's contacts and refreshing from the toolbar must read the phone
            // again and report that there are none.
            Phone.Contacts.Clear();
            Phone.Toolbar();
            Phone.WaitLog("Sem contatos no telefone");
            Phone.DenyPermissions = true;
            // Clearing Granted as well as setting the deny flag makes the next refresh find no
            // granted permission, ask again and be refused.
            Phone.Granted.Clear();
            Phone.Toolbar();
            Phone.WaitLog("Permissão para acessar sua agenda não concedida.");
        }
    }
}
