/*
 * Shows one agenda item as labels in two grids, with buttons to open a driving route, fetch and
 * open the linked service order, or open equipment pages. The constructor styles both frames,
 * stores the item and calls Draw. Draw clears the grids and adds one label for each non-empty
 * field through VField. The public counter c holds the next grid row; Draw resets it to zero
 * before filling the second grid. Btn_Os posts the item's os value with data from Globals.Auth
 * and, on a non-null reply, pushes an OsInfo page built from the JSON.
 */
using System;
using System.Net.Http;
using System.Text;
using CalsaVio.app.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgendaInfo : ContentPage
    {
        private AgendaItem _ai;
        /// <summary>
        /// Row index for the next label VField adds; it advances only when a label is actually
        /// added.
        /// </summary>
        public int c = 0;
        bool isLoading = false;
        public AgendaInfo(AgendaItem ai)
        {
            InitializeComponent();
            Frame1.Opacity       = 0.95;
            Frame1.CornerRadius  = 0;
            Frame1.BackgroundColor = Color.FromRgba(39, 116, 183, 210);
            Frame1.BorderColor = Color.FromRgba(39, 116, 183, 0);
            Frame1.Padding = 5;

            Frame2.Opacity       = 0.95;
            Frame2.CornerRadius  = 0;
            Frame2.BackgroundColor = Color.FromRgba(255, 255, 255, 210);
            Frame2.BorderColor = Color.FromRgba(255, 255, 255, 0);
            Frame2.Padding = 5;

            _ai = ai;
            BindingContext = this;
            Title = "Agendamento";
            Draw();
        }

        public async void Draw()
        {
            grid1.Children.Clear();
            grid2.Children.Clear();

            VField(_ai.evento,18, Color.White, grid1);
            string diaSemana = " ";
            try
            {
                // Expects hora to begin with a day/month date before a space, e.g. "05/03 14:00"
                // gives dia "05" and mes "03", and the current year is assumed; any parse or date
                // failure leaves diaSemana as a single space.
                var diaSpt = _ai.hora.Split(' ');
                var dia = diaSpt[0].Split('/')[0];
                var mes = diaSpt[0].Split('/')[1];

                string year   = DateTime.Now.ToString("yyyy");
                DateTime data = new DateTime(Convert.ToInt32(year), Convert.ToInt32(mes), Convert.ToInt32(dia));
                string[] dias = new string[] { "Domingo", "Segunda-Feira", "Terça-Feira", "Quarta-Feira", "Quinta-Feira", "Sexta-Feira", "Sábado" };
                // DayOfWeek counts from Sunday as 0, matching the order of dias, so a Monday gives
                // " - Segunda-Feira".
                diaSemana = " - "+dias[(int)data.DayOfWeek];
            }
            catch (Exception e) { }

            VField(_ai.hora+diaSemana, 19, Color.White, grid1);
            // Rows in grid2 start from zero regardless of how many rows grid1 received.
            c = 0;
            VField(_ai.nome);          
            VField(_ai.cidadeTxt+"-"+_ai.uf);
            VField(_ai.bairro);
            VField(_ai.rua +" "+_ai.numero);
            VField(_ai.cep);
            VField(_ai.referencia);
        }

        public void VField(string t)
        {
            // Default style for detail fields: size 15 black text placed in grid2.
            VField(t, 15, Color.Black, grid2);
        }

        public void VField(string t, int size, Color color, Grid grid)
        {

            // Null or empty values add neither a row nor a label, so hidden fields leave no blank
            // rows and c stays put.
            if (!string.IsNullOrEmpty(t))
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // The label goes in column 1 at row c, the row just added.
                grid.Children.Add(
                    new Label
                    {
                        Text                = t,
                        HorizontalOptions   = LayoutOptions.FillAndExpand,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize            = size,
                        TextColor           = color
                    }, 1, c);
                c++;
            }
        }

        public async void Btn_Maps(object sender, EventArgs e)
        {
            try
            {
                Location location   = new Location(Convert.ToDouble(_ai.latitude), Convert.ToDouble(_ai.longitude));
                var options         = new MapLaunchOptions { NavigationMode = NavigationMode.Driving };
                await Map.OpenAsync(location, options);
            }
            catch (Exception)
            {
                await DisplayAlert("Erro", "Não foi possível abrir o mapa", "Fechar");
            }
        }
        public async void Btn_Os(object sender, EventArgs e)
        {
            // Without an os value there is nothing to query, so no request is sent.
            if (string.IsNullOrEmpty(_ai.os))
            {
                await DisplayAlert("Erro", "Não há OS associada a este agendamento", "Fechar");
                return;
            }

            try
            {
                using (var client = new HttpClient())
                {
                    // Globals.Load is followed by Globals.Unload both after the reply is read and
                    // in the catch block.
                    Globals.Load();
                    // JSON body carrying the user id, the os value as query, and Bid and Cargo
                    // from Globals.Auth.
                    string outputjson = "{\"uid\":\"" + Globals.Auth.Id + "\", \"query\":\"" + _ai.os + "\", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}";

                    isLoading =  true;
                    var content = new StringContent(outputjson, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(Globals.UrlService + "/CalsaVioOs/GetOs/0/0/0/0", content);

                    string responseString = await response.Content.ReadAsStringAsync();
                    isLoading = false;
                    Globals.Unload();

                    // An empty body or the literal JSON null means no order was found for this
                    // item.
                    if (string.IsNullOrEmpty(responseString) || responseString == "null")
                    {
                        await DisplayAlert("Erro", "Não há OS associada a este agendamento", "Fechar");
                        return;
                    }

                    OsItem os = JsonConvert.DeserializeObject<OsItem>(responseString);

                    OsInfo info = new OsInfo(os);
                    await Navigation.PushAsync(info);
                }
            }
            catch(Exception ex)
            {
                // Any failure, including a reply that is not valid OsItem JSON, clears the flag
                // and shows this alert.
                isLoading = false;
                Globals.Unload();
                await DisplayAlert("Erro", "esta Os não pode ser visualizada, pode ter sido finalizada", "Fechar");
            }
        }
        public async void Btn_Equipamentos(object sender, EventArgs e)
        {
            // The item is stored in Globals.agenda before pushing, since the page is given only
            // its id.
            Globals.agenda = _ai;
            EquipamentosCliente info = new EquipamentosCliente(_ai.id);
            await Navigation.PushAsync(info);
        }
        public async void Btn_EquipamentosOutros(object sender, EventArgs e)
        {
            // As with Btn_Equipamentos, the full item goes to Globals.agenda and the page gets
            // only the id.
            Globals.agenda = _ai;
            EquipamentosClienteOutros info = new EquipamentosClienteOutros(_ai.id);
            await Navigation.PushAsync(info);
        }
    }
}
