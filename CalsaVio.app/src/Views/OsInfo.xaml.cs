/*
 * Shows one service order and lets the user change its status and technician notes on the server.
 * Draw fills grid1 with the header: number, client, phone and money values when money_visible is
 * set, signature, a status picker and general notes. It then fills grid2 with item rows. Every row
 * is placed through the shared counter c, which VField, BField and CField read and then advance.
 * Picker changes go to DropdownEvent and the notes save button to UpdateObs. Each posts a
 * hand-built JSON body to Globals.UrlService, and a failure shows an "Erro no Servidor" alert.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using CalsaVio.app.Models;
using CalsaVio.app.Models.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Picker = CalsaVio.app.Models.Components.Picker;

namespace CalsaVio.app.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OsInfo : ContentPage
    {
        /// <summary>
        /// The order being shown; DropdownEvent writes the new status back into it, and the
        /// signature page receives this same object.
        /// </summary>
        public OsItem _oi;
        /// <summary>
        /// Next free row index for whichever grid is being filled. Each helper places its view at
        /// row c and then increments it.
        /// </summary>
        public int c = 0;
        bool isLoading = false;
        /// <summary>
        /// Set true in Draw only when money values are visible and the order has a signature file
        /// name.
        /// </summary>
        public bool IsSigned = false;

        public OsInfo (OsItem oi)
		{
			InitializeComponent();

            // Alpha 210 of 255 makes both frame backgrounds slightly see-through, while the
            // alpha-0 borders are invisible.
            Frame1.Opacity = 0.95;
            Frame1.CornerRadius = 0;
            Frame1.BackgroundColor = Color.FromRgba(39, 116, 183, 210);
            Frame1.BorderColor = Color.FromRgba(39, 116, 183, 0);
            Frame1.Padding = 5;

            Frame2.Opacity = 0.95;
            Frame2.CornerRadius = 0;
            Frame2.BackgroundColor = Color.FromRgba(255, 255, 255, 210);
            Frame2.BorderColor = Color.FromRgba(255, 255, 255, 0);
            Frame2.Padding = 5;

            _oi = oi;
            // The page is its own binding context, so XAML bindings resolve against page members
            // such as IsSigned.
            this.BindingContext = this;
            Title = "Ordem de Serviço";

            // The focus, unfocus and text handlers apply one rule: the save button shows only when
            // the box has text and the order has no saved notes. For example, typing into an
            // empty-notes order shows BtnObs and raises BtnSnap's bottom margin from 100 to 180 so
            // it sits above it.
            this.obs_tecnico.Focused += (sender, e) =>
            {
                BtnObs.IsVisible = !String.IsNullOrEmpty(this.obs_tecnico.Text) && String.IsNullOrEmpty(_oi.obs_tecnico);

                if (BtnObs.IsVisible)
                {
                    BtnSnap.Margin = new Thickness(0, 0, 20, 180);
                }
                else
                {
                    BtnSnap.Margin = new Thickness(0, 0, 20, 100);
                }
            };

            this.obs_tecnico.Unfocused += (sender, e) =>
            {
                BtnObs.IsVisible = !String.IsNullOrEmpty(this.obs_tecnico.Text) && String.IsNullOrEmpty(_oi.obs_tecnico);

                if (BtnObs.IsVisible)
                {
                    BtnSnap.Margin = new Thickness(0, 0, 20, 180);
                }
                else
                {
                    BtnSnap.Margin = new Thickness(0, 0, 20, 100);
                }
            };

            this.obs_tecnico.TextChanged += (sender, e) =>
            {
                BtnObs.IsVisible = !String.IsNullOrEmpty(this.obs_tecnico.Text) && String.IsNullOrEmpty(_oi.obs_tecnico);

                if (BtnObs.IsVisible)
                {
                    BtnSnap.Margin = new Thickness(0, 0, 20, 180);
                }
                else
                {
                    BtnSnap.Margin = new Thickness(0, 0, 20, 100);
                }
            };

            Draw();
        }

        public async void Draw()
        {
            grid1.Children.Clear();
            grid2.Children.Clear();

            // Header rows go to grid1 in white, starting from the current value of c.
            VField("OS: " + _oi.numero + " " + _oi.data_emissao, 19, Color.White, grid1);

            VField("Cliente: " + _oi.cliente, 15, Color.White, grid1);

            if(_oi.money_visible)
            {
                if (!String.IsNullOrEmpty(_oi.telefone))
                {
                    VField("Telefone: " + _oi.telefone, 15, Color.White, grid1);
                }
            }

            // Loading saved notes here means an order that already has notes never shows the save
            // button, because _oi.obs_tecnico is non-empty.
            obs_tecnico.Text = _oi.obs_tecnico;

            if (_oi.money_visible)
            {
                VField("SubTotal: " + Convert.ToDouble(_oi.subtotal).ToString("C"), 15, Color.White, grid1);
                VField("Outros: " + Convert.ToDouble(_oi.outros).ToString("C"), 15, Color.White, grid1);
                VField("Total: " + Convert.ToDouble(_oi.total).ToString("C"), 15, Color.White, grid1);

                if(!String.IsNullOrEmpty(_oi.assinatura))
                {
                    IsSigned = true;
                    // The signature is stored as a file name, so ".jpg" is stripped for display
                    // only.
                    VField("Ass: " + _oi.assinatura.Replace(".jpg", ""), 15, Color.White, grid1);
                }
            }

            // Ids are strings compared against _oi.status; id "2" (Finalizado) is the value that
            // locks the picker, both here and in DropdownEvent.
            List<DropdownString> status_list = new List<DropdownString>();
            status_list.Add(new DropdownString() { id = "0", name = "Não Marcado" });
            status_list.Add(new DropdownString() { id = "1", name = "Pendente" });
            status_list.Add(new DropdownString() { id = "2", name = "Finalizado" });
            status_list.Add(new DropdownString() { id = "3", name = "Em Execução" });
            status_list.Add(new DropdownString() { id = "4", name = "Cancelado" });

            CField("Status", "status", grid1, status_list, _oi.status);

            if (!string.IsNullOrEmpty(_oi.obs))
            {
                VField(_oi.obs, 15, Color.White, grid1);
            }

            // c restarts at 0 so item rows begin at the top of grid2. An item with empty descricao
            // and hidden money values takes two rows: the model label and the separator.
            c = 0;
            foreach (OsItemService item in _oi.itens)
            {
                VField("(" + item.item + ") " + item.modelo);
                VField(item.descricao);

                if (_oi.money_visible)
                {
                    VField(Convert.ToDouble(item.valor_unitario).ToString("C"));
                    VField(Convert.ToDouble(item.valor_total).ToString("C"));
                }

                BField(grid2);
            }
        }

        /// <summary>
        /// Shorthand for item rows: black, size 15, in grid2.
        /// </summary>
        public void VField(string t)
        {
            VField(t, 15, Color.Black, grid2);
        }

        /// <summary>
        /// Null or empty text adds no row and leaves c unchanged, so missing fields leave no gaps;
        /// every label goes in column 1.
        /// </summary>
        public void VField(string t, int size, Color color, Grid grid)
        {
            if (!string.IsNullOrEmpty(t))
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                Label l = new Label
                {
                    Text = t,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = size,
                    TextColor = color
                };
                grid.Children.Add(l, 1, c);

                c++;
            }
        }

        /// <summary>
        /// Adds a one-unit-high black line after each item, always taking one row.
        /// </summary>
        public void BField(Grid grid)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            BoxView bv = new BoxView { Color = Color.Black, HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand };
            grid.Children.Add(bv, 1, c);
            c++;
        }

        /// <summary>
        /// Builds the status picker from ddlist. If value matches no id, FindIndex returns -1 and
        /// the picker starts with nothing selected.
        /// </summary>
        public void CField(string title, string field_name, Grid grid, List<DropdownString> ddlist, String value)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Picker cmb = new Picker
            {
                field_name = field_name,
                type = "dropdown",
                TextColor = Color.Black,
                BackgroundColor = Color.FromRgba(255, 255, 255, 200)
            };
            cmb.ItemsSource = ddlist;
            cmb.ItemDisplayBinding = new Binding("name");
            Console.WriteLine(value);
            cmb.SelectedIndex = ddlist.FindIndex(x => x.id == value);
            // A finished order (status "2") cannot be changed from this screen.
            cmb.IsEnabled = value != "2";
            // The handler is attached after SelectedIndex is set, so the initial selection does
            // not send an update request.
            cmb.SelectedIndexChanged += DropdownEvent;
            grid.Children.Add(cmb, 1, c);

            c++;
        }

        /// <summary>
        /// Sends the chosen status id together with the user id, order id, Bid and Cargo. Only
        /// after the server answers with success does it store the id in _oi and, for Finalizado,
        /// disable the picker.
        /// </summary>
        private async void DropdownEvent(object sender, EventArgs e)
        {
            try
            {
                using (HttpClient _client = new HttpClient())
                {
                    Picker cmb = (Picker)sender;

                    // Globals.Load runs before the request; Globals.Unload runs after success and
                    // also in the catch block.
                    Globals.Load();

                    // The body is built by string concatenation, with each value placed between
                    // quotes as it stands.
                    String str_data = "{\"uid\":\"" + Globals.Auth.Id + "\",  " +
                    "\"oid\":\"" + this._oi.id + "\", " +
                    "\"query\":\"" + ((DropdownString)cmb.SelectedItem).id + "\", " +
                    "\"bid\":\"" + Globals.Auth.Bid + "\", " +
                    "\"code\":\"" + Globals.Auth.Cargo + "\"}";

                    isLoading = true;

                    var content = new StringContent(str_data, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = null;
                    response = await _client.PostAsync(Globals.UrlService + "/CalsaVioOs/UpdateStatus/0/0/0/0", content);
                    // A non-success HTTP status throws here and jumps to the catch block, so
                    // _oi.status keeps its old value.
                    response.EnsureSuccessStatusCode();
                    string jsonString = await response.Content.ReadAsStringAsync();

                    Console.WriteLine("OLD status: " + this._oi.status);
                    this._oi.status = ((DropdownString)cmb.SelectedItem).id;
                    Console.WriteLine("NEW id: " + this._oi.status);

                    if(this._oi.status=="2")
                    {
                        cmb.IsEnabled = false;
                    }

                    Globals.Unload();
                }
            }
            catch (Exception) { isLoading = false; Globals.Unload(); await DisplayAlert("Erro", "Erro no Servidor", "Fechar"); }
        }

        /// <summary>
        /// Posts the current notes text for this order with the same identity fields as the status
        /// update. It does not change _oi.obs_tecnico, so the save button rule keeps treating the
        /// order as having no saved notes.
        /// </summary>
        public async void UpdateObs(System.Object sender, EventArgs e)
        {
            try
            {
                using (HttpClient _client = new HttpClient())
                {
                    Globals.Load();

                    // JsonConvert.ToString produces a quoted, escaped JSON string, so quotes or
                    // line breaks in the typed notes keep the body valid.
                    String str_data = "{\"uid\":\"" + Globals.Auth.Id + "\",  " +
                    "\"oid\":\"" + this._oi.id + "\", " +
                    "\"query\":" + JsonConvert.ToString(this.obs_tecnico.Text) + ", " +
                    "\"bid\":\"" + Globals.Auth.Bid + "\", " +
                    "\"code\":\"" + Globals.Auth.Cargo + "\"}";

                    isLoading = true;

                    var content = new StringContent(str_data, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = null;
                    response = await _client.PostAsync(Globals.UrlService + "/CalsaVioOs/UpdateObs/0/0/0/0", content);
                    response.EnsureSuccessStatusCode();
                    string jsonString = await response.Content.ReadAsStringAsync();

                    Globals.Unload();
                }
            }
            catch (Exception) { isLoading = false; Globals.Unload(); await DisplayAlert("Erro", "Erro no Servidor", "Fechar"); }
        }

        public async void Signature_Open_Clicked(System.Object sender, EventArgs e)
        {
            // Opens the signature page modally and hands it the same order object.
            await Navigation.PushModalAsync(new AssinaturaDigital(_oi));
        }

        public async void Snap_Clicked(System.Object sender, EventArgs e)
        {
            // The photo page receives only the order id, not the order object.
            await Navigation.PushModalAsync(new OrdemSnap(_oi.id));
        }
    }
}
