/*
 * Shows one equipment item's checklist groups as stacked grid rows and lets the user post them to
 * a remote service. The constructor sets the title and calls Load. Load adds one PmocGroup per
 * entry in the equipment's fields and subscribes to each group's CheckChange, so that Validate
 * reruns on every change. Validate enables the save button only when every list item holds "1".
 * Salvar_Clicked serializes the whole equipment object into a JSON body, posts it, then raises
 * OnClose and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalsaVio.app.Core;
using Newtonsoft.Json;
using CalsaVio.app.Models;
using CalsaVio.app.Models.Views;
using Newtonsoft.Json.Linq;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PmocEquipo : ContentPage
    {
        private PEquipo _pe;
        private string _date = "";

        private List<PmocGroup> _list = new List<PmocGroup>();
        /// <summary>
        /// Recomputed by Validate; it stays true when the fields hold no items at all, since 0 of 0
        /// counts as complete.
        /// </summary>
        public bool Savable = true;

        public EventHandler OnClose;

        public PmocEquipo(PEquipo pe, string date)
        {
            _date = date;
            _pe = pe;
            InitializeComponent();
            Title = _pe.tag + " " + _pe.modelo;

            BindingContext = this;
            Load();
        }

        public void Load()
        {
            _list.Clear();
            int i = 0;
            foreach (var pf in _pe.fields)
            {
                // Row i of grid1 holds the i-th field group, and each row gets Auto height before
                // its group is placed in it.
                grid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                var f = new PmocGroup(pf.pmoc_id, pf.group_id, pf.group, pf.list);
                f.CheckChange += ChkEvent;
                _list.Add(f);
                grid1.Children.Add(f, 0, i);
                i++;
            }
            Validate();
        }

        void ChkEvent(object sender, EventArgs e)
        {
            Validate();
        }

        private void Validate()
        {
            Savable = true;
            int total = 0;
            int checkedCount = 0;
            foreach (var pf in _pe.fields)
            {
                // Example: two groups with 3 and 2 items, four of them "1", give total 5 and
                // checkedCount 4, so saving stays disabled.
                total += pf.list.Count;
                foreach (var pf0 in pf.list)
                {
                    if (pf0.value == "1")
                    {
                        checkedCount++;
                    }
                }
            }

            if (total != checkedCount)
            {
                Savable = false;
            }

            Btn_Save.IsEnabled = Savable;
        }


        public async void Salvar_Clicked(object sender, EventArgs e)
        {
            var query = CalsaVio.app.Core.Json.Object2Json<PEquipo>(_pe);

            Globals.Load();

            using (var client = new HttpClient())
            {

                try
                {
                    // The query is already JSON, so it goes in unquoted, while the other values
                    // are wrapped in quotes.
                    var requestBody = new StringContent("{\"uid\":\"" + Globals.Auth.Id + "\", " +
                                                        "\"query\":" + query + ", " +
                                                        "\"bid\":\"" + Globals.Auth.Bid + "\", " +
                                                        "\"code\":\"" + Globals.Auth.Cargo + "\", " +
                                                        "\"date\":\"" + _date + "\"}",
                                                        Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(Globals.UrlService + "/CalsaVioPmoc/SaveFields/0/0/0/0", requestBody);
                    // A non-success status throws here, and the catch shows the message in an
                    // alert and returns without closing the page.
                    response.EnsureSuccessStatusCode();

                    await response.Content.ReadAsStringAsync();
                    Globals.Unload();
                }
                catch (Exception ex)
                {
                    Globals.Unload();
                    await DisplayAlert("Erro", ex.Message, "Fechar");
                    return;
                }
            }

            Globals.Unload();

            try
            {
                // Any exception from the handler, including the one raised when no handler is set,
                // is swallowed so the page still pops.
                OnClose(sender, e);
            }
            catch (Exception)
            {

            }

            await Navigation.PopAsync();
        }
    }
}
