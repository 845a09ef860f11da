/*
 * End-to-end tests of the client screens, driven through the PhoneTest base. Each test logs in and
 * reaches a client or equipment page by tapping labelled lines. It fills forms with typed, picked
 * and spoken values and saves through a confirm alert followed by a done alert. It then checks the
 * result on a later screen, usually the equipment history reached by scanning a generated QR
 * picture. Every command replaces Screen, so each lookup by label reads the screen left by the
 * step before, and an Outage stays in force for the rest of its test.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

// Clients → client → AC / other equipment maintenance, installation, equipment and client registration.
public class ClienteManutencaoTests : PhoneTest
{
    /// <summary>
    /// Formatted the way history rows start, so rows saved during a test can be matched by prefix;
    /// it is computed once, when the class is first used.
    /// </summary>
    static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

    /// <summary>
    /// Taps in the given order, and each tap looks its label up on the screen left by the previous
    /// tap, so a later label may exist only after an earlier tap.
    /// </summary>
    void Taps(params string[] texts) { foreach (var t in texts) Tap(t); }
    /// <summary>
    /// Checks that the alert text is on the current screen before answering, so a missing alert
    /// fails here rather than at a later tap.
    /// </summary>
    void Alert(string text, string button) { Assert.Contains(text, Screen); Do("answer " + button); }
    /// <summary>
    /// Relies on the field being numbered right after the first touchable line holding the label: a
    /// label at [7] sends the text to [8].
    /// </summary>
    void Fill(string label, string text) => Do("type " + (N(label) + 1) + " " + text);   // the entry or editor under a label
    /// <summary>
    /// k is the option index inside the first picker whose line holds the given text, which is
    /// usually the picker's current value.
    /// </summary>
    void Pick(string picker, int k) => Do("pick " + N(picker) + " " + k);
    /// <summary>
    /// The label is tapped first so the spoken text goes to the field that this microphone belongs
    /// to.
    /// </summary>
    void Speak(string label, string text) { Tap(label); Do("say " + text); }
    /// <summary>
    /// Ends on the maintenance page of the client found by searching Padaria; the auxiliar user is
    /// passed only where missing photo permission is under test.
    /// </summary>
    void OpenClient(string user = "tecnico")
    {
        Login(user);
        Menu("Manutenção");
        Tap("Buscar");
        Type("search:", "Padaria");
        Tap("row: Padaria");
    }
    /// <summary>
    /// Saving takes three steps: the save button, a confirm alert answered with Sim, and then the
    /// done alert, whose text shows which kind of record was saved.
    /// </summary>
    void Save(string done)
    {
        Tap("[save]");
        Alert("Deseja Salvar", "Sim");
        Alert(done, "Fechar");
    }
    // an equipment's history as the client's screen shows it after scanning the equipment's QR code
    void ScanHistory(string tag)
    {
        // Menu comes first so the scan works from any page; the camera command hands the app a
        // generated QR picture of the tag.
        Menu("Manutenção");
        Tap("[qrcode]");
        Do("camera " + Picture(tag));
    }

    /// <summary>
    /// Saves each of the four air-conditioner tabs once, then checks that each save left its own
    /// row in the equipment history.
    /// </summary>
    [Fact]
    public void AirConditionerTabsSaveIntoTheHistoryWithPartsPhotosAndSpeech()
    {
        OpenClient();
        // The form opens on the preventive tab, where Suja is ticked; the history later lists this
        // save as Preventiva.
        Taps("Manutenção (Ar Condicionado)", "CV1001", "Suja");
        Speak("[Mic]", "Serpentina lavada");
        Assert.Contains("editor: Serpentina lavada", Screen);
        // Two plain photos are uploaded before saving, which is why the history marks this record
        // with an image icon.
        Photos(Picture(), Picture());
        Save("Manutenção Salva!");

        Taps("CV1001", "tab: Corretiva", "Houve substituição de peças");
        Type("entry:", "Filtro F-12");
        Tap("Filtros");   // a problem place ticked after the part keeps the part
        Assert.Contains("entry: Filtro F-12", Screen);
        // [plus] adds a second, empty part row, so the confirmed save is refused with the blank
        // part-name alert and the form stays open.
        Taps("[plus]", "[save]");
        Do("answer Sim");
        Alert("O nome da peça não pode ficar em branco!", "Fechar");
        // The offset 6 follows the screen layout: the second part row's name field comes six
        // numbers after the first part's name entry.
        Do("type " + (N("entry:") + 6) + " Tela do filtro");   // the second part's name
        Save("Manutenção Salva!");

        // each tab's speech goes to its own field
        Taps("CV1001", "tab: Lavagem");
        Speak("[Mic]", "Lavagem da evaporadora");
        Tap("tab: Danos");
        Speak("[Mic]", "Carenagem riscada");
        Assert.Contains("editor: Carenagem riscada", Screen);
        // Switching back proves that the speech on the Danos tab did not overwrite the Lavagem
        // editor.
        Tap("tab: Lavagem");
        Assert.Contains("editor: Lavagem da evaporadora", Screen);
        Save("Lavagem Salva!");
        Taps("CV1001", "tab: Danos");
        // The damage tab is saved without new text, and its done alert differs from those of the
        // other tabs.
        Save("Dano Reportado!");

        ScanHistory("CV1001");
        // Only the preventive row, the one that got photos, shows the image marker; the loop
        // checks one eye-marked row each for the corrective, washing and damage saves.
        Assert.Contains(Today + " - Preventiva | [image]", Screen);
        foreach (var kind in new[] { "Corretiva", "Lavagem", "Dano" })
            Assert.Contains(Today + " - " + kind + " | [eye]", Screen);
    }

    /// <summary>
    /// First reads back a stored corrective record of CV1003, then saves a new one with a spoken
    /// problem, four toggled answers, a replaced part, a drawn signature and a photo, and checks
    /// both the form and the API's copy.
    /// </summary>
    [Fact]
    public async Task OtherEquipmentMaintenanceLoadsFromHistoryAndSavesWithPhotoAndSignature()
    {
        OpenClient();
        Taps("Manutenção (Outros equipamentos)", "CV1003", "Histórico", "Corretiva");
        // Loading the record must not raise the server-error alert before its fields are checked.
        Assert.DoesNotContain("Erro no Servidor", Screen);
        foreach (var shown in new[] { "picker: Corretiva", "editor: Câmara não gela", "checkbox [x] Você encontrou o problema?",
                                      "entry: Motor do ventilador", "entry: SN778" })
            Assert.Contains(shown, Screen);
        Assert.DoesNotContain("Detalhar o porque de não ter encontrado o problema", Screen);   // the problem was found

        // The two backs leave the record view and the history list and return to the form of
        // CV1003.
        Do("back");
        Do("back");
        Pick("picker:", 1);
        Speak("informado pelo cliente? [Mic]", "Porta não veda");
        // Each tap toggles one yes/no answer; ticking the removal answer reveals the field asking
        // why the device was taken.
        Taps("levar o aparelho?", "encontrou o problema?", "danos aparente?", "troca de peça?");
        Assert.Contains("Detalhar o porque de ter levado aparelho", Screen);
        Fill("Peça substituída", "Gaxeta");
        // The signature is drawn as one stroke through three points and uploaded by its own save,
        // apart from the photo and the record.
        Tap("Autorização de Remover aparelho");
        Do("draw 1 10,10 80,60 150,20");
        Tap("[save]");
        Alert("Imagem enviada!", "Fechar");
        Photos(Picture());
        Save("Manutenção Salva!");

        Taps("CV1003", "Histórico", Today + " - Corretiva");
        Assert.Contains("editor: Porta não veda", Screen);
        // Exactly five lines of the saved record show a ticked box.
        Assert.Equal(5, Screen.Split('\n').Count(l => l.Contains("checkbox [x]")));
        Assert.Contains("entry: Gaxeta", Screen);
        // what the API keeps of the new record (id 10): the uploaded photo and signature
        var reply = await new HttpClient().PostAsync(Url.TrimEnd('/') + "/api/CalsaVioManutencao/GetOutro", new StringContent("{mid:\"10\",bid:\"1\"}"));
        // Each field must hold exactly one file name made of 1_, word characters and .jpg, so one
        // photo and one signature were stored.
        Assert.Matches("\"fotos\":\"1_\\w+\\.jpg\",\"assinatura\":\"1_\\w+\\.jpg\"", await reply.Content.ReadAsStringAsync());
    }

    [Fact]
    public void InstallationFindsTheEquipmentByTagAndGoesIntoItsHistory()
    {
        OpenClient();
        Taps("Instalação", "Buscar");
        // Searching by tag fills the model pickers and the brand and place entries from the stored
        // equipment.
        Type("search:", "CV1002");
        foreach (var shown in new[] { "picker: CV1002 Split Piso-Teto", "picker: Split Piso-Teto {", "entry: Carrier", "entry: Cozinha" })
            Assert.Contains(shown, Screen);
        Speak("Descrição do serviço [Mic]", "Split reinstalado");
        // The decimal comma is typed as is and comes back unchanged in the history.
        Fill("Quantos metros de cobre", "4,5");
        Fill("Quanto tempo levou?", "3 horas");
        Save("Instalação Salva!");
        // The saved installation is checked through the equipment's own history, where its fields
        // show as name-value lines.
        ScanHistory("CV1002");
        Tap(Today + " - Instalação");
        Assert.Contains("cobre 4,5", Screen);
        Assert.Contains("tempo 3 horas", Screen);
    }

    [Fact]
    public void RegisteredEquipmentJoinsTheClientsAirConditioners()
    {
        OpenClient();
        Tap("Cadastrar Equipamento");
        // Option 2 of this model picker is Split Cassete, as the list row checked at the end
        // shows.
        Pick("picker: Split Hi-Wall", 2);
        Fill("Marca", "Fujitsu");
        Fill("Local", "Depósito");
        Pick("picker: Matriz", 1);
        Save("Equipamento Salvo!");
        Tap("Manutenção (Ar Condicionado)");
        // The new air-conditioner row shows place, model and brand for the equipment just
        // registered.
        Assert.Contains("Depósito Split Cassete / Fujitsu", Screen);
    }

    [Fact]
    public void RegisteredClientGetsMaskedDocumentsAndTheChosenCity()
    {
        Login();
        Menu("Cadastar Cliente");
        // Raw digits are typed, and the masks add the separators checked below.
        Fill("CNPJ", "11444777000161");
        Fill("CEP", "20040002");
        Fill("Nome / Razão", "Oficina Boa Vista");
        Pick("picker: Pessoa Física", 1);
        // Choosing option 1 of the state picker reloads the city picker with that state's cities,
        // which the next line proves before Niterói is picked.
        Pick("picker: São Paulo {0=São Paulo, 1=Rio", 1);
        Assert.Contains("picker: Rio de Janeiro {0=Rio de Janeiro, 1=Niterói}", Screen);
        Pick("picker: Rio de Janeiro {0=Rio", 1);
        Assert.Contains("entry: 11.444.777/0001-61", Screen);
        Assert.Contains("entry: 20040-002", Screen);
        Save("Cliente Salvo!");
        Menu("Manutenção");
        Tap("Oficina Boa Vista");
        // The client list shows the chosen city with its state abbreviation and the masked postal
        // code.
        Assert.Contains("Niterói-RJ", Screen);
        Assert.Contains("20040-002", Screen);
    }

    [Fact]
    public void ClientRegistrationRefusesTakenDocumentsMissingNameAndDoubleSave()
    {
        Login();
        Menu("Cadastar Cliente");
        // A document that is already registered raises its alert as soon as it is filled, and the
        // field is emptied, as the two checks after the CPF show.
        Fill("CNPJ", "12.345.678/0001-90");
        Alert("CNPJ já existente!!", "Fechar");
        Fill("CPF", "12345678909");
        Alert("CPF já existente!!", "Fechar");
        Assert.DoesNotContain("12.345.678/0001-90", Screen);
        Assert.DoesNotContain("123.456.789-09", Screen);
        // With the form still empty, save skips the confirm alert and asks for the fields at once.
        Tap("[save]");
        Alert("Preencha Corretamente os Campos", "Fechar");
        Fill("CPF", "52998224725");
        Fill("Nome / Razão", "José Lima");
        Save("Cliente Salvo!");
        // A second save of the same form is confirmed but refused, and the list afterwards holds
        // exactly one line for the new client.
        Tap("[save]");
        Do("answer Sim");
        Alert("Dados Incorretos!", "Fechar");   // the CPF is now taken: the API refuses the second save
        Menu("Manutenção");
        Assert.Single(Screen.Split('\n'), l => l.Contains("José Lima"));
    }

    [Fact]
    public void NoPhotoPermissionNoCameraAndAnUnknownTagInstallsANewEquipment()
    {
        // The auxiliar user has no photo permission, so no camera button appears on either tab or
        // on the installation form.
        OpenClient("auxiliar");
        Taps("Manutenção (Ar Condicionado)", "CV1001");
        Assert.DoesNotContain("[camera]", Screen);
        Tap("tab: Corretiva");
        Assert.DoesNotContain("[camera]", Screen);
        // Declining the save keeps the form open, with the Corretiva tab marked by an asterisk.
        Tap("[save]");
        Do("answer Não");
        Assert.Contains("tab: Corretiva *", Screen);
        Do("back");
        Do("back");

        Tap("Instalação");
        Assert.DoesNotContain("[camera]", Screen);
        Tap("Buscar");
        Type("search:", "CV2001");   // another company's equipment
        Assert.DoesNotContain("picker: CV", Screen);
        // A tag with no equipment also leaves the pickers unset, so the installation below creates
        // a new equipment.
        Type("search:", "CV9999");
        Assert.DoesNotContain("picker: CV", Screen);
        Pick("picker: Split Hi-Wall", 3);
        Fill("Marca", "Consul");
        Fill("Local", "Escritório");
        Save("Instalação Salva!");
        Tap("Manutenção (Ar Condicionado)");
        // The new equipment appears in the client's list with tag CV1602, and its history starts
        // with today's installation.
        Assert.Contains("CV1602 - Escritório Janela / Consul", Screen);
        ScanHistory("CV1602");
        Assert.Contains(Today + " - Instalação", Screen);
    }

    [Fact]
    public void ClientPagesSayServerErrorWhenTheNetworkIsDown()
    {
        // Taps a label, expects the server-error alert and closes it, so the next step starts from
        // the page the tap left.
        void Refused(string tap) { Tap(tap); Alert("Erro no Servidor", "Fechar"); }
        OpenClient();
        Taps("Manutenção (Outros equipamentos)", "CV1003");
        // Outage with no status stops the API, so every later request is refused.
        Outage();
        Refused("Histórico");
        Do("back"); Do("back"); Do("back");
        Refused("Manutenção (Ar Condicionado)");
        Do("back");
        Refused("Manutenção (Outros equipamentos)");
        Do("back");
        Taps("Instalação", "Buscar");                      // the form comes without its lists; the tag search says it failed
        Type("search:", "CV1002");
        Alert("Erro no Servidor", "Fechar");
        Assert.Contains("== Instalação ==", Screen);
        Assert.DoesNotContain("picker: CV", Screen);
        Do("back");
        Tap("Cadastrar Equipamento");                      // without its model list, saving asks for the fields
        Tap("[save]");
        Alert("Deseja Salvar", "Sim");
        Alert("Preencha Todos os Campos!", "Fechar");
        Do("back"); Do("back");
        // Opening the client from the search list fails with the same alert.
        Refused("row: Padaria");
        Do("back");
        Type("search:", "Hotel");
        Alert("Erro no Servidor", "Fechar");
        // The QR lookup of a known tag fails the same way, as do both document checks on the
        // client form.
        Tap("[qrcode]");
        Do("camera " + Picture("CV1001"));
        Alert("Erro no Servidor", "Fechar");
        Menu("Cadastar Cliente");
        Fill("CNPJ", "11444777000161");
        Alert("Erro no Servidor", "Fechar");
        Fill("CPF", "52998224725");
        Alert("Erro no Servidor", "Fechar");
    }

    /// <summary>
    /// Runs once for an air-conditioner tag and once for another equipment's tag.
    /// </summary>
    [Theory]
    [InlineData("CV1001")]
    [InlineData("CV1003")]
    public void PhotoRefusedByTheServerIsNotCountedAsSent(string tag)
    {
        Login();
        ScanHistory(tag);
        // Taps the equipment row, whose text starts with the tag and a dash.
        Tap(tag + " - ");
        // From here on the address answers every request with status 500, so the upload fails and
        // the error alert shows that status.
        Outage(500);
        Tap("[camera]");
        Tap("Selecionar Imagens");
        Do("gallery " + Picture());
        Tap("Enviar Imagens");
        Assert.Contains("== alert: Erro ==", Screen);
        Assert.Contains("500", Screen);
    }
}
