/*
 * Starts the app for a test as the head does, on a freshly turned-on stand-in phone with a fresh
 * data folder and the stand-in Instagram network as shipped, and signs in as a user would.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using InstaSharper;
using StandIn;
using Xamarin.Forms;
using Xunit;
using Zalsatra.Linux;
using Zalsatra.Models;
using Zalsatra.Views;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalsatra.Tests
{
    static class TestPhone
    {
        /// <summary>A fresh install, or a restart of the app installed in that data folder.</summary>
        public static App Start(string pagina = null, string dataFolder = null)
        {
            Phone.Settle();
            if (dataFolder == null) Network.Load();
            // The app keeps its databases in statics: a fresh install opens its own.
            foreach (var database in new[] { "database", "databaseFace", "databaseWhats" })
                typeof(App).GetField(database, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            App.Pagina = "";
            return Program.Launch(pagina, dataFolder ?? Path.Combine(Path.GetTempPath(), "zalsatra-test-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>Signs in through the login page's popup.</summary>
        public static void SignIn(string user = "zalsatra.teste", string password = "senha123")
        {
            Screen<LoginPage>();
            Phone.Tap("Entrar com Instagram");
            Screen<LoginInstaPage>();
            Phone.Type("Usuário", user);
            Phone.Type("Senha", password);
            Phone.Tap("Entrar");
        }

        /// <summary>A fresh install, signed in, past the Facebook step, on the tabs.</summary>
        public static LoggedUserPage StartSignedIn()
        {
            Start();
            SignIn();
            Screen<LoginPageFacebook>();
            Phone.Tap("Não desejo logar no Facebook agora.");
            return Screen<LoggedUserPage>();
        }

        /// <summary>Saves a favourite as the edit page does.</summary>
        public static void Favorite(string username, double rating = 3) =>
            App.Database.SaveItemAsync(new Favorites { Username = username, FullName = username, Rating = rating, DtInclusao = "01/02/2026 10:00:00" }).Wait();

        /// <summary>The media the signed-in user has liked, newest first.</summary>
        public static string[] Liked() => Network.Current.Media.Where(m => m.Likers.Contains(1)).Select(m => m.Pk).ToArray();

        /// <summary>Taps the tab with this title.</summary>
        public static T Tab<T>(string title) where T : Page => (T)Phone.TapTab(title);

        public static T Screen<T>() where T : Page
        {
            T page = null;
            Phone.WaitFor(() => (page = Phone.Screen() as T) != null);
            return page;
        }
    }
}
