/*
 * Starts the app: registers the Syncfusion licence, starts OneSignal with a handler that records
 * which tab a tapped notification asks for, and chooses the first screen from that record, either
 * a TabsPage with the matching tab selected or the login page. Login builds the InstaSharper
 * client, restores a saved session from state.bin when one exists, logs in when it has to, and
 * writes the session back to disk; a failed login leaves no client. The three database
 * properties are created lazily and all open the same Database.db3 file.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using Xamarin.Forms;
using InstaSharper.API;
using InstaSharper.Classes;
using InstaSharper.API.Builder;
using InstaSharper.Logger;
using Zalsatra.Data;
using Zalsatra.Views;
using Zalsatra.Services;
using Com.OneSignal.Abstractions;
using Com.OneSignal;

namespace Zalsatra
{
    public partial class App : Application
    {
        static FavoritesDatabase database;
        static FaceUserDatabase databaseFace;
        static WhatsDatabase databaseWhats;
        /// <summary>
        /// Written by the notification handler and read by the constructor; an empty value means
        /// the app starts at the login page.
        /// </summary>
        public static string Pagina = "";

        /// <summary>
        /// Static, so the client built by Login is the one handed to TabsPage.
        /// </summary>
        private static IInstaApi _instaApi;
        string usuario;
        string senha;

        public App() //Todos os códigos terão que passar por aqui
        {
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            InitializeComponent();

            // The opened handler is attached in this chain before EndInit so that tapped
            // notifications reach OnHandleNotificationOpened.
            OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID").HandleNotificationOpened(OnHandleNotificationOpened).EndInit();
            OneSignal.Current.PromptLocation();

            // Mapping: "funcoes" selects child 1, "flertes" child 2 and "proximos" child 3; any
            // other non-empty value opens the tabbed page on its default tab.
            if (!string.IsNullOrEmpty(Pagina)) {
                // With a saved login (the keys LoginPage reads), the tabs get a signed-in client.
                if (Properties.ContainsKey("Usuario") && Properties.ContainsKey("Senha")) {
                    usuario = Convert.ToString(Properties["Usuario"]);
                    senha = Convert.ToString(Properties["Senha"]);
                    Task.Run(Login).Wait();
                }
                var tabbedPage = new TabsPage(_instaApi);

                if (Pagina == "funcoes") {
                    tabbedPage.CurrentPage = tabbedPage.Children[1];
                } else if (Pagina == "flertes") {
                    tabbedPage.CurrentPage = tabbedPage.Children[2];
                } else if (Pagina == "proximos") {
                    tabbedPage.CurrentPage = tabbedPage.Children[3];
                }

                MainPage = new NavigationPage(tabbedPage) {
                    BarBackgroundColor = Color.FromHex("7bb0df"),
                    BarTextColor = Color.White,
                };
            } else {
                MainPage = new NavigationPage(new LoginPage());
            }
        }

        private void OnHandleNotificationOpened(OSNotificationOpenedResult result)
        {
            // A notification without a "Pagina" entry, or without any data, leaves the previous
            // value in place.
            if (result.notification.payload.additionalData?.ContainsKey("Pagina") == true) {
                Pagina = result.notification.payload.additionalData["Pagina"].ToString();
            }
        }

        public async Task Login()
        {
            var userSession = new UserSessionData
            {
                UserName = usuario,
                Password = senha
            };
            // Minimum and maximum are both 2 seconds, so each request waits a fixed 2 seconds.
            var delay = RequestDelay.FromSeconds(2, 2);

            _instaApi = InstaApiBuilder.CreateBuilder()
                .SetUser(userSession)
                .UseLogger(new DebugLogger(LogLevel.Exceptions))
                .SetRequestDelay(delay)
                .Build();

            // our session handling
            var stateFile = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "state.bin");
            // A missing or unreadable file is not fatal: the error goes to the console and a fresh
            // login follows below.
            try
            {
                if (File.Exists(stateFile))
                {
                    using (var fs = File.OpenRead(stateFile)) {
                        _instaApi.LoadStateDataFromStream(fs);
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine(ex); }
            // end session handling

            // A failed login leaves the tabs without a client, as when the user skips the login.
            if (!_instaApi.IsUserAuthenticated && !(await _instaApi.LoginAsync()).Succeeded) {
                _instaApi = null;
            } else {
                // signed in, by the saved session or by this login: save the state
                var state = _instaApi.GetStateDataAsStream();
                using (var fileStream = File.Create(stateFile))
                {
                    // Rewinds the stream so CopyTo copies it from the first byte; File.Create has
                    // already emptied any older state.bin.
                    state.Seek(0, SeekOrigin.Begin);
                    state.CopyTo(fileStream);
                }
            }
        }

        protected override void OnStart()
        {
            OneSignal.Current.RegisterForPushNotifications();
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        public static FavoritesDatabase Database {
            get {
                // Built on first read and reused afterwards; the path comes from the platform's
                // IFileHelper service.
                if (database == null) {
                    database = new FavoritesDatabase(DependencyService.Get<IFileHelper>().GetLocalFilePath("Database.db3"));
                }
                return database;
            }
        }

        public static FaceUserDatabase DatabaseFace {
            get {
                if (databaseFace == null) {
                    // Same Database.db3 path as Database and DatabaseWhats, so their tables share
                    // one file.
                    databaseFace = new FaceUserDatabase(DependencyService.Get<IFileHelper>().GetLocalFilePath("Database.db3"));
                }
                return databaseFace;
            }
        }

        public static WhatsDatabase DatabaseWhats {
            get {
                if (databaseWhats == null) {
                    databaseWhats = new WhatsDatabase(DependencyService.Get<IFileHelper>().GetLocalFilePath("Database.db3"));
                }
                return databaseWhats;
            }
        }
    }
}
