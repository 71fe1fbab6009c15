/*
 * Starts the app for a test as the head does, on a freshly turned-on stand-in phone with a fresh
 * data folder and the stand-in Instagram network as shipped, and signs in as a user would.
 */
using System;
using System.IO;
using System.Reflection;
using InstaSharper;
using StandIn;
using Xamarin.Forms;
using Xunit;
using Zalsatra.Linux;
using Zalsatra.Views;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalsatra.Tests
{
    static class TestPhone
    {
        public static App Start(string pagina = null)
        {
            Network.Load();
            foreach (var database in new[] { "database", "databaseFace", "databaseWhats" })
                typeof(App).GetField(database, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            App.Pagina = "";
            return Program.Launch(pagina, Path.Combine(Path.GetTempPath(), "zalsatra-test-" + Guid.NewGuid().ToString("N")));
        }

        public static T Screen<T>() where T : Page
        {
            Phone.WaitFor(() => Phone.Screen() is T);
            return (T)Phone.Run(() => Phone.Screen());
        }
    }
}
