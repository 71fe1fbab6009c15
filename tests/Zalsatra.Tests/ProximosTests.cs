/*
 * The Próximos tab: people who posted near the phone.
 */
using System.Linq;
using Com.OneSignal;
using StandIn;
using Xamarin.Forms;
using Xunit;
using Zalsatra.Views;
using InstaUser = Zalsatra.Models.InstaUser;

namespace Zalsatra.Tests
{
    /// <summary>
    /// Open starts signed in and switches to Próximos; Listed and PullAndWait read and refresh the
    /// same listView.
    /// </summary>
    public class ProximosTests
    {
        static PersonsNearPage Open()
        {
            TestPhone.StartSignedIn();
            return TestPhone.Tab<PersonsNearPage>("Próximos");
        }

        /// <summary>
        /// The alias at the top makes InstaUser mean Zalsatra.Models.InstaUser, which is the type
        /// each cell's BindingContext is cast to; names come back in display order.
        /// </summary>
        static string[] Listed(PersonsNearPage page) =>
            Phone.Run(() => Phone.Cells(page.FindByName<ListView>("listView")).Select(c => ((InstaUser)c.BindingContext).UserName).ToArray());

        /// <summary>Pulls the list down and waits for the spinner to stop.</summary>
        static void PullAndWait(PersonsNearPage page)
        {
            Phone.Pull();
            // A pull that changes nothing shows no new text to wait for, so the refresh spinner
            // stopping is the only sign it has ended.
            Phone.WaitFor(() => !page.FindByName<ListView>("listView").IsRefreshing);
        }

        [Fact]
        public void TheAuthorsNearThePhoneAreListedAfterTheCityIsTagged()
        {
            var page = Open();
            Phone.WaitLog("Pode ser que demore um pouco...");
            Phone.See("Puxe para atualizar");
            Assert.Equal(new[] { "ana.souza", "bruno.lima" }, Listed(page));
            // Finding people also sets the OneSignal tags to the phone's latitude, longitude and
            // city.
            Assert.Equal(("-23.5614", "-46.6559", "São Paulo"), (OneSignal.Current.Tags["Latitude"], OneSignal.Current.Tags["Longitude"], OneSignal.Current.Tags["Cidade"]));
        }

        [Fact]
        public void PullingShowsTheNextLocationSkippingOnesWithoutPosts()
        {
            var page = Open();
            Phone.See("Bruno Lima");
            // Each pull moves to the next location: first eva.martins and bruno.lima, then
            // ana.souza and gabi.nunes.
            Phone.Pull();
            Phone.See("Eva Martins");
            Assert.Equal(new[] { "eva.martins", "bruno.lima" }, Listed(page));
            Phone.Pull();
            Phone.See("Gabriela Nunes");
            Assert.Equal(new[] { "ana.souza", "gabi.nunes" }, Listed(page));
            // Past the last location the list stays; a new search starts from the nearest again.
            PullAndWait(page);
            Assert.Equal(new[] { "ana.souza", "gabi.nunes" }, Listed(page));
            // The toolbar button starts a new search from the nearest location, so the next pull
            // gives Eva Martins again.
            Phone.Toolbar();
            Phone.WaitFor(() => Listed(page).SequenceEqual(new[] { "ana.souza", "bruno.lima" }));
            Phone.Pull();
            Phone.See("Eva Martins");
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void PullingStopsWhenTheSearchWasCancelledOrTheNetworkIsGone()
        {
            TestPhone.StartSignedIn();
            // Queues false as the answer to the next question; the log then shows it was taken as
            // Cancelar.
            Phone.Answers.Enqueue(false);
            var page = TestPhone.Tab<PersonsNearPage>("Próximos");
            Phone.WaitLog("resposta: Cancelar");
            // The pull asks the question again, and false cancels it too; the toolbar search after
            // it still lists Bruno Lima.
            Phone.Answers.Enqueue(false);
            PullAndWait(page);
            Phone.Toolbar();
            Phone.See("Bruno Lima");
            Phone.Connected = false;
            // Offline, the pull ends without changing the list and without a crash.
            PullAndWait(page);
            Assert.Equal(new[] { "ana.souza", "bruno.lima" }, Listed(page));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void TheSelectedAuthorsAreLiked()
        {
            Open();
            // With nobody selected, tapping the functions icon only logs a message.
            Phone.Tap("ic_functions.png");
            Phone.WaitLog("Não possui nenhum usuário selecionado ainda.");
            Phone.TapIcon("Bruno Lima", "ic_unselected.png");
            Phone.TapIcon("Ana Souza", "ic_unselected.png");
            // Tapping Ana Souza again clears her selection, so only bruno.lima's 3001 is liked.
            Phone.TapIcon("Ana Souza", "ic_selected.png");
            Phone.Tap("ic_functions.png");
            Phone.WaitLog("Fotos curtidas com sucesso");
            Assert.Equal(new[] { "3001" }, TestPhone.Liked());
        }

        [Fact]
        public void AnAuthorIsAddedOrTheirProfileOpened()
        {
            Open();
            Phone.TapIcon("Bruno Lima", "ic_add.png");
            Assert.Equal("bruno.lima", TestPhone.Screen<FavoritesItemEditPage>().favorite.Username);
            // Pops the edit page, so the second tap lands on the list again.
            Phone.Run(() => Application.Current.MainPage.Navigation.PopAsync());
            Phone.Tap("Bruno Lima");
            Assert.Equal("@bruno.lima", TestPhone.Screen<WVInstaPage>().Title);
        }

        [Fact]
        public void TheLocationButtonSearchesFromWhereThePhoneIsNow()
        {
            var page = Open();
            Phone.See("Bruno Lima");
            // The search now starts from this position; the toolbar search lists the same people
            // the second pull did.
            Phone.Position = new PhonePosition { Latitude = -23.5874, Longitude = -46.6576, Locality = "São Paulo" };
            Phone.Toolbar();
            Phone.See("Gabriela Nunes");
            Assert.Equal(new[] { "ana.souza", "gabi.nunes" }, Listed(page));
        }

        [Fact]
        public void WithoutLocationPermissionPositionOrNetworkNothingIsSearched()
        {
            TestPhone.StartSignedIn();
            // With permission denied nothing is searched and a message is logged.
            Phone.DenyPermissions = true;
            TestPhone.Tab<PersonsNearPage>("Próximos");
            Phone.WaitLog("Localização não permitida");
            Phone.DenyPermissions = false;
            // With no position the toolbar search gives its own message; with the network off it
            // opens the connection-problem screen.
            Phone.Position = null;
            Phone.Toolbar();
            Phone.WaitLog("Não foi possível obter sua localização.");
            Phone.Connected = false;
            Phone.Toolbar();
            TestPhone.Screen<ConnectionProblemPage>();
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void LoggedOutProximosOffersTheLogin()
        {
            TestPhone.Start();
            Phone.Tap("Clique aqui para continuar sem fazer login.");
            TestPhone.Tab<PersonsNearPage>("Próximos");
            // Logged out, Próximos logs this message and then opens the login popup.
            Phone.WaitLog("É necessário que esteja logado no Instagram para usar essa função.");
            TestPhone.Screen<LoginInstaPage>();
        }
    }
}
