/*
 * The Funções tab: likes and comments for every favourite, and the WhatsApp messages.
 */
using System.Linq;
using InstaSharper;
using StandIn;
using Syncfusion.SfRadialMenu.XForms;
using Xamarin.Forms;
using Xunit;
using Zalsatra.Views;

namespace Zalsatra.Tests
{
    /// <summary>
    /// Each test drives the app through the TestPhone and Phone helpers. It then checks one of
    /// three things: the log text the app shows, the screen it lands on, or what ends up in the
    /// shared Network.Current data, where Commented reads the comments.
    /// </summary>
    public class FuncoesTests
    {
        /// <summary>
        /// Starts signed in and opens the tab right away, so no favourites are added. Tests that
        /// need favourites call StartSignedIn and TestPhone.Favorite themselves and only then
        /// Funcoes, so the favourites exist before the tab is opened.
        /// </summary>
        static FunctionsPage Open()
        {
            TestPhone.StartSignedIn();
            return Funcoes();
        }

        /// <summary>Opens the tab and waits, as a user does, until it has loaded.</summary>
        static FunctionsPage Funcoes()
        {
            // Tab is given both the page type and the tab title "Funções" to switch to.
            var page = TestPhone.Tab<FunctionsPage>("Funções");
            // The first WhatsApp template text serves as the sign that the tab has finished
            // loading; the WhatsApp test later taps this same text.
            Phone.See("Que tal tomarmos um café essa semana?");
            return page;
        }

        /// <summary>
        /// Returns the Pk of each media in Network.Current.Media, in list order, that has a comment
        /// by author 1 with exactly this text. Callers compare the result with a whole array, so an
        /// extra match or a different order fails the test.
        /// </summary>
        static string[] Commented(string text) => Network.Current.Media.Where(m => m.Comments.Any(c => c.Author == 1 && c.Text == text)).Select(m => m.Pk).ToArray();

        [Fact]
        public void TheRadialMenusStayOpen()
        {
            var page = Open();
            // Finds the image whose file source is ic_instagram.png; with the `as` cast and `?.`,
            // images with another kind of source compare as null and are skipped instead of
            // throwing.
            Phone.Run(() => Phone.Tap(Phone.Find<Image>(i => (i.Source as FileImageSource)?.File == "ic_instagram.png")));
            // Both named radial menus must be open in the same check, read inside Phone.Run like
            // the other UI reads here.
            Phone.Run(() => Assert.True(page.FindByName<SfRadialMenu>("radialMenu1").IsOpen && page.FindByName<SfRadialMenu>("radialMenu2").IsOpen));
        }

        [Fact]
        public void ComentarCommentsTheNewestOfEachFavouriteAndNamesThePrivate()
        {
            TestPhone.StartSignedIn();
            TestPhone.Favorite("ana.souza");
            TestPhone.Favorite("diego.rocha");
            Funcoes();
            Phone.TapIcon("Comentar", "ic_comment.png");
            TestPhone.Screen<ComentarioInstaPage>();
            // "Ex: Linda foto! ", trailing space included, picks the entry to type into; the
            // Curtir + Comentar test uses the same one.
            Phone.Type("Ex: Linda foto! ", "Que foto!");
            Phone.Tap("Enviar");
            // With diego.rocha favourited too, the app names the private user in upper case in its
            // message but still comments on the other favourite.
            Phone.WaitLog("Porém o(s) usuário(s) DIEGO.ROCHA é/são PRIVADO(S) e não é possível comentar.");
            // Only media 2001 carries the comment, so no media of the private favourite got one.
            Assert.Equal(new[] { "2001" }, Commented("Que foto!"));
        }

        [Fact]
        public void AnEmptyCommentIsRefusedAndThePopupCloses()
        {
            TestPhone.StartSignedIn();
            TestPhone.Favorite("ana.souza");
            Funcoes();
            Phone.TapIcon("Curtir + Comentar", "ic_like_comment.png");
            TestPhone.Screen<LikeComentarioInsta>();
            // Enviar is tapped without typing anything, which is the empty case being tested.
            Phone.Tap("Enviar");
            Phone.WaitLog("Digite seu comentário ou clique em FECHAR para voltar.");
            // After the refusal the popup is gone and the Funções page is on screen again.
            TestPhone.Screen<FunctionsPage>();
        }

        [Fact]
        public void CurtirEComentarDoesBoth()
        {
            TestPhone.StartSignedIn();
            TestPhone.Favorite("ana.souza");
            Funcoes();
            Phone.TapIcon("Curtir + Comentar", "ic_like_comment.png");
            Phone.Type("Ex: Linda foto! ", "Linda!");
            Phone.Tap("Enviar");
            Phone.WaitLog("Fotos curtidas e comentadas com sucesso");
            // Both checks return 2001, so the same single media was both liked and commented.
            Assert.Equal(new[] { "2001" }, TestPhone.Liked());
            Assert.Equal(new[] { "2001" }, Commented("Linda!"));
        }

        [Fact]
        public void ChuvaDeLikesNeedsAFavourite()
        {
            Open();
            Phone.TapIcon("Chuva de Likes", "ic_like1.png");
            // Open added no favourites, so Chuva de Likes stops with this message.
            Phone.WaitLog("Não possui nenhum flerte adicionado ainda.");
        }

        [Fact]
        public void ChuvaDeLikesLikesTheNewestOfEachFavourite()
        {
            TestPhone.StartSignedIn();
            TestPhone.Favorite("bruno.lima");
            Funcoes();
            Phone.TapIcon("Chuva de Likes", "ic_like1.png");
            Phone.WaitLog("Fotos curtidas com sucesso");
            Assert.Equal(new[] { "3001" }, TestPhone.Liked());
        }

        [Fact]
        public void TripleLikeLikesOnlyTheThreeStarFavourites()
        {
            TestPhone.StartSignedIn();
            // The second argument gives the favourite's stars; only ana.souza has 3.
            TestPhone.Favorite("ana.souza", 3);
            TestPhone.Favorite("bruno.lima", 2);
            Funcoes();
            Phone.TapIcon("Triple Like", "ic_like3.png");
            Phone.WaitLog("Fotos curtidas com sucesso");
            // All three liked media are 2001 to 2003; bruno.lima's 3001 is not among them, so two
            // stars are not enough.
            Assert.Equal(new[] { "2001", "2002", "2003" }, TestPhone.Liked());
        }

        [Fact]
        public void TripleLikeNeedsAThreeStarFavouriteAndTheNetwork()
        {
            TestPhone.StartSignedIn();
            TestPhone.Favorite("bruno.lima", 2);
            Funcoes();
            Phone.TapIcon("Triple Like", "ic_like3.png");
            // With only a two-star favourite the app refuses before liking anything.
            Phone.WaitLog("Não possui nenhum flerte com 3 estrelas adicionado ainda.");
            // On the same page, with the network off, the second tap ends on the
            // connection-problem screen instead of the message.
            Phone.Connected = false;
            Phone.TapIcon("Triple Like", "ic_like3.png");
            TestPhone.Screen<ConnectionProblemPage>();
        }

        [Fact]
        public void LoggedOutFuncoesOffersTheLogin()
        {
            TestPhone.Start();
            // Continues without logging in, so Comentar below has no session to use.
            Phone.Tap("Clique aqui para continuar sem fazer login.");
            Funcoes();
            Phone.TapIcon("Comentar", "ic_comment.png");
            TestPhone.Screen<LoginInstaPage>();
        }

        [Fact]
        public void AMessageTemplateOpensWhatsApp()
        {
            Open();
            Phone.Tap("Que tal tomarmos um café essa semana?");
            // The text goes into the URI form-encoded: spaces as "+", "é" as its UTF-8 bytes
            // %C3%A9, and "?" as %3F.
            Phone.WaitFor(() => Phone.OpenedUris.Contains("https://api.whatsapp.com/send?text=Que+tal+tomarmos+um+caf%C3%A9+essa+semana%3F"));
        }

        [Fact]
        public void EditedMessagesAreSavedShownAndPutBackOnCancel()
        {
            var page = Open();
            Phone.Tap("Editar Mensagens");
            var mensagens = TestPhone.Screen<MensagensWhatsappPage>();
            // Type is given an entry index here instead of a placeholder: 0 is the first message
            // entry.
            Phone.Type(0, "Oi!");
            Phone.Tap("Salvar alterações");
            Phone.WaitLog("Mensagens alteradas com sucesso.");
            // A second edit is typed but not saved, so Cancelar must drop it.
            Phone.Type(1, "rascunho");
            Phone.Tap("Cancelar");
            // After Cancelar, EntryMessage1 shows the default text again and not "rascunho".
            Phone.Run(() => Assert.Equal("Bom dia! Passando para desejar um ótimo dia para você.", mensagens.FindByName<Entry>("EntryMessage1").Text));
            // PopAsync is started on the UI thread but not awaited; the next line waits until the
            // Funções page is on screen.
            Phone.Run(() => Application.Current.MainPage.Navigation.PopAsync());
            TestPhone.Screen<FunctionsPage>();
            // The Funções tab now shows the saved "Oi!", so the saved edit reaches the tab.
            Phone.See("Oi!");
        }
    }
}
