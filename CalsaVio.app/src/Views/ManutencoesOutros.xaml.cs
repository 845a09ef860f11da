/*
 * A Xamarin.Forms page that shows, page by page, a list of records fetched from a web service for
 * one equipment item. It sets itself as its own BindingContext, so the list view binds to the
 * trends collection. The constructor starts the first load. Each load posts a JSON body,
 * deserializes the reply into a list, and then either replaces the collection (page 0) or appends
 * to it. Scrolling to the last row increments page and loads again, and selecting a row pushes a
 * detail page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManutencoesOutros : ContentPage
    {
        /// <summary>
        /// Its id goes into the request body, its tag into the title, and the object itself is
        /// passed to the detail page.
        /// </summary>
        public Models.EquipamentoItem equipamento;
        /// <summary>
        /// Zero-based page index sent in the URL; 0 means the collection is replaced, higher values
        /// append.
        /// </summary>
        public int page = 0;
        private ObservableCollection<Models.ManutencaoItem> _trends;
        public ObservableCollection<Models.ManutencaoItem> trends
        {
            get
            {
                // Created lazily, so the binding and every load share one instance.
                return _trends ?? (_trends = new ObservableCollection<Models.ManutencaoItem>());
            }
        }
        /// <summary>
        /// Page size sent in the URL; the scroll handler also requests more only once the
        /// collection holds at least this many items.
        /// </summary>
        public int interval = 50;
        /// <summary>
        /// Set before the request and cleared on both success and failure, so scrolling cannot
        /// start an overlapping load.
        /// </summary>
        private bool isLoading = false;

        public ManutencoesOutros(Models.EquipamentoItem equipamento)
        {
            InitializeComponent();
            this.equipamento = equipamento;
            BindingContext = this;
            // LoadManutencoes is async void, so the constructor does not wait for it; the title
            // and selection handler are set before any data arrives.
            LoadManutencoes();        
            Title = "Manutencoes: " + equipamento.tag;
            this.ManutencoesListView.ItemSelected += ListView_ItemSelected;
        }

        public async void LoadManutencoes()
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                app.Globals.Load();

                string str = "{\"uid\":\"" + Globals.Auth.Id + "\",  \"eid\":\"" + equipamento.id + "\", \"query\":\"\", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}";
                isLoading = true;
                var content = new System.Net.Http.StringContent(str, System.Text.Encoding.UTF8, "application/json");
                System.Collections.Generic.List<Models.ManutencaoItem> manutencoes;
                try
                {
                    // The route carries page and interval, followed by two fixed zero segments.
                    var response = await client.PostAsync(Globals.UrlService + "/CalsaVioManutencao/ListOutros/" + page.ToString() + "/" + interval.ToString() + "/0/0", content);
                    // A non-success status throws into the catch below; a null deserialization
                    // result becomes an empty list.
                    manutencoes = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.ManutencaoItem>>(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync()) ?? new System.Collections.Generic.List<Models.ManutencaoItem>();
                }
                catch (Exception)
                {
                    // On failure the collection keeps its previous items and an alert is shown.
                    isLoading = false;
                    app.Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }

                if (page == 0)
                {
                    try
                    {
                        trends.Clear();
                    }
                    catch(Exception e)
                    {
                        
                    }
                    var items = new ObservableCollection<Models.ManutencaoItem>(manutencoes);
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
                    var items = new ObservableCollection<Models.ManutencaoItem>(manutencoes);
                    if (items.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            trends.Add(item);
                        }
                    }
                }
                isLoading = false;

                app.Globals.Unload();
            }
            // Example: with 50 items loaded and none loading, the appearance of item 50 sets page
            // to 1 and fetches the next 50.
            this.ManutencoesListView.ItemAppearing += (sender, e) =>
            {
                if (isLoading || trends.Count == 0 || trends.Count < interval)
                {
                    return;
                }

                if (e.Item == trends[trends.Count - 1])
                {
                    page++;
                    LoadManutencoes();
                }
                   
            };
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Models.ManutencaoItem;
            if (item == null)
                return;

            // The item's mid is passed as a string, alongside its cid.
            var page = new ManutencaoOutro(equipamento, item.cid, item.mid.ToString());
            await Navigation.PushAsync(page);

            // Manually deselect item
            ((ListView)sender).SelectedItem = null;
        }

        public async void CloseChild()
        {
            // Pops the top page off the navigation stack.
            await Navigation.PopAsync();
        }
    }
}
