/*
 * The Perfil tab and the rankings it opens.
 */
using System.Linq;
using InstaSharper;
using InstaSharper.Classes.Models;
using StandIn;
using Xamarin.Forms;
using Xunit;
using Zalsatra.Views;

namespace Zalsatra.Tests
{
    /// <summary>
    /// Every test here but the logged-out one starts signed in. The Perfil tab is reached by
    /// opening Funções first; the rankings are opened from the screen reached after StartSignedIn.
    /// </summary>
    public class PerfilTests
    {
        [Fact]
        public void PerfilCountsTheFavouritesAndOpensTheSearchToAddOne()
        {
            TestPhone.StartSignedIn();
            TestPhone.Favorite("ana.souza");
            TestPhone.Tab<FunctionsPage>("Funções");
            TestPhone.Tab<LoggedUserPage>("Perfil");
            // The profile shows the number of favourites, here the single one added.
            Phone.See("1 flerte(s)");
            Phone.TapIcon("Add Flerte", "ic_personadd.png");
            Assert.Equal("Buscar flertes", TestPhone.Screen<FavoritesItemPage>().Title);
        }

        [Fact]
        public void OfflinePerfilShowsTheConnectionProblem()
        {
            TestPhone.StartSignedIn();
            // The network is off before the tabs are switched, so opening Perfil shows the
            // connection-problem screen.
            Phone.Connected = false;
            TestPhone.Tab<FunctionsPage>("Funções");
            TestPhone.Tab<LoggedUserPage>("Perfil");
            TestPhone.Screen<ConnectionProblemPage>();
        }

        [Fact]
        public void ChuvaDeLikesLikesTheNewestOfEachFavouriteAndNamesThePrivate()
        {
            TestPhone.StartSignedIn();
            TestPhone.Favorite("ana.souza");
            TestPhone.Favorite("carla.mendes");
            // diego.rocha is private; the other two each give one liked media, 2001 and 4001.
            TestPhone.Favorite("diego.rocha");
            TestPhone.Tab<FunctionsPage>("Funções");
            TestPhone.Tab<LoggedUserPage>("Perfil");
            Phone.TapIcon("Chuva de Likes", "ic_like1.png");
            Phone.WaitLog("Porém o(s) usuário(s) DIEGO.ROCHA é/são PRIVADO(S)");
            Assert.Equal(new[] { "2001", "4001" }, TestPhone.Liked());
        }

        [Fact]
        public void TripleLikeLikesTheThreeNewestOfEachFavourite()
        {
            TestPhone.StartSignedIn();
            // A one-star favourite still gets three likes from the Perfil tab, unlike Triple Like
            // on the Funções tab, which needs three stars.
            TestPhone.Favorite("ana.souza", 1);
            TestPhone.Tab<FunctionsPage>("Funções");
            TestPhone.Tab<LoggedUserPage>("Perfil");
            Phone.TapIcon("Triple Like", "ic_like3.png");
            Phone.WaitLog("Fotos curtidas com sucesso");
            Assert.Equal(new[] { "2001", "2002", "2003" }, TestPhone.Liked());
        }

        /// <summary>
        /// Reads the user names from the listView cells in display order; each cell's
        /// BindingContext must be an InstaUserShort, or the cast throws.
        /// </summary>
        static string[] Ranked(Page page) =>
            Phone.Run(() => Phone.Cells(page.FindByName<ListView>("listView")).Select(c => ((InstaUserShort)c.BindingContext).UserName).ToArray());

        [Fact]
        public void WhoCommentsMostIsRankedAndAddedFromTheRanking()
        {
            TestPhone.StartSignedIn();
            TestPhone.Favorite("bruno.lima");
            // A new post nobody has commented on yet.
            Network.Current.Media.Insert(0, new NetworkMedia { Pk = "1004", Owner = 1 });
            Phone.Tap("Conheça quem mais comenta");
            var ranking = TestPhone.Screen<RankingCommentPage>();
            Assert.Equal(new[] { "ana.souza", "bruno.lima", "eva.martins" }, Ranked(ranking));
            Phone.TapIcon("Bruno Lima", "ic_add.png");
            // bruno.lima is already a favourite, so adding him only logs this message and opens no
            // page.
            Phone.WaitLog("Usuário já existe no Banco de Dados");
            Phone.TapIcon("Ana Souza", "ic_add.png");
            // Adding someone new opens the edit page with that user name filled in.
            Assert.Equal("ana.souza", TestPhone.Screen<FavoritesItemEditPage>().favorite.Username);
        }

        [Fact]
        public void WhoLikesMostIsRankedAndOpensTheirProfile()
        {
            TestPhone.StartSignedIn();
            Phone.Tap("Conheça quem mais curte");
            var ranking = TestPhone.Screen<RankingLikesPage>();
            // This order differs from the comments ranking, so each ranking is checked against its
            // own data.
            Assert.Equal(new[] { "ana.souza", "eva.martins", "bruno.lima" }, Ranked(ranking));
            Phone.Tap("Eva Martins");
            // Tapping a ranked user opens WVInstaPage titled with "@" and the user name.
            Assert.Equal("@eva.martins", TestPhone.Screen<WVInstaPage>().Title);
        }

        [Fact]
        public void RankingsThatFailOfflineCloseTheirPopupAndWorkOnceOnline()
        {
            TestPhone.StartSignedIn();
            Phone.Connected = false;
            Phone.Tap("Conheça quem mais comenta");
            Phone.WaitLog("Desculpe, tente novamente");
            TestPhone.Screen<LoggedUserPage>();
            // Remembers how many log lines there are, because the same message was already logged;
            // WaitLog with count only counts lines after it.
            var count = Phone.LogCount;
            Phone.Tap("Conheça quem mais curte");
            Phone.WaitLog("Desculpe, tente novamente", count);
            TestPhone.Screen<LoggedUserPage>();
            Phone.Connected = true;
            // Back online, the same button opens the ranking, so the failure left nothing stuck.
            Phone.Tap("Conheça quem mais comenta");
            TestPhone.Screen<RankingCommentPage>();
        }

        [Fact]
        public void LoggedOutPerfilOffersTheLogin()
        {
            TestPhone.Start();
            Phone.Tap("Clique aqui para continuar sem fazer login.");
            Phone.Tap("Conheça quem mais curte");
            TestPhone.Screen<LoginInstaPage>();
        }
    }
}
