/*
 * Shows a printable report for one service item inside a web view, picking the report page and its
 * query string by the item's type code when the page is built.
 */
using CalsaVio.app.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManutencaoSnap : ContentPage
    {
        /// <summary>
        /// Types 0, 1 and 3 use the equipment tag, while types 6 and 7 use the equipment id.
        /// </summary>
        public ManutencaoSnap(ManutencaoItem item, EquipamentoItem equipamento)
        {
            // Must run first, because it creates the webview that the branches below assign.
            InitializeComponent();

            // Only the tag and client name are escaped. Types 6 and 7 cover the year ending today,
            // and any other code, such as 2, leaves the web view without a source.
            if (item.tipo == 0 || item.tipo == 1)
                webview.Source = "https://portal.example/print/equipamentos_manut_app.html?ids=" + item.mid + "&cid=" + item.cid + "&tag=" + Uri.EscapeDataString(equipamento.tag) + "&tipo=" + item.tipo + "&cli=" + Uri.EscapeDataString(Globals.agenda.nome);
            else if (item.tipo == 3)
                webview.Source = "https://portal.example/print/equipamentos_install_app.html?ids=" + item.mid + "&cid=" + item.cid + "&tag=" + Uri.EscapeDataString(equipamento.tag) + "&tipo=" + item.tipo + "&cli=" + Uri.EscapeDataString(Globals.agenda.nome);
            else if(item.tipo == 4)
                webview.Source = "https://portal.example/services/PmocPrintMobile.aspx?id=" + item.mid +"&data=" + Convert.ToDateTime(item.data_cadastro).ToString("yyyy-MM-dd");
            else if (item.tipo == 5)
                webview.Source = "https://portal.example/services/Ocorrencia.aspx?q=" + item.mid + "&nprint=nprint";
            else if (item.tipo == 6)
                webview.Source = "https://portal.example/services/RelatorioLavagens.aspx?q=" + item.cid + "&e=" + equipamento.id + "&ini=" + DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd") + "&fim=" + DateTime.Now.ToString("yyyy-MM-dd") + "&nprint=nprint";
            else if (item.tipo == 7)
                webview.Source = "https://portal.example/services/RelatorioDanos.aspx?q=" + item.cid + "&e=" + equipamento.id + "&ini=" + DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd") + "&fim=" + DateTime.Now.ToString("yyyy-MM-dd") + "&nprint=nprint";
        }
    }
}
