/*
 * Shows the equipment list for one PmocItem by posting a query to a web service and loading the
 * JSON reply into the bound trends collection. The constructor stores the item, binds the page to
 * itself and starts Load without awaiting it. Choosing a row opens a PmocEquipo page, which this
 * page pops when it raises OnClose. Scanning a QR code resets page to 0 and reloads with the
 * scanned text as the tag, replacing the list.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using CalsaVio.app.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pmoc : ContentPage
    {
        PmocItem _pi;
        /// <summary>
        /// Created on first read and then only cleared and refilled, so the list view stays bound
        /// to one instance and follows every change.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Models.PEquipo> _trends;
        public System.Collections.ObjectModel.ObservableCollection<Models.PEquipo> trends
        {
            get
            {
                return _trends ?? (_trends = new System.Collections.ObjectModel.ObservableCollection<Models.PEquipo>());
            }
        }

        public int interval = 50;
        public Pmoc(PmocItem pi)
        {
            InitializeComponent();

            _pi = pi;



            // The page is its own binding context so the XAML can bind to trends.
            this.BindingContext = this;

            // Load is async void, so the constructor returns before any data arrives.
            Load();

            EquipoListView.ItemSelected += ListView_ItemSelected;
        }

        public int c;
        public int page;
        private bool isLoading;
        /// <summary>
        /// The tag is empty by default; the QR handler passes the scanned text.
        /// </summary>
        public async void Load(string tag = "")
        {
            Globals.Load();
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // Splits the item's date on '/' and joins the parts in reverse order with '-',
                    // so "a/b/c" becomes "c-b-a". Fewer than three parts throws, and the catch
                    // below shows the error.
                    string sdata = _pi.data.Split('/')[2] + '-' + _pi.data.Split('/')[1] + '-' + _pi.data.Split('/')[0];

                    var body = new
                    {
                        uid = $"{_pi.pmoc_id}",
                        query = "",
                        bid = $"{Globals.Auth.Bid}",
                        tag = $"{tag}",
                        code = $"{Globals.Auth.Cargo}",
                        data = sdata,
                        tipo = $"{_pi.tipo}"
                    };

                    HttpContent content = new StringContent(
                        JsonConvert.SerializeObject(body),
                        Encoding.UTF8,
                        "application/json");

                    var response = await client.PostAsync(Globals.UrlService + "/CalsaVioPmoc/Fields/0/0/0/0", content);

                    var responseString = await response.Content.ReadAsStringAsync();
                    // A null result makes the ObservableCollection constructor below throw, which
                    // also ends in the alert.
                    System.Collections.Generic.List<PEquipo> PEquipos = JsonConvert.DeserializeObject<System.Collections.Generic.List<PEquipo>>(responseString);

                    // Page 0 clears the list before adding the results; any other page value
                    // appends them to the current list.
                    if (page == 0)
                    {
                        try
                        {
                            trends.Clear();
                        }
                        catch (Exception ex) { }

                        var items = new System.Collections.ObjectModel.ObservableCollection<PEquipo>(PEquipos);
                        if (items.Count > 0)
                        {
                            foreach (var item in items)
                            {
                                trends.Add(item);
                            }
                        }
                    }
                    else
                    {
                        var items = new System.Collections.ObjectModel.ObservableCollection<PEquipo>(PEquipos);

                        if (items.Count > 0)
                        {
                            foreach (var item in items)
                            {
                                trends.Add(item);
                            }
                        }
                    }

                    isLoading = false;

                }
                catch (Exception ex)
                {
                    Globals.Unload();

                    // Any network, date or JSON failure is shown to the user as its message.
                    await DisplayAlert("Erro", ex.Message, "Fechar");
                }

            }
            Globals.Unload();

        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            var equipo = e.SelectedItem as CalsaVio.app.Models.PEquipo;
            // Clearing SelectedItem after navigation raises this event again with null, which
            // returns here.
            if (equipo == null)
                return;

            // Same reversed date format as in Load, handed to the child page.
            string sdata = _pi.data.Split('/')[2] + '-' + _pi.data.Split('/')[1] + '-' + _pi.data.Split('/')[0];

            var pushpage = new PmocEquipo(equipo, sdata);
            // The child page can close itself through this page's navigation stack.
            pushpage.OnClose += AutoClose;
            await Navigation.PushAsync(pushpage);

            //Deselect Item
            ((ListView)sender).SelectedItem = null;
        }

        public async void AutoClose(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }


        public async void CloseChild()
        {
            await Navigation.PopAsync();
        }
        /// <summary>
        /// Runs the action on a new thread after Timeout milliseconds, so it runs off the UI
        /// thread.
        /// </summary>
        public void setTimeout(Action TheAction, int Timeout)
        {
            Thread ThisThread = new Thread(() => {
                Thread.Sleep(millisecondsTimeout: Timeout);
                TheAction.Invoke();
            });
            ThisThread.Start();
        }
        private async void QR_Open_Clicked(object sender, EventArgs e)
        {

            var scan = new MobileBarcodeScanner();
            var result = await scan.Scan();

            if (result != null)
            {
                // Resetting page to 0 makes Load replace the list instead of appending to it.
                page = 0;
                Load(result.ToString());
            }

        }
    }
}
