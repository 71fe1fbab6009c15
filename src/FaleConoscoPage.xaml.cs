/*
 * Backs the contact form. A tap on the send button checks that the name and phone are filled in.
 * It then builds an HTML e-mail from the three fields and hands it to the device's composer
 * through the messaging plugin.
 */
using System;
using Newtonsoft.Json;
using Plugin.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaleConoscoPage : ContentPage
    {
        public FaleConoscoPage()
        {
            InitializeComponent();
        }
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Only the name and phone are required, so the message box may be empty; a null
            // message is added to the body as empty text.
            if (!String.IsNullOrEmpty(entryNome.Text) && !String.IsNullOrEmpty(entryTel.Text))
            {
                var nome = entryNome.Text;
                var phone = entryTel.Text;

                string to = "contato@app.example";

                var emailMessenger = CrossMessaging.Current.EmailMessenger;
                // If the device reports that it cannot send e-mail, the tap ends with no alert.
                if (emailMessenger.CanSendEmail)
                {
                    // Send simple e-mail to single receiver without attachments, Cc, Bcc etc.
                    var email = new EmailMessageBuilder()
                    .To(to)
                    .Subject("Fale conosco - Zalsatra App")
                    .BodyAsHtml("<br />Por favor, deixe os campos abaixo para que possamos entrar em contato.<br /><br />Nome: " + nome + "<br />Telefone:" + phone + "<br /> Dúvida / Sugestão:" + observations.Text)
                    .Build();

                    emailMessenger.SendEmail(email);
                }
            }
            else
            {
                DisplayAlert("Alerta", "Por favor preencha todos os campos.", "Ok");
            }
        }
    }
}
