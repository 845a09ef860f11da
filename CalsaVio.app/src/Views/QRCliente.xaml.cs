/*
 * Looks up a client by a scanned tag and shows it on a Xamarin.Forms page. It posts the user's
 * credentials and the tag to a web service, shows the client's name and address as labels in a
 * grid, and then loads that client's equipment and maintenance records into two lists. The
 * constructor starts LoadCliente. Only when the client's company matches the user's does
 * LoadCliente go on to start LoadEquipamento and LoadManutencoes. Those two append to the trends
 * and trends1 collections, with the page as its own binding context. Each request is wrapped in
 * Globals.Load and Globals.Unload and shows an alert on any exception. Selecting a row opens a
 * detail page chosen by the item's isar or tipo value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using CalsaVio.app.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRCliente : ContentPage
    {
        /// <summary>
        /// Set from the fetched client's id in LoadCliente. LoadManutencoes and both selection
        /// handlers read this field, so it stays 0 until a client response has been handled.
        /// </summary>
        public int cliente_id = 0;
        /// <summary>
        /// Stays null until the client request succeeds. A response that deserializes to null is
        /// replaced by an empty ClienteFull, so the field reads that follow do not hit null.
        /// </summary>
        public ClienteFull clienteObj;
        private ObservableCollection<EquipamentoItem> _trends;
        private ObservableCollection<ManutencaoItem> _trends1;

        /// <summary>
        /// Created on first access, so adding items never meets a null collection.
        /// </summary>
        public ObservableCollection<EquipamentoItem> trends
        {
            get { return _trends ?? (_trends = new ObservableCollection<EquipamentoItem>()); }
        }
        public ObservableCollection<ManutencaoItem> trends1
        {
            get { return _trends1 ?? (_trends1 = new ObservableCollection<ManutencaoItem>()); }
        }


        public string tag = "";

        /// <summary>
        /// Row index for the next label that VField places in grid1, advanced once per label added.
        /// </summary>
        public int c = 0;
        /// <summary>
        /// Starts as true and is overwritten by each loaded equipment item, so the last item's isar
        /// decides it. ManutencaoHtml receives this value when a maintenance row is picked.
        /// </summary>
        public bool isAr = true;
         public QRCliente(string tag)
        {
            InitializeComponent();
            Frame1.Opacity = 0.95;
            Frame1.CornerRadius = 0;
            Frame1.BackgroundColor = Color.FromRgba(39, 116, 183, 210);
            Frame1.BorderColor = Color.FromRgba(39, 116, 183, 0);
            Frame1.Padding = 5;

            // Lets bindings on the page resolve the trends and trends1 properties of this page.
            BindingContext = this;
            this.tag = tag;
            Globals.Tag = tag;
            // LoadCliente is async void, so the constructor continues and attaches the list
            // handlers while the request is still in flight.
            LoadCliente();
            Title = "Cliente";
            EquipamentosListView.BackgroundColor = Color.FromRgba(255, 255, 255, 150);
            ManutencoesListView.BackgroundColor = Color.FromRgba(255, 255, 255, 150);

            EquipamentosListView.ItemSelected += ListView_ItemSelected;
            ManutencoesListView.ItemSelected += MListView_ItemSelected;
         }

        public async void LoadCliente()
        {
            using (var client = new HttpClient())
            {
                Globals.Load();

                // Only the tag goes through JsonConvert.ToString, which quotes and escapes it, and
                // a null tag is sent as "". The other values are placed between literal quotes as
                // they are.
                var content = new StringContent("{\"uid\":\"" +
                                                Globals.Auth.Id + "\", \"tag\":" + Newtonsoft.Json.JsonConvert.ToString(tag ?? "") + ", \"bid\":\"" +
                                                Globals.Auth.Bid + "\", \"code\":\"" +
                                                Globals.Auth.Cargo + "\"}",
                    Encoding.UTF8, "application/json");

                try
                {
                    var response = await client.PostAsync(Globals.UrlService + "CalsaVioCliente/GetClienteI/0/0/0/0", content);
                    // EnsureSuccessStatusCode throws on a non-success status, so server errors
                    // reach the same catch as network or parse failures.
                    string responseString = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    clienteObj = Newtonsoft.Json.JsonConvert.DeserializeObject<ClienteFull>(responseString) ?? new ClienteFull();
                }
                catch (Exception)
                {
                    // Unload is needed here because the return skips the Unload further down.
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }
                grid1.Children.Clear();
                Globals.Cliente = clienteObj.nome;
                VField(clienteObj.nome);
                // Concatenated fields are rarely empty. A city "X" with a null uf shows as "X-",
                // and a null rua and numero give " ", which is not empty, so a blank row is added.
                VField(clienteObj.cidadeTxt + "-" + clienteObj.uf);
                VField(clienteObj.bairro);
                VField(clienteObj.rua + " " + clienteObj.numero);
                VField(clienteObj.cep);
                VField(clienteObj.email);
                Globals.Unload();
                cliente_id = clienteObj.id;
                // An empty nome counts as not found, and this also covers the empty ClienteFull
                // used when the response was null.
                if (string.IsNullOrEmpty(clienteObj.nome))
                {
                    await DisplayAlert("Erro", "Cliente não encontrado", "Fechar");
                    await Navigation.PopAsync();
                }
                else
                {
                    // The user's Bid string is compared with the client's bid converted to text.
                    // On a mismatch the user may ask for a transfer, and no lists are loaded.
                    if (Globals.Auth.Bid != clienteObj.bid.ToString())
                    {
                        if (await DisplayAlert("Erro",
                            "Esse Cliente pertence a outra empresa cadastrada, deseja solicitar a transferência de cliente ao administrador?",
                            "Sim", "Não"))
                        {
                            var transferencia = new Transferencia(clienteObj);
                            await Navigation.PushAsync(transferencia);
                        }
                    }
                    else
                    {
                        // Both calls start without being awaited, so they run at the same time.
                        // LoadManutencoes relies on the cliente_id field already set above.
                        LoadEquipamento(clienteObj.id);
                        LoadManutencoes();
                    }

                }

            }
        }

        public async void LoadEquipamento(int cliente_id)
        {
            using (var client = new HttpClient())
            {
                Globals.Load();
                var content = new StringContent("{\"uid\":\"" +
                                                Globals.Auth.Id + "\", \"cid\":\"" + cliente_id.ToString() + "\", \"tag\":" + Newtonsoft.Json.JsonConvert.ToString(tag ?? "") + ", \"bid\":\"" +
                                                Globals.Auth.Bid + "\", \"code\":\"" +
                                                Globals.Auth.Cargo + "\"}",
                    Encoding.UTF8, "application/json");

                ObservableCollection<EquipamentoItem> list;
                try
                {
                    var response = await client.PostAsync(Globals.UrlService + "/CalsaVioEquipamento/GetByTag/0/0/0/0",
                        content);
                    var responseString = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                    // A null deserialization result makes the ObservableCollection constructor
                    // throw ArgumentNullException, which the catch turns into the server error
                    // alert.
                    list = new ObservableCollection<EquipamentoItem>(
                        Newtonsoft.Json.JsonConvert.DeserializeObject<List<EquipamentoItem>>(responseString));
                }
                catch (Exception)
                {
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }

                // Items are appended, not replaced, so a second call would add duplicates to the
                // list.
                if (list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        trends.Add(item);
                        isAr = item.isar == 1;
                    }
                }
                Globals.Unload();
            }
        }

        public async void LoadManutencoes()
        {
            using (var client = new HttpClient())
            {
                Globals.Load();
                var content = new StringContent("{\"uid\":\"" +
                                                Globals.Auth.Id + "\", \"cid\":\"" + cliente_id.ToString() + "\", \"tag\":" + Newtonsoft.Json.JsonConvert.ToString(tag ?? "") + ", \"bid\":\"" +
                                                Globals.Auth.Bid + "\", \"code\":\"" +
                                                Globals.Auth.Cargo + "\"}",
                    Encoding.UTF8, "application/json");

                ObservableCollection<ManutencaoItem> list;
                try
                {
                    var response = await client.PostAsync(Globals.UrlService + "CalsaVioManutencao/GetByTag/0/0/0/0",
                        content);
                    var responseString = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                    list = new ObservableCollection<ManutencaoItem>(
                        Newtonsoft.Json.JsonConvert.DeserializeObject<List<ManutencaoItem>>(responseString));
                }
                catch (Exception)
                {
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }

                // The maintenance list is shown only when at least one record came back.
                if (list.Count > 0)
                {
                    ManutencoesListView.IsVisible = true;
                    foreach (var item in list)
                    {
                        trends1.Add(item);
                    }
                }
                else
                {
                    ManutencoesListView.IsVisible = false;
                }
                Globals.Unload();
            }
        }

        /// <summary>
        /// Skips null or empty text. Otherwise it adds a star-height row and puts a white label in
        /// column 1 of row c. For example, six non-empty fields fill rows 0 to 5.
        /// </summary>
        public void VField(string t)
        {
            if (!string.IsNullOrEmpty(t))
            {
                grid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid1.Children.Add(new Label()
                {
                    Text = t,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 15,
                    TextColor = Color.White
                },1,c);
                c++;
            }

            
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as EquipamentoItem;
            if (item == null)
                return;

            // An isar of 1 opens Manutencao. Any other value opens ManutencaoOutro with an empty
            // third argument.
            if (item.isar == 1)
            {
                var page = new Manutencao(item,cliente_id);
                await Navigation.PushAsync(page);
            }
            else
            {
                var page = new ManutencaoOutro(item, cliente_id,"");
                await Navigation.PushAsync(page);
            }


            //Deselect Item
            ((ListView)sender).SelectedItem = null;
        }

        async void MListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ManutencaoItem;
            if (item == null)
                return;

            // Records with tipo 2 or 4 open nothing and stay selected, because deselection only
            // happens inside this branch.
            if (item.tipo != 4 && item.tipo != 2)
            {
                var page = new ManutencaoHtml(item, isAr);
                await Navigation.PushAsync(page);

                //Deselect Item
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
