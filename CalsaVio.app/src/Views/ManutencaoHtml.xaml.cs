/*
 * Loads a remote printable report page for one item into the web view, passing the item id,
 * client, tag and Globals.Auth.Bid as query parameters.
 */
using Newtonsoft.Json;
using CalsaVio.app.Models;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ManutencaoHtml : ContentPage
	{
		public ManutencaoHtml (ManutencaoItem item, bool isAr)
		{
			InitializeComponent ();

            if (isAr)
            {
                // Types 0 and 1 get the maintenance report and type 3 the installation report; any
                // other type leaves Title and source unset.
                if (item.tipo == 0 || item.tipo == 1)
                {
                    Title = "Manutenção: " + Globals.Tag;
                    // Client and tag are percent-encoded so spaces or & cannot split their
                    // parameters.
                    webview.Source = "https://reports.example/print/equipamentos_manut_print_app.html?ids=" + item.mid.ToString() + "&cli=" + System.Uri.EscapeDataString(Globals.Cliente) + "&tag=" + System.Uri.EscapeDataString(Globals.Tag) + "&b=" + Globals.Auth.Bid;
                }
                else if (item.tipo == 3)
                {
                    Title = "Instalação: " + Globals.Tag;
                    webview.Source = "https://reports.example/print/equipamentos_install_print_app.html?ids=" + item.mid.ToString() + "&cli=" + System.Uri.EscapeDataString(Globals.Cliente) + "&tag=" + System.Uri.EscapeDataString(Globals.Tag) + "&b=" + Globals.Auth.Bid;
                }
            } else
            {
                // When isAr is false, tipo is ignored.
                Title = "Manutenção: " + Globals.Tag;
                webview.Source = "https://reports.example/print/equipamentos_manut_outro_print_app.html?ids=" + item.mid.ToString() + "&cli=" + System.Uri.EscapeDataString(Globals.Cliente) + "&tag=" + System.Uri.EscapeDataString(Globals.Tag) + "&b=" + Globals.Auth.Bid;
            }
		}
	}
}
