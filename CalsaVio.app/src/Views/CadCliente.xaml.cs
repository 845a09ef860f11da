/*
 * Builds a client-registration page from a fixed field list, rendering it into `cliente_grid`
 * through the `Forms` helper and reacting to that helper's dropdown-change and entry-blur events.
 * Picking a state posts its id to the server and fills the city picker with the returned list, and
 * picking a client type sets a flag. Leaving the CNPJ or CPF entry asks the server whether that
 * number already exists and clears the entry if it does; leaving the name entry sets another flag.
 * Speech-to-text messages are forwarded into the form, and saving needs the name and type flags
 * before it posts the collected values.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalsaVio.app.Core;
using CalsaVio.app.Models;


namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadCliente : ContentPage
    {

        /// <summary>
        /// Resolved in the constructor; any exception during resolution is swallowed, so the field
        /// may stay unset.
        /// </summary>
        private ISpeechToText _speechRecognitionInstance;

        /// <summary>
        /// Each entry describes one control that `CreateForm` places in the grid, and `field_name`
        /// is what the event handlers compare against. `Mask` gives an input pattern, and a
        /// dropdown with `Source` takes its items from that address. `cidade` has no `Source`, so
        /// its items come only from `DropdownAction` after a state is picked.
        /// </summary>
        public FormField[] cliente_fields = {
            new FormField(){field_name = "cnpj",name = "CNPJ",type = "text",Mask = "XX.XXX.XXX/XXXX-XX"},
            new FormField(){field_name = "cpf",name = "CPF",type = "text",Mask = "XXX.XXX.XXX-XX"},
            new FormField(){field_name = "nome",name = "Nome / Razão",type = "text"},
            new FormField(){field_name = "tipo",name = "Tipo de Cliente",type = "dropdown",Source = "http://data.example/json/pessoas.json",SourcePost = ""},
            new FormField(){field_name = "nascimento",name = "Nascimento / Fundação",type = "datepicker"},
            new FormField(){field_name = "contato",name = "Contato / Nome Fantasia",type = "text"},
            new FormField(){field_name = "cargo",name = "Cargo / Função",type = "text"},
            new FormField(){field_name = "profissao",name = "Profissão / Atividade",type = "text"},
            new FormField(){field_name = "rua",name = "Rua / Logradouro",type = "text"},
            new FormField(){field_name = "numero",name = "Número",type = "text"},
            new FormField(){field_name = "bairro",name = "Bairro",type = "text"},
            new FormField(){field_name = "uf",name = "Estado",type = "dropdown",Source = "http://data.example/json/estadosm.json",SourcePost = ""},
            new FormField(){field_name = "cidade",name = "Cidade",type = "dropdown"},
            new FormField(){field_name = "cep",name = "CEP",type = "text",Mask = "XXXXX-XXX"},
            new FormField(){field_name = "telefone",name = "Telefone",type = "text"},
            new FormField(){field_name = "celular",name = "Celular",type = "text"},
            new FormField(){field_name = "email",name = "E-mail",type = "text"},
            new FormField(){field_name = "site",name = "Site",type = "text"},
            new FormField(){field_name = "referencia",name = "Referência",type = "text"},
            new FormField(){field_name = "rg",name = "RG",type = "text"},
            new FormField(){field_name = "ie",name = "I.E.",type = "text"}
        };

        public Forms cliente_form = new Forms();
        /// <summary>
        /// Starts true and goes false only when the server reports the CNPJ already exists; a
        /// failed request leaves it unchanged.
        /// </summary>
        private bool cnpj_ok = true;
        private bool cpf_ok = true;
        /// <summary>
        /// Starts false, together with `pessoa_ok`, so `Salvar_Clicked` refuses until the name
        /// entry has been left non-empty and a type with a non-empty id has been picked.
        /// </summary>
        private bool nome_ok = false;
        private bool pessoa_ok = false;

        public CadCliente()
        {
            InitializeComponent();
            // Lets bindings in the XAML resolve against this page's members.
            BindingContext = this;
            Title = "Cadastro de Cliente";
            // The controls must exist before the handlers below can receive their events.
            cliente_form.CreateForm(cliente_grid, cliente_fields);
            try
            {
                _speechRecognitionInstance = DependencyService.Get<ISpeechToText>();
            }
            catch(Exception){}
            // The same "STT" text is accepted from both `ISpeechToText` and `IMessageSender`
            // senders, and both go to the same handler.
            MessagingCenter.Subscribe<ISpeechToText, string>(this, "STT", (sender, args) => {
                SpeechToTextFinalResultReceived(args);
            });
            MessagingCenter.Subscribe<ISpeechToText>(this, "Final", (sender) => {
            });
            MessagingCenter.Subscribe<IMessageSender, string>(this, "STT", (sender, args) => {
                SpeechToTextFinalResultReceived(args);
            });
            cliente_form.DropdownChange += DropdownAction;
            cliente_form.EntryBlur += EntryAction;
        }

        private void SpeechToTextFinalResultReceived(string args)
        {
            // How the recognized text is applied to the fields is decided by `Forms.Update`.
            cliente_form.Update(args);
        }

        private async void DropdownAction(object sender, EventArgs e){
            // The cast throws if the sender is not this picker type.
            Models.Components.Picker picker = (Models.Components.Picker)sender;
            if(picker.field_name == "uf"){
                using (var client = new HttpClient())
                {
                    // Sends a body like `{"uf":"<id>"}`, taking the id from the selected
                    // `DropdownString`.
                    var content = new StringContent("{\"uf\":\""+((DropdownString)picker.SelectedItem).id+"\"}", Encoding.UTF8, "application/json");
                    List<DropdownString> cidades;
                    try{
                        // A network error, a non-success status from `EnsureSuccessStatusCode` or
                        // unparsable JSON all land in the catch, which alerts and returns with the
                        // city picker unchanged.
                        var response = await client.PostAsync(Globals.UrlService+"CalsaVioCliente/Cidades/0/0/0/0",content);
                        var responseString = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                        cidades = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DropdownString>>(responseString);
                    }catch(Exception){
                        await DisplayAlert("Erro","Erro no Servidor","Fechar");
                        return;
                    }
                    // Reached only on success; it replaces the city list for the newly chosen
                    // state.
                    cliente_form.SetPickerSource("cidade",cidades);    
                }
            }else if(picker.field_name == "tipo"){
                // A null or empty id counts as no type chosen, so saving is blocked again.
                pessoa_ok = !string.IsNullOrEmpty(((DropdownString)picker.SelectedItem).id) ? true : false;
            }
        }

        /// <summary>
        /// Runs when an entry loses focus; the work depends on which field it was.
        /// </summary>
        private async void EntryAction(object sender, EventArgs e){
            Models.Components.Entry entry = (Models.Components.Entry)sender;
            if(entry.field_name == "cnpj"){
                using (var client = new HttpClient())
                {
                    // Sends the stored `Bid` together with the text exactly as typed.
                    var content = new StringContent("{\"bid\":\""+Globals.Auth.Bid+"\", \"cnpj\":\""+entry.Text+"\"}",
                    Encoding.UTF8,"application/json");
                    string retorno;
                    try{
                        var response = await client.PostAsync(Globals.UrlService+"CalsaVioCliente/HaveCNPJ/0/0/0/0",content);
                        var responseString = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                        // The response body is a JSON string, and only the value "yes" is treated
                        // as a match.
                        retorno = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(responseString);
                    }catch(Exception){
                        await DisplayAlert("Erro","Erro no Servidor","Fechar");
                        return;
                    }
                    // On a match the flag goes false, an alert is shown and the entry is cleared;
                    // any other reply, including null, sets the flag true.
                    if(retorno == "yes"){
                        cnpj_ok = false;
                        await DisplayAlert("Erro","CNPJ já existente!!","Fechar");
                        entry.Text = "";
                    }else{
                        cnpj_ok = true;
                    }
                }
            }else if(entry.field_name == "cpf"){
                using (var client = new HttpClient())
                {
                    var content = new StringContent("{\"bid\":\""+Globals.Auth.Bid+"\", \"cpf\":\""+entry.Text+"\"}",
                    Encoding.UTF8,"application/json");
                    string retorno;
                    try{
                        var response = await client.PostAsync(Globals.UrlService+"CalsaVioCliente/HaveCPF/0/0/0/0",content);
                        var responseString = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                        retorno = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(responseString);
                    }catch(Exception){
                        await DisplayAlert("Erro","Erro no Servidor","Fechar");
                        return;
                    }
                    if(retorno == "yes"){
                        cpf_ok = false;
                        await DisplayAlert("Erro","CPF já existente!!","Fechar");
                        entry.Text = "";
                    }else{
                        cpf_ok = true;
                    }
                }
            }else if(entry.field_name == "nome"){
                // Only emptiness is checked here, so a whitespace-only name still passes.
                nome_ok = !string.IsNullOrEmpty(entry.Text) ? true : false;
            }
        }

        public async void Salvar_Clicked(object sender, EventArgs e)
        {
            // Only the name and type flags are checked before the confirmation prompt.
            if(!nome_ok || !pessoa_ok){
                await DisplayAlert("Erro","Preencha Corretamente os Campos","Fechar");
                return;
            }
            var confirmar = await DisplayAlert("Confirmar","Deseja Salvar esse Cliente?", "Sim", "Não");
            if(!confirmar) return;
            string json = "";
            // The form values get three extra keys: an empty `id`, `code` from `Auth.Cargo` and
            // `bid` from `Auth.Bid`.
            var dados = cliente_form.Json();
            dados.Add("id", "");
            dados.Add("code", Globals.Auth.Cargo);
            dados.Add("bid", Globals.Auth.Bid);
            json = Newtonsoft.Json.JsonConvert.SerializeObject(dados);
            using (var client = new HttpClient())
            {
                try{
                    // Paired with `Globals.Unload` in each outcome below, including the catch.
                    Globals.Load();
                    var content = new StringContent(json,
                    Encoding.UTF8,"application/json");
                    var response = await client.PostAsync(Globals.UrlService+"CalsaVioCliente",content);
                    // The status code is not checked here; the body is parsed whatever the status,
                    // and any value other than "error" counts as success.
                    var responseString = await response.Content.ReadAsStringAsync();
                    var retorno = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(responseString);
                    if(retorno.ToString() != "error"){
                        await DisplayAlert("Sucesso","Cliente Salvo!","Fechar");
                        // On success the page is popped before `Unload` runs.
                        await Navigation.PopAsync();
                        Globals.Unload();
                    }else{ 
                        await DisplayAlert("Erro","Dados Incorretos!","Fechar");
                        Globals.Unload();
                    }
                }catch(Exception){
                    Globals.Unload();
                    await DisplayAlert("Erro","Erro no Servidor","Fechar");
                }
            }
        }

    }
}
