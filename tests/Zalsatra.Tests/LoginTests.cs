/*
 * The way in: the login popup and its results, the Facebook step, a later start with saved
 * credentials, and a start from a notification.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Backend;
using Com.OneSignal;
using InstaSharper;
using Rg.Plugins.Popup.Services;
using StandIn;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;
using Xunit;
using Zalsatra.Views;

namespace Zalsatra.Tests
{
    /// <summary>
    /// A second TestPhone.Start given Phone.DataFolder starts the app again over the data the first
    /// start left behind. That is how these tests cover later starts and starts from a
    /// notification.
    /// </summary>
    public class LoginTests
    {
        [Fact]
        public void RightPasswordGoesThroughTheFacebookStepToTheAccountsCounts()
        {
            TestPhone.Start();
            // SignIn without arguments gets through to the Facebook step; the tests for failures
            // pass a user name and password.
            TestPhone.SignIn();
            TestPhone.Screen<LoginPageFacebook>();
            Phone.Tap("Não desejo logar no Facebook agora.");
            var perfil = TestPhone.Screen<LoggedUserPage>();
            // Waits on the followers label first, so the other labels are read only after the
            // counts have been filled in.
            Phone.WaitFor(() => perfil.FindByName<Label>("lblfollowed_by").Text == "4");
            Phone.Run(() =>
            {
                Assert.Equal("4", perfil.FindByName<Label>("lblfollows").Text);
                Assert.Equal("3", perfil.FindByName<Label>("lblmediacount").Text);
                // The signed-in user name is kept in Application.Current.Properties under
                // "Usuario".
                Assert.Equal("zalsatra.teste", Application.Current.Properties["Usuario"]);
            });
            // Declining Facebook leaves lastDenieLogin set to something other than the default;
            // .Result blocks until the database call ends.
            Assert.NotEqual(default, App.DatabaseFace.GetFaceLogged().Result.lastDenieLogin);
        }

        [Fact]
        public void ALaterStartSignsInBySelfAndSkipsTheFacebookStep()
        {
            TestPhone.StartSignedIn();
            // Starts again over the first start's data folder, the way a later launch of the app
            // would.
            TestPhone.Start(dataFolder: Phone.DataFolder);
            TestPhone.Screen<LoggedUserPage>();
            // Neither login page name appears in the log, so neither popup was shown on the second
            // start.
            Assert.DoesNotContain(Phone.LogTail(), l => l.Contains("LoginInstaPage") || l.Contains("LoginPageFacebook"));
        }

        [Fact]
        public void AnUnknownUserIsToldToCheckInstagram()
        {
            TestPhone.Start();
            TestPhone.SignIn("ninguem.aqui", "senha123");
            // An unknown user gets the check-Instagram message, and the login popup can be opened
            // again afterwards without a crash.
            Phone.WaitLog("Entre no Instagram e veja se há alguma verificação por favor.");
            Phone.Tap("Entrar com Instagram");
            TestPhone.Screen<LoginInstaPage>();
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void AWrongPasswordIsForgottenAndTheLoginPopupComesBack()
        {
            TestPhone.Start();
            TestPhone.SignIn("zalsatra.teste", "errada");
            Phone.WaitLog("Usuário ou senha incorretos.");
            TestPhone.Screen<LoginInstaPage>();
            // After a wrong password the "Senha" key is gone from Properties, so it cannot be used
            // at the next start.
            Phone.Run(() => Assert.False(Application.Current.Properties.ContainsKey("Senha")));
        }

        [Fact]
        public void TwoFactorTriesTheInstagramApp()
        {
            TestPhone.Start();
            TestPhone.SignIn("fabio.dois", "senha123");
            Phone.WaitLog("Autenticação em 2 fatores requerida.");
            Phone.WaitLog("LINK SEM APP NO TELEFONE: instagram://user?username=fabio.dois");
            Phone.Tap("Entrar com Instagram");
            TestPhone.Screen<LoginInstaPage>();
        }

        [Fact]
        public void ThePrivacyPolicyOpensFromTheLoginPopupAndCloses()
        {
            TestPhone.Start();
            Phone.Tap("Entrar com Instagram");
            Phone.Tap("Politica de Privacidade");
            TestPhone.Screen<PoliticaPrivacPopup>();
            Phone.Tap("Ok");
            TestPhone.Screen<LoginInstaPage>();
            Phone.Tap("Politica de Privacidade");
            var politica = TestPhone.Screen<PoliticaPrivacPopup>();
            // SendBackgroundClicked stands for a tap outside the popup, which closes it the same
            // way Ok does.
            Phone.Run(() => politica.SendBackgroundClicked());
            TestPhone.Screen<LoginInstaPage>();
        }

        [Fact]
        public void SigningInWithFacebookSendsTheProfileToTheBackend()
        {
            // The BackendServer only lives inside the using block, so it is disposed when the test
            // ends.
            using (var backend = new BackendServer())
            {
                TestPhone.Start();
                TestPhone.SignIn();
                TestPhone.Screen<LoginPageFacebook>();
                Phone.Tap("Entrar com Facebook");
                // OpenPage is set once the OAuth page is showing; signing in before that would
                // have no page to answer.
                Phone.WaitFor(() => OAuthLoginPresenter.OpenPage != null);
                // The Account gives the OAuth result the id and name fields that the backend
                // request is checked for.
                Phone.Run(() => OAuthLoginPresenter.SignIn(new Account("maria", new Dictionary<string, string> { ["id"] = "77", ["name"] = "Maria Silva" })));
                TestPhone.Screen<LoggedUserPage>();
                // Exactly one request must reach the backend, and it must carry the name as JSON.
                Phone.WaitFor(() => backend.Received.Count == 1);
                Assert.Contains("\"name\":\"Maria Silva\"", backend.Received[0]);
                // A completed Facebook sign-in sets DtLoggedFace.
                Assert.NotEqual(default, App.DatabaseFace.GetFaceLogged().Result.DtLoggedFace);
            }
        }

        [Fact]
        public void AFacebookErrorOrALostConnectionLeavesTheFacebookStepToTryAgain()
        {
            TestPhone.Start();
            TestPhone.SignIn();
            TestPhone.Screen<LoginPageFacebook>();
            Phone.Tap("Entrar com Facebook");
            Phone.WaitFor(() => OAuthLoginPresenter.OpenPage != null);
            // Reports an OAuth error on the open page; Settle lets the app handle it before
            // crashes are checked.
            Phone.Run(() => OAuthLoginPresenter.OpenPage.OnError("Falha no login"));
            Phone.Settle();
            Assert.Empty(Phone.Crashes);
            Phone.Tap("Entrar com Facebook");
            Phone.WaitFor(() => OAuthLoginPresenter.OpenPage != null);
            // The network goes off after the OAuth page has opened but before the sign-in result
            // arrives.
            Phone.Connected = false;
            Phone.Run(() => OAuthLoginPresenter.SignIn(new Account("maria", new Dictionary<string, string> { ["id"] = "77" })));
            Phone.WaitLog("Erro inesperado. Provavelmente falta de conexão.");
            // The app stays on the Facebook step so the user can try again.
            TestPhone.Screen<LoginPageFacebook>();
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void OfflineTheFacebookStepShowsTheConnectionProblem()
        {
            TestPhone.Start();
            TestPhone.SignIn();
            TestPhone.Screen<LoginPageFacebook>();
            // Offline before Entrar com Facebook is tapped, so the connection-problem screen opens
            // instead of OAuth, and Fechar goes back to the Facebook step.
            Phone.Connected = false;
            Phone.Tap("Entrar com Facebook");
            TestPhone.Screen<ConnectionProblemPage>();
            Phone.Tap("Fechar");
            TestPhone.Screen<LoginPageFacebook>();
        }

        /// <summary>
        /// Each case gives the notification's page key and the title of the tab it must open.
        /// </summary>
        [Theory]
        [InlineData("funcoes", "Funções")]
        [InlineData("flertes", "Flertes")]
        [InlineData("proximos", "Próximos")]
        public void ANotificationOpensItsTabSignedInWithTheSavedLogin(string pagina, string tab)
        {
            TestPhone.StartSignedIn();
            // Starts again with the saved data and the notification's page key.
            TestPhone.Start(pagina, Phone.DataFolder);
            // Screen() can be null while the app is still starting, hence `?.`.
            Phone.WaitFor(() => Phone.Screen()?.Title == tab);
            TestPhone.Tab<PersonsNearPage>("Próximos");
            // Próximos lists Bruno Lima and never logs the must-be-logged-in message, so the saved
            // login was used.
            Phone.See("Bruno Lima");
            Assert.DoesNotContain(Phone.LogTail(), l => l.Contains("É necessário que esteja logado"));
        }

        [Fact]
        public void ANotificationStartWithoutASavedSessionLogsInAgainAndSavesIt()
        {
            TestPhone.StartSignedIn();
            // state.bin in the data folder is the saved session; deleting it makes the
            // notification start log in again.
            var state = Path.Combine(Phone.DataFolder, "state.bin");
            File.Delete(state);
            TestPhone.Start("proximos", Phone.DataFolder);
            Phone.See("Bruno Lima");
            // The file is back after the notification start, so the new session was saved.
            Assert.True(File.Exists(state));
            // The password was changed on Instagram since: the tabs open logged out.
            File.Delete(state);
            // User 1's password is changed on the network side, so the saved credentials no longer
            // work.
            Network.Current.User(1).Password = "trocada";
            TestPhone.Start("proximos", Phone.DataFolder);
            Phone.WaitLog("É necessário que esteja logado no Instagram para usar essa função.");
        }

        [Fact]
        public void ANotificationWithoutDataOpensTheLoginScreen()
        {
            TestPhone.Start();
            // The notification opened with an empty dictionary, which has no page key.
            OneSignal.OpenedWith = new Dictionary<string, object>();
            var app = Phone.Run(() => new App());
            // The App is constructed inside Phone.Run; its main page is a NavigationPage whose
            // current page must be LoginPage.
            Assert.IsType<LoginPage>(((NavigationPage)app.MainPage).CurrentPage);
        }
    }
}
