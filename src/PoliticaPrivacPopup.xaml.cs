/*
 * A modal popup fills its label with the policy text in code, then closes itself through the
 * shared popup navigation stack. The Ok button and a tap on the background both go through one
 * close helper, which pops the topmost popup with animation.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PoliticaPrivacPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PoliticaPrivacPopup()
        {
            InitializeComponent();
            // The text is set after InitializeComponent because lblTexto only exists once the XAML
            // has loaded.
            lblTexto.Text = "Todas as suas informações acessadas serão usadas para melhorar sua experiência dentro do proposito do aplicativo, tornar a sua relação com as pessoas que você tem interesse mais pratica. O Zalsatra não armazena senhas nem informações confidenciais, nem vende banco de dados. Todas as informações pessoais relativas a membros, assinantes, clientes ou visitantes que usem o Zalsatra serão tratadas em concordância com a Lei da Proteção de Dados Pessoais de 26 de outubro de 1998(Lei n.º 67 / 98). A informação pessoal recolhida pode incluir o seu nome, e - mail, número de telefone e/ ou celular, data de nascimento e/ ou outros. Usamos anúncios como forma de custear o aplicativo, assim como possuímos ligações com outros aplicativos como Instagram e Whatsapp por exemplo, não nos responsabilizamos pela politica de privacidade e conteúdo desses. O uso do Zalsatra pressupõe a aceitação deste Acordo de privacidade.A equipe do Zalsatra reserva-se ao direito de alterar este acordo sem aviso prévio.Deste modo, recomendamos que consulte a nossa política de privacidade com regularidade de forma a estar sempre atualizado.";
        }

        protected override bool OnBackgroundClicked()
        {
            ClosePopup();
            // Returning false stops the base class from closing the popup a second time, since
            // ClosePopup already pops it.
            return false;
        }

        /// <summary>
        /// PopAsync removes whichever popup is topmost, so this assumes this popup is still on top.
        /// </summary>
        async void ClosePopup()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            ClosePopup();
        }
    }
}
