/*
 * Shows one occurrence record and its interaction history. The constructor draws the record's
 * fields as label rows in grid1 and sets the close, reopen, new and notify controls by status.
 * Each time the page appears, LoadInteractions posts a JSON body to the service and fills the
 * trends collection page by page, fetching the next page when the last list item scrolls into
 * view. Close and Open post a status change and then pop the page. Notify posts a notification,
 * reloads from the first page and shows an alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using CalsaVio.app.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ocorrencia : ContentPage
    {
        /// <summary>
        /// Record passed to the constructor; its fields are drawn in the grid and its chamado_id
        /// goes into every request body.
        /// </summary>
        private OcorrenciaItem _oi;
        /// <summary>
        /// Next grid row for VField. It advances only when a label is actually added, so empty
        /// fields leave no blank rows.
        /// </summary>
        public int c;
        /// <summary>
        /// Zero-based page number placed in the Interactions URL; reset to 0 by OnAppearing and
        /// Notify_Clicked.
        /// </summary>
        public int page;
        private ObservableCollection<InteractionItem> _trends;
        /// <summary>
        /// True while an Interactions request is pending, so ItemAppearing does not start another
        /// page meanwhile.
        /// </summary>
        private bool isLoading;

        //=======================================================================
        public ObservableCollection<InteractionItem> trends 
        { 
            get 
            {
                // Created once and afterwards changed only through Clear and Add, so every reader
                // keeps the same instance and receives the collection's change notifications.
                if (_trends == null)
                {
                    _trends = new ObservableCollection<InteractionItem>();
                }
                return _trends;
            }
        }
        /// <summary>
        /// Page size sent in the URL, also the minimum item count ItemAppearing needs before it
        /// requests another page.
        /// </summary>
        public int interval = 30;
    
        //=======================================================================
        public Ocorrencia(OcorrenciaItem oi)
        {
            InitializeComponent();
            _oi = oi;

            // Makes XAML bindings such as trends resolve against this page's own members.
            this.BindingContext = this;
            Frame1.Opacity = 0.95D;
            Frame1.CornerRadius = 0;
            Frame1.BackgroundColor = Color.FromRgba(39, 116, 183, 210);
            Frame1.BorderColor = Color.FromRgba(39, 116, 183, 0);
            Frame1.Padding = 5;

            // Draw runs only here, while c still starts at 0.
            this.Draw();
        }

        void Draw()
        {
            grid1.Children.Clear();
            this.VField(_oi.nome);
            this.VField(_oi.categoria);
            this.VField(_oi.tag + " " + _oi.modelo);
            // The status text is drawn in a pale pink instead of the default white.
            this.VField(this.CheckStatus(_oi.status), Color.FromHex("#FADCD9"));

            // Status 3 swaps in the reopen controls, disables adding interactions and hides
            // notify; any other status shows the close controls.
            if (_oi.status == 3) { // Finalizado             
                this.BtnClose.IsVisible = false;
                this.lblClose.IsVisible = false;
                this.BtnOpen.IsVisible = true;
                this.lblOpen.IsVisible = true;
                this.BtnNew.IsEnabled = false;
                this.BtnNotify.IsVisible = false;
            } else {
                this.BtnClose.IsVisible = true;
                this.lblClose.IsVisible = true;
                this.BtnOpen.IsVisible = false;
                this.lblOpen.IsVisible = false;
                this.BtnNew.IsEnabled = true;
                this.BtnNotify.IsVisible = true;
            }
        }

        //=======================================================================
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resetting to the first page makes each appearance, including a return from
            // OcorrenciaInteractionCad, rebuild the list from scratch.
            this.page = 0;
            this.LoadInteractions();
        }

        //=======================================================================
        private async void LoadInteractions()
        {
            using (var client = new HttpClient())
            {
                string userParams = "{\"uid\":\"" + Globals.Auth.Id + "\", \"query\":\"" + _oi.chamado_id + "\", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}";
                
                this.isLoading = true;
                var content = new StringContent(userParams, Encoding.UTF8, "application/json");
                // Path segments are page, interval, 0, 0; for example page 2 with interval 30
                // requests ".../Interactions/2/30/0/0".
                var response = await client.PostAsync(Globals.UrlService + "/CalsaVioOcorrencias/Interactions/" + this.page + "/" + this.interval + "/0/0", content);
                var responseString = await response.Content.ReadAsStringAsync();
                var interactions = JsonConvert.DeserializeObject<System.Collections.Generic.List<InteractionItem>>(responseString);
                
                // The first page clears the list and inserts a leading entry holding the record's
                // description, with data_cadastro carrying the caption "Descrição" in place of a
                // date.
                if (page == 0) {
                    try {
                        this.trends.Clear();
                        var oi = new InteractionItem() { descricao = _oi.descricao, data_cadastro = "Descrição" };
                        this.trends.Add(oi);
                    } catch (Exception) { }

                    var itens = new ObservableCollection<InteractionItem>(interactions);
                    if (itens.Count > 0)
                        foreach (InteractionItem i in itens) this.trends.Add(i);
                }
                else {
                    // Later pages are appended after the items already loaded.
                    var itens = new ObservableCollection<InteractionItem>(interactions);
                    if (itens.Count > 0)
                        foreach (InteractionItem i in itens) this.trends.Add(i);
                }

                this.isLoading = false;
                Globals.Unload();
            }

            InteracoesListView.ItemAppearing += (sender, e) =>
            {
                // trends.Count covers all loaded pages plus the description entry. For example, 10
                // interactions give 11 items, which is fewer than 30, so paging stops; 30
                // interactions give 31 items, so the next page is requested.
                if (this.isLoading || this.trends.Count == 0 || this.trends.Count < this.interval) return;
                // Only the appearance of the last loaded item triggers the next page.
                if (e.Item == this.trends[this.trends.Count - 1])
                {
                    this.page += 1;
                    this.LoadInteractions();
                }
            };
        }

        //=======================================================================
        private async void New_Clicked(System.Object sender, System.EventArgs e)
        {
            // Opens the form for a new interaction on the same record; coming back fires
            // OnAppearing, which reloads the list.
            var newPage = new OcorrenciaInteractionCad(_oi);
            await Navigation.PushAsync(newPage);
        }

        private async void Close_Clicked(System.Object sender, System.EventArgs e)
        {
            using (var client = new HttpClient())
            {
                string userParams = "{\"uid\":\"" + Globals.Auth.Id + "\", \"query\":\"" + _oi.chamado_id + "\", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}";
                var content = new StringContent(userParams, Encoding.UTF8, "application/json");
                // The response text is not inspected; the page pops whatever the outcome.
                var response = await client.PostAsync(Globals.UrlService + "/CalsaVioOcorrencias/FinalizarChamado/0/0/0/0", content);
                var responseString = await response.Content.ReadAsStringAsync();
                this.CloseChild();
            } 
        }

        private async void Open_Clicked(System.Object sender, System.EventArgs e)
        {
            using (var client = new HttpClient())
            {
                string userParams = "{\"uid\":\"" + Globals.Auth.Id + "\", \"query\":\"" + _oi.chamado_id + "\", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}";
                var content = new StringContent(userParams, Encoding.UTF8, "application/json");
                // Same flow as Close_Clicked, using the ReabrirChamado endpoint.
                var response = await client.PostAsync(Globals.UrlService + "/CalsaVioOcorrencias/ReabrirChamado/0/0/0/0", content);
                var responseString = await response.Content.ReadAsStringAsync();
                this.CloseChild();
            } 
        }

        private async void Notify_Clicked(System.Object sender, System.EventArgs e)
        {
            using (var client = new HttpClient())
            {
                // Unlike the other bodies, "uuid" carries the signed-in user's id and "uid"
                // carries the record's client id.
                string userParams = "{\"uuid\":\"" + Globals.Auth.Id + "\", \"uid\":\"" + _oi.cliente_id + "\",\"query\":\"" + _oi.chamado_id + "\", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}";
                var content = new StringContent(userParams, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(Globals.UrlService + "/CalsaVioOcorrencias/TechNotification/0/0/0/0", content);
                var responseString = await response.Content.ReadAsStringAsync();

                // The list is reloaded from the first page before the confirmation alert is shown.
                this.page = 0;
                this.LoadInteractions();
                await DisplayAlert("Alerta", "Notificação: Técnico a caminho enviada!", "Fechar");
            } 
        }

        private void VField(string t)
        {
            this.VField(t, Color.White);
        }
    
        private void VField(string t, Color cor)
        {
            // Null or empty text adds no row and leaves c unchanged.
            if (!String.IsNullOrEmpty(t))
            {
                grid1.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Auto)

                });
                // Each label sits in column 1 of the row just added.
                grid1.Children.Add(new Label
                {
                    Text = t,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 15,
                    TextColor = cor
                }, 1, c);
                this.c += 1;
            }
        }

        private String CheckStatus(int status)
        {
            // Codes 0 through 3 have their own captions; any other value falls back to "Pendente",
            // the same as 0.
            switch (status)
            {
                case 0:
                    return "Pendente";
                case 1:
                    return "Aguardando";
                case 2:
                    return "Respondido";
                case 3:
                    return "Finalizado";
                default:
                    return "Pendente";
            }
        }

        /// <summary>
        /// Removes this page from the navigation stack; called after a close or reopen request.
        /// </summary>
        public async void CloseChild()
        {
            await Navigation.PopAsync();
        }
    }
}
