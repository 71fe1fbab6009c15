/*
 * The Config tab: its menu, the contact form, the FAQ and the privacy policy.
 */
using StandIn;
using Xamarin.Forms;
using Xamarin.Forms.MaskedEntry;
using Xunit;
using Zalsatra.Views;

namespace Zalsatra.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Starts the phone, continues without signing in through the start page's link and
        /// switches to the Config tab, which is where every test in this class begins.
        /// </summary>
        static void Open()
        {
            TestPhone.Start();
            Phone.Tap("Clique aqui para continuar sem fazer login.");
            TestPhone.Tab<ConfigPage>("Config");
        }

        /// <summary>
        /// Pops one page off the main navigation stack through Phone.Run, so a test can return to
        /// the Config menu before its next tap.
        /// </summary>
        static void Back() => Phone.Run(() => Application.Current.MainPage.Navigation.PopAsync());

        /// <summary>
        /// The WhatsApp messages row is opened twice to check that a row still works after coming
        /// back from its page, not only on the first tap.
        /// </summary>
        [Fact]
        public void EachMenuRowOpensItsPageAgainAndAgain()
        {
            Open();
            Phone.Tap("Mensagens do WhatsApp");
            TestPhone.Screen<MensagensWhatsappPage>();
            Back();
            Phone.Tap("Mensagens do WhatsApp");
            TestPhone.Screen<MensagensWhatsappPage>();
            Back();
            Phone.Tap("FAQ");
            TestPhone.Screen<faqPage>();
            Phone.See("Vocês armazenam minha senha ?");
            Back();
            Phone.Tap("Politica de Privacidade");
            TestPhone.Screen<politicaPage>();
            Phone.See("O uso do Zalsatra pressupõe a aceitação deste Acordo de privacidade.A equipe do Zalsatra reserva-se ao direito de alterar este acordo sem aviso prévio.Deste modo, recomendamos que consulte a nossa política de privacidade com regularidade de forma a estar sempre atualizado.");
        }

        [Fact]
        public void TheContactFormSendsAnEmailOnceNameAndPhoneAreFilled()
        {
            Open();
            Phone.Tap("Fale conosco");
            var page = TestPhone.Screen<FaleConoscoPage>();
            // Per the MaskedEntry stub each X takes the next digit, so the eleven typed digits
            // fill the mask's eleven X in order, and the brackets and dash come from the mask
            // itself.
            Phone.Type("(XX)XXXX-XXXXX", "11987654321");
            Phone.Run(() => Assert.Equal("(11)9876-54321", page.FindByName<MaskedEntry>("entryTel").Text));
            // Sending with only the phone filled must be refused with the fill-all-fields alert;
            // the name and message typed next complete the form.
            Phone.Tap("Enviar");
            Phone.WaitLog("Por favor preencha todos os campos.");
            Phone.Type("Digite seu Nome", "Joana");
            Phone.Type("Escreva aqui sua mensagem", "Adorei o app");
            Phone.Tap("Enviar");
            // The send goes through the Messaging stub into Phone.Outbox, and the wait ends once
            // one e-mail is there.
            Phone.WaitFor(() => Phone.Outbox.Count == 1);
            var email = Phone.Outbox[0];
            Assert.Equal(("contato@app.example", "Fale conosco - Zalsatra App"), (email.To, email.Subject));
            // The HTML body joins name, masked phone and message with <br /> breaks, so the masked
            // text, not the raw digits, is what gets sent.
            Assert.Contains("Nome: Joana<br />Telefone:(11)9876-54321<br /> Dúvida / Sugestão:Adorei o app", email.Body);
        }
    }
}
