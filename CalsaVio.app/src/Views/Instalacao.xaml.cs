/*
 * Builds an installation form from a fixed field list, lets the user look up an existing equipment
 * record by tag to prefill part of it, and posts the filled form to the web service. The
 * constructor renders instalacao_fields into instalacao_grid and subscribes to "STT" messages so
 * recognized speech reaches the form. Typing a tag of five or more characters runs
 * LoadEquipamentos, which fills the Equipamento picker. Picking an item copies its data into the
 * form and stores its id in equipamento_id. Salvar_Clicked reads the form as JSON, adds the ids,
 * auth data and the shared Globals.Fotos list, and posts it, with Globals.Load and Globals.Unload
 * around the request.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalsaVio.app.Core;
using CalsaVio.app.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Instalacao : ContentPage {
        /// <summary>
        /// Client the installation belongs to; sent as "cid" both when saving and when looking up
        /// equipment.
        /// </summary>
        public int cliente_id;
        /// <summary>
        /// Starts empty and is set only when a picker selection matches a loaded equipment, so a
        /// save without a lookup sends an empty "eid".
        /// </summary>
        public string equipamento_id;
        private ISpeechToText _speechRecognitionInstance;
        /// <summary>
        /// Result of the latest tag lookup; null until the first successful lookup, and
        /// OnEquipamentoChanged swallows the exception that causes.
        /// </summary>
        private ObservableCollection<Equipamento> _equipamentos;
        /// <summary>
        /// The field_name values are the keys used by SetPickerValue and SetEntryValue, so
        /// "modelo", "marca", "local" and "capacidade" must keep matching OnEquipamentoChanged. The
        /// dropdown SourcePost strings read Globals.Auth when the page is constructed, not when the
        /// dropdown loads. Each radiogroup preselects "Não" with value "0".
        /// </summary>
        public FormField[] instalacao_fields = {
                                                 new FormField { field_name="data", name="Data", type="datepicker"},
                                                 new FormField { field_name="user_id", name="Instalador", type="dropdown", Source=Globals.UrlService+"CalsaVioInstalacao/Executantes/0/0/0/0", SourcePost="{\"bid\":"+Globals.Auth.Bid+", \"code\":\""+Globals.Auth.Cargo+"\"}"},
                                                 new FormField { field_name="modelo", name="Modelo", type="dropdown", Source=Globals.Url+"json/modelos.json", SourcePost=""},
                                                 new FormField { field_name="marca", name="Marca", type="text"},
                                                 new FormField { field_name="capacidade", name="Capacidade", type="text"},
                                                 new FormField { field_name="local", name="Local", type="text"},
                                                 new FormField { field_name="garantia", name="Garantia da Instalação", type="datepicker"},
                                                 new FormField { field_name="descricao", name="Descrição do serviço [Mic]", type="textarea"},
                                                 // *Pre instalação
                                                 new FormField { field_name="", name="Questionário de pré-instalação", type="title"},
                                                 new FormField { field_name="embalado", name="Equipamento está devidamente embalado e sem avarias?", type="radiogroup", Source="[{key:'Sim', value:'1', space:80}, {key:'Não', value:'0',space:0, selected:true}]"},
                                                 new FormField { field_name="embalado_obs", name="Observação sobre a embalagem", type="textarea"},
                                                 new FormField { field_name="compativel", name="As unidades interna e externa são compatíveis?", type="radiogroup", Source="[{key:'Sim', value:'1', space:80}, {key:'Não', value:'0',space:0, selected:true}]"},
                                                 new FormField { field_name="compativel_obs", name="Observação sobre a compatibilidade", type="textarea"},
                                                 new FormField { field_name="notafiscal", name="Equipamentos conferem com dados da nota fiscal?", type="radiogroup", Source="[{key:'Sim', value:'1', space:80}, {key:'Não', value:'0',space:0, selected:true}]"},
                                                 new FormField { field_name="notafiscal_obs", name="Observação sobre a nota fiscal", type="textarea"},
                                                 new FormField { field_name="preparado", name="Local onde será instalado está devidamente preparado para receber a instalação?", type="radiogroup", Source="[{key:'Sim', value:'1', space:80}, {key:'Não', value:'0',space:0, selected:true}]"},
                                                 new FormField { field_name="preparado_obs", name="Observação sobre o local", type="textarea"},
                                                 // *Pos instalação
                                                 new FormField { field_name="", name="Questionário de pós-instalação", type="title"},
                                                 new FormField { field_name="ambiente", name="O ambiente é compatível?", type="radiogroup", Source="[{key:'Sim', value:'1', space:80}, {key:'Não', value:'0',space:0, selected:true}]"},
                                                 new FormField { field_name="ambiente_obs", name="Observação sobre o ambiente", type="textarea"},
                                                 new FormField { field_name="medidas", name="Altura e laterais respeitam distância mínima exigida pelo fabricante?", type="radiogroup", Source="[{key:'Sim', value:'1', space:80}, {key:'Não', value:'0',space:0, selected:true}]"},
                                                 new FormField { field_name="medidas_obs", name="Observação sobre as medidas", type="textarea"},
                                                 new FormField { field_name="cobre", name="Quantos metros de cobre foram utilizados?", type="text"},
                                                 new FormField { field_name="cobre_obs", name="Observação sobre o cobre", type="textarea"},
                                                 new FormField { field_name="gas", name="Houve necessidade complementar gás?", type="radiogroup", Source="[{key:'Sim', value:'1', space:80}, {key:'Não', value:'0',space:0, selected:true}]"},
                                                 new FormField { field_name="gas_obs", name="Observação sobre o gas", type="textarea"},
                                                 new FormField { field_name="vacuo", name="O vácuo atingiu os microns necessários?", type="radiogroup", Source="[{key:'Sim', value:'1', space:80}, {key:'Não', value:'0',space:0, selected:true}]"},
                                                 new FormField { field_name="vacuo_obs", name="Observação sobre o vácuo", type="textarea"},
                                                 new FormField { field_name="tempo", name="Quanto tempo levou?", type="text"},
                                                 new FormField { field_name="tempo_obs", name="Observação sobre o tempo", type="textarea"},
                                                 new FormField { field_name="testados", name="Equipamentos foram devidamente testados na presença do cliente ou responsável?", type="radiogroup", Source="[{key:'Sim', value:'1', space:80}, {key:'Não', value:'0',space:0, selected:true}]"},
                                                 new FormField { field_name="testados_obs", name="Observação sobre os testes", type="textarea"},
                                                 new FormField { field_name="assinado", name="O cliente assinou a ordem de serviço?", type="radiogroup", Source="[{key:'Sim', value:'1', space:80}, {key:'Não', value:'0',space:0, selected:true}]"},
                                                 new FormField { field_name="assinado_obs", name="Observação sobre a assinatura", type="textarea"},

        };
        public Forms instalacao_form = new Forms();
        public List<string> fotos = new List<string>();

        public Instalacao(int cliente_id) {
            InitializeComponent();
            // Globals.Fotos is shared state that Salvar_Clicked joins into the request, so
            // clearing it here keeps photos from an earlier page out of this installation.
            Globals.Fotos.Clear();
            this.cliente_id = cliente_id;
            equipamento_id = "";
            // Binding to the page itself lets XAML bindings resolve against this class's public
            // members.
            BindingContext = this;

            Title = "Instalação";

            // The photo button stays in its XAML state unless the logged-in user's permission is
            // exactly the string "1".
            if (Globals.Auth.PhotoPermission == "1") {
                BtnPhoto1.IsVisible = true;
            }

            // Must run after InitializeComponent, because instalacao_grid is created by the XAML
            // load.
            instalacao_form.CreateForm(instalacao_grid, instalacao_fields);

            // A failing lookup is swallowed and leaves _speechRecognitionInstance null, so the
            // page still opens without speech support.
            try {
                _speechRecognitionInstance = DependencyService.Get<ISpeechToText>();
            }
            catch (Exception e) {
            }

            // Speech results can come from two sender types on the same "STT" message, and both
            // subscriptions route the text to the same handler.
            MessagingCenter.Subscribe<ISpeechToText, string>(this, "STT", (sender, args) => {
                SpeechToTextFinalResultReceived(args);
            });

            MessagingCenter.Subscribe<ISpeechToText>(this, "Final", (sender) => {
            });

            MessagingCenter.Subscribe<IMessageSender, string>(this, "STT", (sender, args) => {
                SpeechToTextFinalResultReceived(args);
            });

        }
        /// <summary>
        /// An async void event handler: the confirmation dialog must be accepted before anything is
        /// built or sent.
        /// </summary>
        public async void Salvar_Clicked(object sender, EventArgs e) {

            var confirm = await DisplayAlert("Confirmar", "Deseja Salvar essa instalação?", "Sim", "Não");

            if (confirm == false) {
                return;
            }

            string json = "";

            // Takes the current field values from the form as a JSON object. The keys added below
            // are merged into that object.
            JObject jsonInstalacao = instalacao_form.Json();

            jsonInstalacao.Add("eid", equipamento_id);
            jsonInstalacao.Add("cid", cliente_id);
            jsonInstalacao.Add("code", Globals.Auth.Cargo);
            jsonInstalacao.Add("bid", Globals.Auth.Bid);

            // Photos travel as one comma-separated string. For example, entries "a" and "b" become
            // "a,b", and an empty list becomes "".
            jsonInstalacao.Add("photos", string.Join(",", Globals.Fotos));

            json = JsonConvert.SerializeObject(jsonInstalacao);

            using (var client = new HttpClient()) {
                try {
                    // Load is inside the try so that every path below, including the catch, can
                    // pair it with Unload.
                    Globals.Load();

                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(Globals.UrlService + "CalsaVioInstalacao", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    // The service answers with a JSON string, and only the literal "error" counts
                    // as a rejection. Any other string is treated as success.
                    var retorno = JsonConvert.DeserializeObject<string>(responseString);

                    if (retorno.ToString() != "error") {
                        await DisplayAlert("Sucesso", "Instalação Salva!", "Fechar");
                        // Closing the page comes before Unload, so the loading state lasts until
                        // navigation finishes.
                        await Navigation.PopAsync();
                        Globals.Unload();
                    } else {
                        await DisplayAlert("Erro", "Dados Incorretos!", "Fechar");
                        Globals.Unload();
                    }
                } catch (Exception ex) {
                    // Network failures and response bodies that are not a JSON string end up here.
                    // Unload runs first so the alert is not shown under the loading state.
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                }
            }
        }

        /// <summary>
        /// Hands recognized text to the form, which decides which field receives it.
        /// </summary>
        void SpeechToTextFinalResultReceived(String args) {
            instalacao_form.Update(args);
        }

        public async void Picture1_Clicked(object sender, EventArgs e) {
            await Navigation.PushModalAsync(new UploadPhotos());
        }

        /// <summary>
        /// Toggles the tag box and always hides the picker, so results from an earlier search stay
        /// hidden until a new lookup fills it.
        /// </summary>
        public void Buscar_Clicked(object sender, EventArgs e) {
           
            TagName.IsVisible = !TagName.IsVisible;
            Equipamento.IsVisible = false;
        }

        public void OnTextChanged(object sender, EventArgs e) {
            // A lookup fires only from five characters on. For example, "AB12" does nothing and
            // "AB123" queries, and every further keystroke sends another request.
            if (TagName.Text.Length >= 5) {
                LoadEquipamentos();

            }
        }
        public void OnEquipamentoChanged(object sender, EventArgs e) {

            // The sender is the Equipamento picker whose items are the DropdownString list built
            // in LoadEquipamentos.
            Picker picker = (Picker)sender;
            try {
                // Matches the selected item's id against the loaded list. If nothing is selected
                // or nothing matches, the exception is swallowed, the form is left unchanged, and
                // equipamento_id keeps its earlier value.
                Equipamento equipamento = _equipamentos.Where(v => v.id == ((DropdownString)picker.SelectedItem).id).First();

                string modelo = equipamento.modelo;
                string marca = equipamento.marca;
                string local = equipamento.local;
                string capacidade = equipamento.capacidade;
                equipamento_id = equipamento.id;

                // "modelo" is a dropdown field and needs the picker setter; the other three fields
                // are text entries.
                instalacao_form.SetPickerValue("modelo", modelo);
                instalacao_form.SetEntryValue("marca", marca);
                instalacao_form.SetEntryValue("local", local);
                instalacao_form.SetEntryValue("capacidade", capacidade);
            }
            catch (Exception) {

            }


        }

        public async void LoadEquipamentos() {
            using (var client = new HttpClient()) {
                Globals.Load();

                // The body is assembled by string concatenation, so every value, including the
                // numeric client id, is sent as a JSON string, and the tag text is inserted as
                // typed.
                var content = new StringContent("{\"cid\":\"" + cliente_id.ToString() + "\", \"tag\":\"" + TagName.Text + "\", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}", Encoding.UTF8, "application/json");
                try {
                    var response = await client.PostAsync(Globals.UrlService + "/CalsaVioEquipamento/GetByTag/0/0/0/0", content);
                    // A non-success status throws here and is reported by the catch below as a
                    // server error.
                    var responseString = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                    var lista = JsonConvert.DeserializeObject<List<Equipamento>>(responseString);

                    _equipamentos = new ObservableCollection<Equipamento>(lista);

                    List<DropdownString> valuestemp = new List<DropdownString>();

                    if (_equipamentos.Count > 0) {
                        foreach (Equipamento equipamento in _equipamentos) {
                            DropdownString d = new DropdownString() {
                                id = equipamento.id,
                                name = equipamento.tag + " " + equipamento.modelo,
                            };

                            // The id is kept alongside the display name so OnEquipamentoChanged
                            // can find the full Equipamento record again.
                            valuestemp.Add(d);
                        }

                    }
                    Equipamento.ItemsSource = valuestemp;
                    // The items are DropdownString objects, so the picker needs this binding to
                    // show their name rather than the type name.
                    Equipamento.ItemDisplayBinding = new Binding("name");
                    // Preselects the first result so the picker does not open with an empty
                    // selection.
                    Equipamento.SelectedIndex = 0;

                    // The picker is shown only when the lookup returned at least one equipment.
                    if (Equipamento.Items.Count > 0) {
                        Equipamento.IsVisible = true;

                    } else {
                        Equipamento.IsVisible = false;
                    }
                }
                catch (Exception e) {
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                }

                // Runs after both the success path and the catch, because the catch does not
                // rethrow.
                Globals.Unload();
            }
        }
    }
}
