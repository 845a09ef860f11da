/*
 * Shows a client's other equipment in a list that pages itself from a web service, with a text
 * filter and a tap that opens that equipment's maintenance list. LoadEquipamentos posts the client
 * id, the filter text and fields from Globals.Auth, then replaces the bound collection on page 0
 * or appends to it on later pages. The page, interval and isLoading fields are shared between the
 * loader, the scroll handler and the filter handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using CalsaVio.app.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipamentosClienteOutros : ContentPage {
        public int cliente_id;
        private ObservableCollection<EquipamentoItem> _trends;
        /// <summary>
        /// Created on first read, so bindings and the loader always get the same non-null
        /// collection.
        /// </summary>
        public ObservableCollection<EquipamentoItem> trends { get => _trends ?? (_trends = new ObservableCollection<EquipamentoItem>()); }
        /// <summary>
        /// Page size sent to the service and the threshold for fetching more.
        /// </summary>
        public int interval = 50;
        public int page;
        bool isLoading;

        public EquipamentosClienteOutros(int cliente_id) {
            InitializeComponent();
            this.cliente_id = cliente_id;
            this.BindingContext = this;
            LoadEquipamentos();
            Title = "Equipamentos";

            EquipamentosListView.ItemSelected += ListView_ItemSelected;
        }

        public async void LoadEquipamentos() {
            using (var client = new HttpClient()) {
                Globals.Load();
                // Only the query goes through JsonConvert.ToString, which adds the quotes and
                // escapes the user's text; the other values are inserted as they are.
                string json = "{\"uid\":\"" + Globals.Auth.Id + "\", \"cid\":\"" + cliente_id.ToString() + "\", \"query\":" + JsonConvert.ToString(EquipamentoNome.Text ?? "") + ", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}";
                this.isLoading = true;
                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                List<EquipamentoItem> equipamentos;
                try {
                    var response = await client.PostAsync(Globals.UrlService + "/CalsaVioEquipamento/ListOutros/" + page.ToString() + "/" + (interval).ToString() + "/0/0", content);
                    // EnsureSuccessStatusCode throws on a non-success status, so server errors
                    // reach the same catch as network failures.
                    equipamentos = JsonConvert.DeserializeObject<List<EquipamentoItem>>(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
                } catch (Exception) {
                    isLoading = false;
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }
                // Page 0 replaces the list (a new filter or the first load); later pages append.
                if (page == 0) {
                    try {
                        trends.Clear();
                    } catch (Exception) {
                    }
                    ObservableCollection<EquipamentoItem> objList = new ObservableCollection<EquipamentoItem>(equipamentos);
                    if (objList.Count > 0) {
                        foreach (EquipamentoItem item in objList) {
                            trends.Add(item);
                        }
                    }
                } else {
                    ObservableCollection<EquipamentoItem> objList = new ObservableCollection<EquipamentoItem>(equipamentos);
                    if (objList.Count > 0) {
                        foreach (EquipamentoItem item in objList) {
                            trends.Add(item);
                        }
                    }
                }
                isLoading = false;
                Globals.Unload();
            };
            EquipamentosListView.ItemAppearing += (sender, e) => {
                // A list shorter than one page means the service has no more rows. With interval
                // 50, a first page of 50 items lets the 50th item's appearance request
                // "/1/50/0/0".
                if (isLoading || trends.Count == 0 || trends.Count < interval) {
                    return;
                }
                if (e.Item == trends[trends.Count - 1]) {
                    page++;
                    LoadEquipamentos();
                }
            };
        }

        public void OnTextChanged1(object sender, EventArgs e) {
            // Filters only after more than four characters, or reloads everything when cleared,
            // restarting from page 0.
            if (EquipamentoNome.Text.Length > 4 || string.IsNullOrEmpty(EquipamentoNome.Text)) {
                page = 0;
                LoadEquipamentos();
            }
        }

        public void Buscar1_Clicked(object sender, EventArgs e) {
            EquipamentoNome.IsVisible = !EquipamentoNome.IsVisible;
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            var item = e.SelectedItem as EquipamentoItem;
            if (item == null)
                return;
            var manutencaoListPage = new ManutencaoList(item);
            await Navigation.PushAsync(manutencaoListPage);
            ((ListView)sender).SelectedItem = null;
        }

        public async void CloseChild() {
            await Navigation.PopAsync();
        }
    };
}
