/*
 * Offers a one-time choice between signing in through an OAuth2 flow or declining it, and both
 * paths end by replacing the app's main page with a tabbed navigation page built from the
 * IInstaApi given to the constructor. Tapping the sign-in bar builds an authenticator, wires its
 * Completed and Error events and hands it to the login presenter. The Completed handler then
 * fetches the profile, sends the JSON to the backend, deletes the stored account and records the
 * login time. Declining records only the decline time. Both paths insert or update the single
 * FaceLogged record through App.DatabaseFace, and all handlers share one loading popup that each
 * pushes before its work and removes afterwards.
 */
using System;
using System.Linq;
using InstaSharper.API;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using System.Net.Http;
using Zalsatra.Models;
using Xamarin.Forms.Xaml;
using Zalsatra.Services;

using Plugin.Connectivity;

using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;


namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPageFacebook : ContentPage
    {
        /// <summary>
        /// Found once at construction and, if still present after a successful sign-in, deleted
        /// from storeFace.
        /// </summary>
        Account accountFace;
        AccountStore storeFace;
        /// <summary>
        /// Static, so the IInstaApi from the most recently built instance is the one forwarded to
        /// TabsPage.
        /// </summary>
        private static IInstaApi _instaApi;

        ApiAzureCall apiAzurecall = new ApiAzureCall();

        /// <summary>
        /// One popup instance shared by every handler; each PushAsync is paired with a
        /// RemovePageAsync on this same object.
        /// </summary>
        LoadingPage popupPage = new LoadingPage("Carregando informações...");

        public LoginPageFacebook(IInstaApi instaApi)
        {
            InitializeComponent();
            BindingContext = this;

            storeFace = AccountStore.Create();
            // The first stored account for FaceConstants.AppName, or null when none has been
            // saved.
            accountFace = storeFace.FindAccountsForService(FaceConstants.AppName).FirstOrDefault();

            if (accountFace == null)
            {
                accountFace = AccountStore.Create().FindAccountsForService(FaceConstants.AppName).FirstOrDefault();
            }

            _instaApi = instaApi;

            // The two StackLayouts named stack and stackDenie in the XAML act as the two choices,
            // each firing on a single tap.
            var tapGestureRecognizer = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };

            stack.GestureRecognizers.Add(tapGestureRecognizer);
            tapGestureRecognizer.Tapped += OnLoginClickedFace;

            var tapGestureRecognizer2 = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };
            stackDenie.GestureRecognizers.Add(tapGestureRecognizer2);
            tapGestureRecognizer2.Tapped += DenieLoginFacebook;
        }

        #region EventHandlers

        public async void DenieLoginFacebook(object sender, EventArgs e)
        {
            await PopupNavigation.PushAsync(popupPage, true);

            // Null when no record exists yet: the first decline creates the record, and later
            // declines overwrite lastDenieLogin on the same row.
            var dbFace = await App.DatabaseFace.GetFaceLogged();

            if (dbFace == null)
            {
                dbFace = new FaceLogged()
                {
                    lastDenieLogin = DateTime.Now
                };

                // add to database
                await App.DatabaseFace.InsertFacebookLogged(dbFace);
            }
            else
            {
                dbFace.lastDenieLogin = DateTime.Now;
                await App.DatabaseFace.UpdateFacebookLogged(dbFace);
            }

            BindingContext = this;

            // Setting MainPage replaces the whole navigation root, so this page is left behind
            // rather than pushed under the tabs.
            Application.Current.MainPage = new NavigationPage(new TabsPage(_instaApi))
                                                                                    {
                                                                                        BarBackgroundColor = Color.FromHex("7bb0df")
                                                                                    };

            await PopupNavigation.RemovePageAsync(popupPage, true);
        }

        public async void OnLoginClickedFace(object sender, EventArgs e)
        {
            // When offline, ConnectionProblemPage is shown instead and no authenticator is
            // created.
            if (CrossConnectivity.Current.IsConnected)
            {
                await PopupNavigation.PushAsync(popupPage, true);
                BindingContext = this;

                var auth = new OAuth2Authenticator(
                    FaceConstants.ClientId,
                    FaceConstants.Scope,
                    new Uri(FaceConstants.AuthorizeUrl),
                    new Uri(FaceConstants.RedirectUrl),
                    null,
                    false);

                auth.Completed += OnAuthCompletedFace;
                auth.Error += OnAuthErrorFace;

                // Held in a public static field so the authenticator stays reachable after this
                // handler returns.
                AuthenticationState.Authenticator = auth;

                var pres = new OAuthLoginPresenter();
                pres.Login(auth);

                // The popup is removed as soon as the presenter starts; the outcome arrives later
                // through OnAuthCompletedFace or OnAuthErrorFace.
                await PopupNavigation.RemovePageAsync(popupPage, true);
            }
            else
            {
                await PopupNavigation.PushAsync(new ConnectionProblemPage(), true);
            }            
        }

        public async void OnAuthCompletedFace(object sender, AuthenticatorCompletedEventArgs e)
        {
            await PopupNavigation.PushAsync(popupPage, true);

            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                // Detaching first means this authenticator no longer calls into this page after it
                // has reported once.
                authenticator.Completed -= OnAuthCompletedFace;
                authenticator.Error -= OnAuthErrorFace;
            }

            // If the user cancels, IsAuthenticated is false: nothing is stored, the page stays
            // open, and only the popup is removed.
            if (e.IsAuthenticated)
            {
                // If the user is authenticated, request their basic user data from Facebook
                var request = new OAuth2Request(
                    "GET",
                    new Uri("https://graph.facebook.com/v3.2/me?fields=id,name,birthday,email,events.since(" + DateTime.Now.ToString("yyyy-MM-dd") + "),likes{category,name,current_location,"+
                    "emails,fan_count,hometown,location,website},age_range,gender"),
                    null,
                    e.Account);
                

                // The request is signed with e.Account and asks for today's date in yyyy-MM-dd
                // form as the events.since value; the raw JSON text then goes unchanged to
                // SendUserFacebookLogin on a thread-pool thread. When either fails, the user stays
                // on this page to try again.
                try
                {
                    var response = await request.GetResponseAsync();
                    string jsonResponse = response.GetResponseText();

                    await Task.Run(() => apiAzurecall.SendUserFacebookLogin(jsonResponse));
                }
                catch (Exception)
                {
                    await PopupNavigation.RemovePageAsync(popupPage, true);
                    await DisplayAlert("Erro", "Erro inesperado. Provavelmente falta de conexão. Tente novamente daqui a uns minutos", "OK");
                    return;
                }

                if (accountFace != null)
                {
                    // Removes the account found at construction from the store under
                    // FaceConstants.AppName.
                    storeFace.Delete(accountFace, FaceConstants.AppName);
                }

                try
                {
                    // Same insert-or-update as the decline path, but on DtLoggedFace; any
                    // exception from the database is caught here, so navigation to the tabs still
                    // follows.
                    var db = await App.DatabaseFace.GetFaceLogged();

                    if (db == null)
                    {
                        var face = new FaceLogged()
                        {
                            DtLoggedFace = DateTime.Now
                        };

                        // add to database
                        await App.DatabaseFace.InsertFacebookLogged(face);
                    }
                    else
                    {
                        db.DtLoggedFace = DateTime.Now;
                        await App.DatabaseFace.UpdateFacebookLogged(db);

                    }
                }
                catch (Exception)
                { }
                

                Application.Current.MainPage = new NavigationPage(new TabsPage(_instaApi))
                {
                    BarBackgroundColor = Color.FromHex("7bb0df")
                };
            }
            await PopupNavigation.RemovePageAsync(popupPage, true);
        }

        #endregion
        /// <summary>
        /// On error the handlers are detached and the popup removed if it is still shown, leaving
        /// the user on this page to tap again.
        /// </summary>
        public async void OnAuthErrorFace(object sender, AuthenticatorErrorEventArgs e)
        {
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompletedFace;
                authenticator.Error -= OnAuthErrorFace;
            }

            if (PopupNavigation.Instance.PopupStack.Contains(popupPage))
                await PopupNavigation.RemovePageAsync(popupPage, true);
        }
                     
        public class AuthenticationState
        {
            public static OAuth2Authenticator Authenticator;
        }
    }
}
