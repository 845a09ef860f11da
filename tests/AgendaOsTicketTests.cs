/*
 * Drives the app through its rendered text screen. Each test logs in, sends commands in the verbs
 * Screen.Execute parses (menu, pick, draw, answer and back) and asserts on the Screen text that
 * comes back. Tap, Type, Menu and N find elements by the text the screen shows, so the assertions
 * depend on exact labels, bracketed icon names such as [save] and line prefixes such as "row:" and
 * "picker:". Alerts are answered before the next step, because Execute refuses other commands
 * while an alert is showing.
 */
using CalsaVio.Droid;
using Xunit;

// Side menu, agenda, service orders, messages, terms of use and tickets, driven through the phone.
public class AgendaOsTicketTests : PhoneTest
{
    /// <summary>
    /// Each text only has to appear somewhere in the latest screen text; neither order nor position
    /// is checked.
    /// </summary>
    void Has(params string[] texts) { foreach (var t in texts) Assert.Contains(t, Screen); }
    void Back(int times) { for (int i = 0; i < times; i++) Do("back"); }

    [Fact]
    public void SideMenuFollowsThePmocPermission()
    {
        Login();
        Do("menu");
        Has("Pmocs Programados", "Ocorrências");
        // Restarts the app at Url with a fresh screen, so the second login runs as a user whose
        // menu lacks the Pmocs entry.
        Screen = MainActivity.Start(Url);
        Login("auxiliar");
        Has("Maria Souza");
        Assert.DoesNotContain("Padaria", Screen);        // the agenda is the user's own
        Do("menu");
        Assert.DoesNotContain("Pmocs Programados", Screen);
        Tap("Ocorrências");
        Has("== Ocorrências ==", "Padaria Pão Quente Ltda", "Novo Chamado");
    }

    [Fact]
    public void AgendaEntryShowsDetailsMapsOsAndEquipmentHistoryReports()
    {
        Login();
        Tap("Padaria");
        Has("Manutenção preventiva", "Rua Augusta 1200", "Ao lado do metrô");
        Tap("VISUALIZAR NO MAPS");
        Has("Maps: opened at -23.5558,-46.6622");
        Tap("ORDEM DE SERVIÇO");
        Has("OS: 1001", "Levar escada e filtros reserva.", "Troca de filtro");
        // The pattern allows any currency prefix and either decimal separator, so "R$ 350,00" and
        // "350.00" both match.
        Assert.Matches(@"Total: \D*350[.,]00", Screen);
        Back(1);
        Tap("EQUIPAMENTOS (AR)");
        Has("CV1001 - Salão", "CV1002 - Cozinha");
        Tap("CV1002");
        Has("Ocorrência", "Preventiva");
        Tap("Buscar");
        Type("search:", "Corretiva");
        Assert.DoesNotContain("Preventiva", Screen);       // the search keeps the corrective rows only
        Tap("- Corretiva");
        Has("Manutenção Corretiva", "descricao Filtro quebrado", "Peça Filtro de ar / Carrier / F-36");
        // Goes from the corrective detail back to the agenda entry, where the other equipment
        // button is shown.
        Back(3);
        Tap("EQUIPAMENTOS (Outros)");
        Tap("CV1003");
        Tap("Corretiva");
        Has("Manutenção de equipamento", "Equipamento CV1003 Câmara Fria", "Motor do ventilador");
    }

    [Fact]
    public void ServiceOrderStatusNotesSignatureAndPrintAreSaved()
    {
        Login();
        Menu("Ordens de Serviço");
        Tap("1002");
        Has("Cliente: Hotel Bela Vista", "picker: Pendente");
        // "pick n 2" selects item index 2 of the status picker, which the next assertion expects
        // to read Finalizado with the picker disabled.
        Do("pick " + N("picker:") + " 2");
        Has("picker: Finalizado", "(disabled)");
        Type("editor:", "Filtro trocado");
        Tap("[save]");
        Tap("[pen]");
        // The first argument contains a comma, so Execute sends the stroke to the first drawing
        // surface on the screen without needing a number.
        Do("draw 10,10 100,100 200,50");
        Tap("[save]");
        Has("Imagem enviada!");
        Do("answer Fechar");
        Tap("[file-invoice]");
        Has("Ordem de Serviço 1002", "status 2", "obs_tecnico Filtro trocado");
        Assert.Matches(@"assinatura 1_\w+\.jpg", Screen);
        Back(2);
        Menu("Ordens de Serviço");
        Tap("1002");
        // The signature file name has a changing part, so it is matched by pattern, and \r?\n
        // accepts either line ending.
        Assert.Matches(@"Ass: 1_\w+\r?\n", Screen);
        Has("picker: Finalizado", "(disabled)", "editor: Filtro trocado");
    }

    [Fact]
    public void MessagesAndTermsOfUse()
    {
        Login();
        Menu("Mensagens");
        Has("Reunião de equipe sexta às 8h.", "Chegaram filtros novos no estoque.");
        Assert.DoesNotContain("Atualize o app.", Screen);    // another company's
        Menu("Termos de Uso");
        Has("Nenhuma informação é vendida ou repassada a terceiros.");
    }

    [Fact]
    public void TicketNotifyInteractionCloseAndReopen()
    {
        Login();
        Menu("Ocorrências");
        Tap("Padaria");
        Has("CV1002 Split Piso-Teto", "Pendente", "Split da cozinha pingando água", "Está pingando sobre o balcão.", "Vamos verificar o dreno.");
        Tap("[running]");
        Has("Notificação: Técnico a caminho enviada!");
        Do("answer Fechar");
        Has("Técnico a caminho: Carlos Andrade está indo ao local.");
        Tap("[edit]");
        Type("editor:", "Dreno desentupido");
        Tap("[save]");
        Do("answer Sim");
        Has("Interação Salva!");
        Do("answer Fechar");
        Has("== Ocorrencia ==", "Dreno desentupido");
        Tap("[door-closed]");
        Tap("Padaria");
        Has("Finalizado", "Reabrir chamado", "[edit] (disabled)");
        Tap("[door-open]");
        Tap("Padaria");
        Has("Pendente", "Finaliza chamado", "Dreno desentupido");
    }

    [Fact]
    public void NewTicketIsListed()
    {
        Login();
        Menu("Ocorrências");
        Tap("[edit]");
        Type("entry:", "cv1004");
        Do("pick " + N("picker: Chamado") + " 1");
        Type("editor:", "Vazamento no dreno da recepção");
        Tap("[save]");
        Do("answer Sim");
        Has("Ocorrência Cadastrada!");
        Do("answer Fechar");
        // The row colours are rendered only inside list rows, so "(red)" checks the new ticket's
        // row colour in the first list row.
        Assert.Matches(@"\[1\] row: [\d/]+ \| Hotel Bela Vista \(red\)", Screen);
        Tap("Hotel Bela Vista");
        Has("Reclamação", "CV1004 Split Cassete", "Pendente", "Vazamento no dreno da recepção");
    }

    [Fact]
    public void RefusedSavesAndAMissingOsAreAlerts()
    {
        Login();
        Tap("Hotel Bela Vista");
        Tap("ORDEM DE SERVIÇO");
        Has("Não há OS associada a este agendamento");
        Do("answer Fechar");
        Menu("Ocorrências");
        Tap("[edit]");
        Type("entry:", "CV2001");                          // another company's equipment
        Type("editor:", "Não liga");
        Tap("[save]");
        Do("answer Sim");
        Has("Dados Incorretos!");
        Do("answer Fechar");
        Type("entry:", "CV1004");
        Type("editor:", " ");                              // no description
        Tap("[save]");
        Do("answer Sim");
        Has("Dados Incorretos!");
        Do("answer Fechar");
        Back(1);
        Tap("Padaria");
        Tap("[edit]");
        Tap("[save]");                                     // empty interaction
        Do("answer Sim");
        Has("Dados Incorretos!");
        Do("answer Fechar");
        Back(2);
        // Every list row renders as "[n] row: ", so counting them shows the list still has its two
        // tickets after the three refused saves.
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(Screen, @"\] row: ").Count);   // no ticket was added
    }

    /// <summary>
    /// Taps an element, expects the server error alert, and closes it so that the next command is
    /// not refused.
    /// </summary>
    void Refused(string tap) { Tap(tap); Has("Erro no Servidor"); Do("answer Fechar"); }

    [Fact]
    public void ListsAndHistoriesSayServerErrorWhenTheNetworkIsDown()
    {
        Login();
        Tap("Padaria");
        Tap("EQUIPAMENTOS (AR)");
        // From here on, each tap that loads a list or a history is expected to raise Erro no
        // Servidor.
        Outage();
        Refused("CV1002");                                 // its maintenance history
        Back(2);
        Refused("EQUIPAMENTOS (AR)");
        Back(1);
        Refused("EQUIPAMENTOS (Outros)");
        Back(2);
        foreach (var list in new[] { "Ordens de Serviço", "Pmocs Programados", "Ocorrências", "Agenda" })
        {
            Do("menu");
            Refused(list);
        }
        // The Agenda load also failed, so its list renders as "(empty list)".
        Has("== Agenda ==", "(empty list)");
    }

    [Fact]
    public void ServiceOrderStatusAndNotesRefusedByTheServerAreReported()
    {
        Login();
        Menu("Ordens de Serviço");
        Tap("1002");
        Outage(500);
        Do("pick " + N("picker:") + " 2");
        Has("Erro no Servidor");
        Do("answer Fechar");
        // After the refused change the status picker stays enabled, so no "(disabled)" appears
        // anywhere on the screen.
        Assert.DoesNotContain("(disabled)", Screen);       // a refused Finalizado does not lock the status
        Type("editor:", "Filtro trocado");
        Refused("[save]");
    }
}
