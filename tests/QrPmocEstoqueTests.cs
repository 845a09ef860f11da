/*
 * Tests the QR code, scheduled PMOC and stock pages. Scan opens a menu page and feeds its camera a
 * generated QR picture of a tag, and each test then checks what the app looked up for that tag.
 * The PMOC tests tick checklists whose save button stays disabled until every box is ticked, and
 * the stock tests upload photos through the picker. Outage from the base class turns the API off,
 * or makes it answer with an error status, for the rest of the test.
 */
using System;
using System.Linq;
using Xunit;

// QR code → client, PMOC checklists, stock by QR → photo upload.
public class QrPmocEstoqueTests : PhoneTest
{
    /// <summary>
    /// Returns the screen after the scan, which Do has also stored in Screen.
    /// </summary>
    string Scan(string menu, string tag) { Menu(menu); return Do("camera " + Picture(tag)); }

    [Fact]
    public void QrCodeShowsClientEquipmentHistoryReportAndAsksTransferForAnotherCompany()
    {
        Login();
        Scan("QR Code", "CV1001");
        Assert.Contains("Padaria Pão Quente Ltda", Screen);
        Assert.Contains("Rua Augusta 1200", Screen);
        Assert.Contains("row: CV1001 - Salão Split Hi-Wall / LG", Screen);
        Assert.Contains("Instalação", Screen);
        // Tapping a history row opens that record's view, while tapping the equipment row opens
        // its maintenance form instead.
        Tap("Preventiva");
        Assert.Contains("== Manutenção: CV1001 ==", Screen);
        Assert.Contains("descricao Filtros sujos, limpeza geral feita.", Screen);
        Do("back");
        Tap("CV1001 - Salão");
        Assert.Contains("tab: Preventiv", Screen);

        // CV2001 belongs to another company's client, so the app asks whether to request a
        // transfer; Sim opens a request with a prefilled message.
        Scan("QR Code", "CV2001");
        Assert.Contains("pertence a outra empresa", Screen);
        Do("answer Sim");
        Assert.Contains("Solicitação de Transferência de Cliente", Screen);
        Assert.Contains("editor: Solicitação de Transferência do Cliente: Clínica Vida Saudável Belo Horizonte-MG", Screen);
        Tap("[exchange]");
        Do("answer Sim");
        Assert.Contains("Solicitação Enviada!", Screen);
    }

    [Fact]
    public void QrCodeBackUnknownTagRefusedTransferAndEmptyMessage()
    {
        Login();
        Menu("QR Code");
        Do("back");
        Assert.Contains("== Agenda / Clientes ==", Screen);   // camera closed: nothing happens
        Scan("QR Code", "CV9999");
        Assert.Contains("Cliente não encontrado", Screen);
        Do("answer Fechar");
        Scan("QR Code", "CV2001");
        // Declining still shows that client, but with an empty equipment list.
        Do("answer Não");
        Assert.Contains("Clínica Vida Saudável", Screen);
        Assert.Contains("(empty list)", Screen);                // another company's equipment is not shown
        Scan("QR Code", "CV2001");
        Do("answer Sim");
        // The message is cleared before sending, and the API refuses the empty request.
        Type("editor", "");
        Tap("[exchange]");
        Do("answer Sim");
        Assert.Contains("Dados Incorretos!", Screen);           // the API refuses a request without a message
    }

    [Fact]
    public void PmocChecklistIsSavedWithNotesAndDatesAndShownAgain()
    {
        Login();
        Menu("Pmocs Programados");
        Tap("Buscar");
        Type("search", "Padaria");
        // The search keeps only clients matching the text.
        Assert.DoesNotContain("Hotel Bela Vista", Screen);
        Tap("Padaria Pão Quente Ltda");
        Tap("CV1001");
        Assert.Contains("== CV1001 Split Hi-Wall ==", Screen);
        Assert.Contains("button: Salvar (disabled)", Screen);
        Tap("Limpar filtros de ar");
        Assert.Contains("date: " + DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"), Screen);   // PMOC date + period (M)
        Type("entry", "Filtro trocado");
        // Sets the date picker found by N directly, replacing the computed next date.
        Do("date " + N("date:") + " 2027-03-15");
        // Fechar closes the item's detail; the loop then ticks every unticked box, which enables
        // Salvar.
        Tap("Fechar");
        while (Screen.Contains("checkbox [ ]")) Tap("checkbox [ ]");
        Tap("Salvar");
        Tap("Padaria Pão Quente Ltda");
        Tap("CV1001");
        // Reopening shows all four items ticked, and the first item keeps its note and date.
        Assert.Equal(4, Screen.Split('\n').Count(l => l.Contains("checkbox [x]")));
        Tap("Limpar filtros de ar");
        Assert.Contains("entry: Filtro trocado", Screen);
        Assert.Contains("date: 2027-03-15", Screen);
    }

    [Fact]
    public void PmocQrFiltersPmocsAndEquipmentAndSaveNeedsEveryCheck()
    {
        Login();
        Menu("Pmocs Programados");
        Tap("[qrcode]");
        // A scan on the PMOC list narrows it to the client that owns the tag; inside a client, a
        // scan narrows the equipment list to that tag.
        Do("camera " + Picture("CV1004"));
        Assert.Contains("Hotel Bela Vista", Screen);
        Assert.DoesNotContain("Padaria", Screen);
        Menu("Pmocs Programados");
        Tap("Padaria");
        Assert.Contains("CV1001", Screen);
        Tap("[qrcode]");
        Do("camera " + Picture("CV1002"));
        Assert.DoesNotContain("CV1001", Screen);
        Tap("CV1002");
        // With three of the four boxes ticked Salvar stays disabled; unticking one and ticking the
        // other two reaches all four and enables it.
        Tap("checkbox [ ]"); Tap("checkbox [ ]"); Tap("checkbox [ ]");
        Assert.Contains("button: Salvar (disabled)", Screen);
        Tap("checkbox [x]");                                     // unchecking keeps it disabled
        Tap("checkbox [ ]"); Tap("checkbox [ ]");
        Assert.DoesNotContain("(disabled)", Screen);
    }

    [Fact]
    public void StockItemByQrGetsAnUploadedPhoto()
    {
        Login();
        Scan("Estoque", "P0001");
        Assert.Contains("Split Hi-Wall LG 12000 BTU", Screen);
        Assert.Contains("Ar-condicionado", Screen);
        Tap("[camera]");
        Tap("Selecionar Imagens");
        Do("gallery " + Picture());
        // The carousel counts the chosen images before they are sent.
        Assert.Contains("carousel: 1 item(s)", Screen);
        Tap("Enviar Imagens");
        Assert.Contains("Imagem enviada!", Screen);
        Do("answer OK");
        Scan("Estoque", "P0001");
        // Scanning again shows the stored photo's URL, named 1_ plus 32 lowercase hex digits, and
        // no camera button once the item has a photo.
        Assert.Matches(@"image: https://\S+/fotos/1_[0-9a-f]{32}\.jpg", Screen);
        Assert.DoesNotContain("[camera]", Screen);
    }

    [Fact]
    public void StockPhotoOfASupplyStaysOnTheSupplyAndUnknownTagsAreEmpty()
    {
        Login();
        Scan("Estoque", "I0001");
        Assert.Contains("Gás R410A 11kg", Screen);
        Photos(Picture());
        Scan("Estoque", "P0001");                                // same estoque_id, other table: no photo
        Assert.Contains("[camera]", Screen);
        Scan("Estoque", "I0001");
        Assert.Contains("/fotos/1_", Screen);
        // An unknown product tag shows the not-found alert and leaves no product details on the
        // page.
        Scan("Estoque", "P9999");
        Assert.Contains("Produto não encontrado", Screen);
        Do("answer Fechar");
        Assert.DoesNotContain("Split", Screen);
        // X0001 is looked up as a supply and reported with the supply message.
        Scan("Estoque", "X0001");
        Assert.Contains("Insumo não encontrado", Screen);
    }

    [Fact]
    public void PmocSaveRefusedByTheServerStaysOnTheChecklist()
    {
        Login();
        Menu("Pmocs Programados");
        Tap("Padaria");
        Tap("CV1001");
        while (Screen.Contains("checkbox [ ]")) Tap("checkbox [ ]");
        // The save gets a 500 reply; the app shows the status and stays on the checklist with the
        // ticks kept.
        Outage(500);
        Tap("Salvar");
        Assert.Contains("500", Screen);
        Do("answer Fechar");
        Assert.Contains("== CV1001 Split Hi-Wall ==", Screen);
        Assert.Equal(4, Screen.Split('\n').Count(l => l.Contains("checkbox [x]")));
    }

    [Fact]
    public void StockPhotoNotChosenOrRefusedIsReportedAndAnItemOfflineSaysServerError()
    {
        Login();
        Scan("Estoque", "P0001");
        Tap("[camera]");
        Tap("Enviar Imagens");
        Assert.Contains("== alert: Erro ==", Screen);      // nothing chosen
        Do("answer Fechar");
        Tap("Selecionar Imagens");
        Do("gallery " + Picture());
        Outage(500);
        Tap("Enviar Imagens");
        Assert.Contains("500", Screen);
        Do("answer Fechar");
        // After the refused upload the app stays on the photo page.
        Assert.Contains("== Enviar Fotos ==", Screen);
        Do("back");
        // With the network down, the stock lookup itself fails with the server-error alert.
        Outage();
        Scan("Estoque", "P0001");
        Assert.Contains("Erro no Servidor", Screen);
    }
}
