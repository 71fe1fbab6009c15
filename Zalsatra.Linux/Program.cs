/*
 * The app's head on the stand-in phone: turns the phone on, registers the platform parts of the
 * app, creates the real App, sends it Start and shows its main page. It runs until standard input
 * closes, as a user closing the app; meanwhile each line read is what the user does:
 *   tap TEXT | icon FILE TEXT (the icon beside TEXT) | tab TITLE | rate N (stars) |
 *   type FIELD=TEXT (FIELD: a placeholder, or the field's number on the screen from 0) |
 *   answer yes|no (for the next alert) | pull | toolbar | outside | back |
 *   offline | online | deny | allow (the permission requests that follow) |
 *   signin NAME (on the open Facebook page) | cancel (that page) | screen
 * Option: --pagina funcoes|flertes|proximos starts the app from a tapped notification with that
 * "Pagina".
 */
using System;
using System.Collections.Generic;
using Com.OneSignal;
using Rg.Plugins.Popup.Pages;
using StandIn;
using Syncfusion.SfRating.XForms;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;
using Zalsatra.Services;

namespace Zalsatra.Linux
{
    public static class Program
    {
        /// <summary>Starts the app on a freshly turned-on phone, opened from a notification with this "Pagina" when one is given.</summary>
        public static App Launch(string pagina = null, string dataFolder = null)
        {
            Phone.Start(dataFolder);
            DependencyService.Register<IFileHelper, FileHelper>();
            DependencyService.Register<IUserContactsService, UserContactsService>();
            OneSignal.OpenedWith = pagina == null ? null : new Dictionary<string, object> { ["Pagina"] = pagina };
            return Phone.Run(() =>
            {
                var app = new App();
                Phone.Show(app);
                app.SendStart();
                return app;
            });
        }

        public static void Main(string[] args)
        {
            var option = Array.IndexOf(args, "--pagina");
            var app = Launch(option >= 0 && option + 1 < args.Length ? args[option + 1] : null);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try { Act(line.Trim()); }
                catch (Exception ex) { Console.WriteLine((ex.InnerException ?? ex).Message); }
            }
            Phone.Run(() => app.SendSleep());
        }

        static void Act(string line)
        {
            var word = line.Split(' ')[0];
            var rest = line.Substring(word.Length).Trim();
            switch (word)
            {
                case "tap": Phone.Tap(rest); break;
                case "icon":
                    var icon = rest.Split(new[] { ' ' }, 2);
                    Phone.TapIcon(icon[1], icon[0]);
                    break;
                case "type":
                    var field = rest.Split(new[] { '=' }, 2);
                    if (int.TryParse(field[0], out var number)) Phone.Type(number, field[1]);
                    else Phone.Type(field[0], field[1]);
                    break;
                case "tab": Phone.TapTab(rest); break;
                case "rate": Phone.Run(() => Phone.Find<SfRating>().Value = int.Parse(rest)); break;
                case "offline": case "online": Phone.Connected = word == "online"; break;
                case "deny": case "allow": Phone.DenyPermissions = word == "deny"; break;
                case "answer": Phone.Answers.Enqueue(rest == "yes"); break;
                case "pull": Phone.Pull(); break;
                case "toolbar": Phone.Toolbar(); break;
                case "outside": Phone.Run(() => (Phone.Screen() as PopupPage)?.SendBackgroundClicked()); break;
                case "back": Phone.Run(() => Application.Current.MainPage.Navigation.PopAsync()); break;
                case "signin": Phone.Run(() => OAuthLoginPresenter.SignIn(new Account(rest, new Dictionary<string, string> { ["id"] = rest.GetHashCode().ToString("x"), ["name"] = rest }))); break;
                case "cancel": Phone.Run(() => OAuthLoginPresenter.Cancel()); break;
                case "screen": Phone.Run(() => Phone.Print(Phone.Screen())); break;
                default: Console.WriteLine("?"); break;
            }
        }
    }
}
