/*
 * The start: the login screen, and continuing without login to the tabs.
 */
using System.Linq;
using StandIn;
using Xamarin.Forms;
using Xunit;
using Zalsatra.Views;

namespace Zalsatra.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheLoginScreen()
        {
            TestPhone.Start();
            TestPhone.Screen<LoginPage>();
            var screen = Phone.LogTail();
            Assert.Contains("   Entrar com Instagram", screen);
            Assert.Contains("   Clique aqui para continuar sem fazer login.", screen);
        }

        [Fact]
        public void ContinuingWithoutLoginOpensTheTabsLoggedOut()
        {
            TestPhone.Start();
            TestPhone.Screen<LoginPage>();
            Phone.Tap("Clique aqui para continuar sem fazer login.");
            // Tapping the continue-without-login text should open the tabs with the profile page
            // showing, so the test waits for LoggedUserPage directly with no Instagram or Facebook
            // step in between.
            var perfil = TestPhone.Screen<LoggedUserPage>();
            Phone.Run(() =>
            {
                // The profile page's Parent is cast to TabbedPage, and the tab titles are compared
                // in order, so reordering or renaming a tab fails this test.
                Assert.Equal(new[] { "Perfil", "Funções", "Flertes", "Próximos", "Config" }, ((TabbedPage)perfil.Parent).Children.Select(c => c.Title));
                // Without a signed-in user, the crush count and both follower counts show zero.
                Assert.Equal("0 flerte(s)", perfil.FindByName<Label>("lblcountcrush").Text);
                Assert.Equal("0", perfil.FindByName<Label>("lblfollowed_by").Text);
                Assert.Equal("0", perfil.FindByName<Label>("lblfollows").Text);
            });
            // Any crash recorded during the taps fails the test, even when every assertion above
            // passed.
            Assert.Empty(Phone.Crashes);
        }
    }
}
