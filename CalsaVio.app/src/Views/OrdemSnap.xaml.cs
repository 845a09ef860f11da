/*
 * Shows one order in a web view, loading a remote print page whose query combines the given id
 * with the Bid from Globals.Auth.
 */
using Newtonsoft.Json;
using CalsaVio.app.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdemSnap : ContentPage
    {

        public OrdemSnap(string osid)
        {           
            InitializeComponent();                    
            // Globals.Auth must already be set before this page is created.
            webview.Source = "https://print.example/services/OsPrint.aspx?q="+osid+"&b="+Globals.Auth.Bid;
        }
        
    }
}
