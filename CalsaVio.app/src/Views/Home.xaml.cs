/*
 * Routes picks from the master menu list into the detail area of this master-detail page. The
 * constructor subscribes to the menu's selection event, and the handler branches on the item's
 * Title: two titles scan a code with ZXing and pass its text to a new page, and other titles
 * create the item's TargetType. Any non-null selection then hides the menu and clears the
 * selection.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : MasterDetailPage
    {
        public Home()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates the XAML-defined MasterPage this
            // reads.
            this.MasterPage.ListView.ItemSelected += ListView_ItemSelected;
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as HomeMasterMenuItem;
            if (item == null)
                return;
            else if (item.Title == "Sair")
            {
                System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
                System.Diagnostics.Process.GetCurrentProcess().Close();
            }
            else if (item.Title == "QR Code")
            {
                var leitor = new MobileBarcodeScanner();
                var leituraQRCode = await leitor.Scan();

                // A null scan result leaves the current Detail page unchanged.
                if (leituraQRCode != null)
                {
                    var cliente = new QRCliente(leituraQRCode.Text);

                    Detail = new NavigationPage(cliente);
                }
            }
            else if (item.Title == "Estoque")
            {
                var leitor = new MobileBarcodeScanner();
                var leituraQRCode = await leitor.Scan();

                if (leituraQRCode != null)
                {
                    var estoque = new Estoque(leituraQRCode.Text);

                    Detail = new NavigationPage(estoque);
                }
            }
            else
            {
                // TargetType must be a Page with a public parameterless constructor, or this
                // throws.
                var page = (Page)Activator.CreateInstance(item.TargetType);
                page.Title = item.Title;

                Detail = new NavigationPage(page);
            }

            IsPresented = false;

            // Clearing the selection lets the same item fire again. It also raises this handler
            // with a null item, which the early return skips.
            MasterPage.ListView.SelectedItem = null;
        }
    }
}
