/*
 * Shows one customer's details on a Xamarin.Forms page and opens related pages for that customer.
 * The constructor styles the two frames, stores the customer's id and name in Globals.cliente,
 * then starts LoadCliente without awaiting it. LoadCliente posts a JSON body to the service, reads
 * the reply into clienteObj, clears grid1 and adds one label row per non-empty field through
 * VField, which advances the row counter c. The four button handlers push a new page built from
 * the same customer id.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Net.Http;
using CalsaVio.app.Models;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Cliente : ContentPage
    {
        /// <summary>
        /// Also published as Globals.cliente, so code outside this page can read the current
        /// customer.
        /// </summary>
        public ClienteItem _cliente;
        public ClienteFull clienteObj;
        /// <summary>
        /// Next grid row VField will fill; it starts at 0 and only grows.
        /// </summary>
        public int c = 0;

        public Cliente(int id, string nome)
        {
            InitializeComponent();
            this.Frame1.Opacity = 0.95;
            this.Frame1.CornerRadius = 0;
            this.Frame1.BackgroundColor = Color.FromRgba(39, 116, 183, 210);
            this.Frame1.BorderColor = Color.FromRgba(39, 116, 183, 0);
            this.Frame1.Padding = 5;

            this.Frame2.Opacity = 0.95;
            this.Frame2.CornerRadius = 0;
            this.Frame2.BackgroundColor = Color.FromRgba(255, 255, 255, 210);
            this.Frame2.BorderColor = Color.FromRgba(255, 255, 255, 0);
            this.Frame2.Padding = 5;

            _cliente = new ClienteItem(id, nome);

            Globals.cliente = _cliente;

            BindingContext = this;

            // Not awaited, so the constructor returns while the request is still pending and the
            // grid fills in later.
            LoadCliente();

            Title = "Cliente";
        }

        public async void LoadCliente()
        {
            using (var client = new HttpClient())
            {
                Globals.Load();

                var uri = Globals.UrlService + "/CalsaVioCliente/GetCliente/0/0/0/0";
                // Sends the user id, customer id, bid and cargo as the string fields uid, cid, bid
                // and code.
                var content = new StringContent("{\"uid\":\"" + Globals.Auth.Id + "\", \"cid\":\"" + _cliente.id.ToString() + "\", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}", System.Text.Encoding.UTF8, "application/json");
                try
                {
                    var response = await client.PostAsync(uri, content);

                    // EnsureSuccessStatusCode throws on a non-success status, which sends control
                    // to the catch below.
                    var responseString = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    // A null result, as from a body of "null", becomes an empty ClienteFull so the
                    // field reads below do not throw.
                    clienteObj = JsonConvert.DeserializeObject<ClienteFull>(responseString) ?? new ClienteFull();
                }
                catch (Exception)
                {
                    // Unload runs on this path as well as at the end, and the return leaves the
                    // grid as it was.
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }



                this.grid1.Children.Clear();

                VField(_cliente.nome);
                // The separator keeps this text non-empty even when both parts are null ("-"), so
                // this row is always added.
                VField(clienteObj.cidadeTxt + "-" + clienteObj.uf);
                VField(clienteObj.bairro);
                VField(clienteObj.rua + " " + clienteObj.numero);
                VField(clienteObj.cep);

                Globals.Unload();
            }
        }

        /// <summary>
        /// Null or empty text adds nothing; otherwise it adds an auto-height row and puts a white
        /// label in column 1 of row c.
        /// </summary>
        public void VField(string t)
        {
            if (!String.IsNullOrEmpty(t))
            {
                this.grid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                this.grid1.Children.Add(
                        new Label
                        {
                            Text = t,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = 15,
                            TextColor = Color.White,
                        },
                        1, c
                    );
                c++;
            }

        }
        public async void Btn_Manutencao_Clicked(object sender, System.EventArgs e)
        {
            // Each handler passes only the customer id to the new page.
            var page = new Equipamentos(_cliente.id);
            await Navigation.PushAsync(page);
        }

        public async void Btn_Instalacao_Clicked(object sender, System.EventArgs e)
        {
            var page = new Instalacao(_cliente.id);
            await Navigation.PushAsync(page);
        }

        public async void Btn_CadEquipamento_Clicked(object sender, System.EventArgs e)
        {
            var page = new CadEquipamento(_cliente.id);
            await Navigation.PushAsync(page);
        }

        public async void Btn_OutroManutencao_Clicked(object sender, System.EventArgs e)
        {
            var page = new EquipamentosOutros(_cliente.id);

            await Navigation.PushAsync(page);
        }

    }
}
