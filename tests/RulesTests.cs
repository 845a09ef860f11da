/*
 * Unit tests, run without a phone, of rules the forms and pages depend on: the JSON a generated
 * form sends, the masks, the next PMOC date from a period letter, and the Exists readers that turn
 * API JSON into defaults. Forms builds controls into a Grid and keeps each one on its field's obj,
 * which the tests set directly before reading Json.
 */
using System;
using System.Collections.Generic;
using CalsaVio.app.Core;
using CalsaVio.app.Models;
using CalsaVio.app.Models.Components;
using CalsaVio.app.Models.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

// The rules the jobs rest on: what a form sends, the masks, the PMOC next date, reading the API's JSON.
public class RulesTests
{
    [Fact]
    public void FormJsonSendsEachFieldKindAndTheParts()
    {
        var form = new CalsaVio.app.Core.Forms();
        var fields = new[]
        {
            new FormField { field_name = "", name = "Condição", type = "title" },
            new FormField { field_name = "limpo", name = "Limpo", type = "checkbox" },
            new FormField { field_name = "sujo", name = "Sujo", type = "checkbox" },
            new FormField { field_name = "dia", name = "Dia", type = "datepicker" },
            new FormField { field_name = "descricao", name = "Descrição", type = "textarea" },
            new FormField { field_name = "local", name = "Local", type = "text" },
            new FormField { field_name = "vazio", name = "Vazio", type = "text" },
            new FormField { field_name = "modelo", name = "Modelo", type = "dropdown" },
            new FormField { field_name = "tipo", name = "Tipo", type = "radiogroup", Source = "[{\"key\":\"Evaporadora\",\"value\":\"1\",\"selected\":true,\"space\":135},{\"key\":\"Condensadora\",\"value\":\"2\",\"space\":50}]" },
        };
        // CreateForm leaves each created control on its field's obj, so the test can cast the
        // checkbox and the date picker and set them directly.
        form.CreateForm(new Grid(), fields);
        ((CalsaVio.app.Models.Components.CheckBox)fields[1].obj).IsChecked = true;
        ((CalsaVio.app.Models.Components.DatePicker)fields[3].obj).Date = new DateTime(2027, 3, 15);
        // The double and single quotes here come back as backticks in the JSON.
        form.SetEditorValue("descricao", "Dreno \"entupido\" d'água");
        form.SetEntryValue("local", "Cozinha");
        form.SetPickerSource("modelo", new List<DropdownString> { new DropdownString { id = "S", name = "Split" }, new DropdownString { id = "J", name = "Janela" } });
        form.SetPickerValue("modelo", "Janela");
        var pecas = new Pecas();
        // Two parts are added without values, so each sends an empty name and today's date as
        // warranty.
        pecas.Add(form);
        pecas.Add(form);

        JObject json = form.Json();
        // Checkboxes are sent as 1 or 0, and the date as yyyy-MM-dd.
        Assert.Equal(1, (int)json["limpo"]);
        Assert.Equal(0, (int)json["sujo"]);
        Assert.Equal("2027-03-15", (string)json["dia"]);
        Assert.Equal("Dreno `entupido` d`água", (string)json["descricao"]);   // quotes can't break the API's SQL
        Assert.Equal("Cozinha", (string)json["local"]);
        Assert.False(json.ContainsKey("vazio"));                                  // never typed: not sent
        // The picker was set by the name Janela, and the JSON carries that option's id, J; the
        // radiogroup sends the value of its selected option.
        Assert.Equal("J", (string)json["modelo"]);
        Assert.Equal("1", (string)json["tipo"]);
        Assert.Equal(2, ((JArray)json["pecas"]).Count);
        Assert.Equal("", (string)json["pecas"][0]["peca"]);
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), (string)json["pecas"][1]["garantia_peca"]);

        // Clearing the parts drops the pecas key entirely rather than sending an empty array.
        pecas.Clear(form);
        Assert.False(form.Json().ContainsKey("pecas"));
    }

    [Fact]
    public void MasksInsertTheirSeparatorsAndRefuseExtraDigits()
    {
        string Masked(string mask, string typed)
        {
            var entry = new CalsaVio.app.Models.Components.Entry();
            entry.Behaviors.Add(new MaskedBehavior { Mask = mask });
            // Characters are appended one at a time through Text, as typing does, so the mask
            // behaviour sees each change.
            foreach (char ch in typed) entry.Text += ch;
            return entry.Text;
        }
        Assert.Equal("11.444.777/0001-61", Masked("XX.XXX.XXX/XXXX-XX", "11444777000161"));
        // Twelve digits are typed into the 11-digit CPF mask, so the last one is refused, giving
        // 529.982.247-25.
        Assert.Equal("529.982.247-25", Masked("XXX.XXX.XXX-XX", "529982247251"));
        Assert.Equal("20040-002", Masked("XXXXX-XXX", "20040002"));
    }

    [Fact]
    public void PmocNextDateFollowsThePeriod()
    {
        // The constructor turns the last date and the period letter into the next due date, read
        // back from data as yyyy-MM-dd.
        string Next(string data, string period) => new PmocField(1, "f", "0", data, period, "Filtros", 1, "Ar", "").data;
        // Q adds 15 days, M one month, b two months, T three, S six and A a year, while an unknown
        // letter keeps the date.
        Assert.Equal("2027-01-16", Next("2027-01-01", "Q"));
        // A day/month/year input is accepted and still returned as yyyy-MM-dd.
        Assert.Equal("2027-02-01", Next("01/01/2027", "M"));
        Assert.Equal("2027-03-01", Next("2027-01-01", "b"));
        Assert.Equal("2027-04-01", Next("2027-01-01", "T"));
        Assert.Equal("2027-07-01", Next("2027-01-01", "S"));
        Assert.Equal("2028-01-01", Next("2027-01-01", "A"));
        Assert.Equal("2027-01-01", Next("2027-01-01", "X"));
        // Text that is not a date gives today's date.
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), Next("sem data", "M"));
        // GetObjectValue carries the checked value and the computed next date as a DateTime.
        var item = JObject.FromObject(new PmocField(1, "f", "1", "2027-01-01", "M", "Filtros", 1, "Ar", "").GetObjectValue());
        Assert.Equal("1", (string)item["value"]);
        Assert.Equal(new DateTime(2027, 2, 1), (DateTime)item["data"]);
    }

    [Fact]
    public void AGivenPartShowsAndGivesBackItsValues()
    {
        var peca = new Peca(1, "Filtro", "Carrier", "F-36", "SN9", new DateTime(2027, 1, 2), new DateTime(2027, 6, 3));
        // Both warranty dates come back as yyyy-MM-dd text.
        Assert.Equal(new[] { "Filtro", "Carrier", "F-36", "SN9", "2027-01-02", "2027-06-03" },
                     new[] { peca.GetPeca(), peca.GetMarca(), peca.GetModelo(), peca.GetNSerie(), peca.GetGarantiaServico(), peca.GetGarantiaPeca() });
    }

    [Fact]
    public void ExistsGivesDefaultsForMissingAndBadValues()
    {
        var o = JObject.Parse("{nome:'Ana',n:'12',x:'abc',d:'2026-12-10',sub:{a:1},arr:[1,2],ok:true}");
        Assert.Equal("Ana", Exists.String(o, "nome"));
        // A missing key gives an empty string from String but null from Integer and Double, and a
        // non-numeric value also gives null.
        Assert.Equal("", Exists.String(o, "falta"));
        Assert.Equal(12, Exists.Integer(o, "n"));
        Assert.Null(Exists.Integer(o, "x"));
        Assert.Null(Exists.Double(o, "falta"));
        Assert.True(Exists.Boolean(o, "ok"));
        // A value that is not a boolean reads as false; JObject on an array and JArray on a
        // missing key both give null.
        Assert.False(Exists.Boolean(o, "x"));
        Assert.Equal(1, (int)Exists.JObject(o, "sub")["a"]);
        Assert.Null(Exists.JObject(o, "arr"));
        Assert.Equal(2, Exists.JArray(o, "arr").Count);
        Assert.Null(Exists.JArray(o, "falta"));
        // Dates come back as dd/MM/yyyy, and an unparseable one as an empty string.
        Assert.Equal("10/12/2026", Exists.Date(o, "d"));
        Assert.Equal("", Exists.Date(o, "x"));
    }
}
