/*
 * Builds a light-gray card for one replacement part, with labelled entries for part, brand, model
 * and serial number and two date pickers for the service and part warranties. Both constructors
 * store the id and call Draw, which lays the twelve label and control rows into one grid; the full
 * constructor then copies its arguments into the controls. The Get methods read from the controls,
 * not from the properties, so they reflect what the user edited, while the properties keep the
 * values given at construction.
 */
using System;
using CalsaVio.app.Models.Components;
using Xamarin.Forms;
using Frame = CalsaVio.app.Models.Components.Frame;
using Entry = CalsaVio.app.Models.Components.Entry;
using DatePicker = CalsaVio.app.Models.Components.DatePicker;

namespace CalsaVio.app.Models.Views
{
    public class Peca: Frame
    {
        public int id { get; set; }
        public string peca { get; set; }
        public string marca { get; set; }
        public string modelo { get; set; }
        public string nserie { get; set; }
        public DateTime garantia_servico { get; set; }
        public DateTime garantia_peca { get; set; }
        /// <summary>
        /// The controls are created with the instance so Draw and the constructors can both reach
        /// them; Draw only positions and tags them.
        /// </summary>
        private Entry peca_entry = new Entry();
        private Entry marca_entry = new Entry();
        private Entry modelo_entry = new Entry();
        private Entry nserie_entry = new Entry();
        private DatePicker garantia_servico_picker = new DatePicker();
        private DatePicker garantia_peca_picker = new DatePicker();
        public int GetId() => id;
        /// <summary>
        /// Returns the entry text with single and double quotes turned into backticks, so O'Ring
        /// becomes O`Ring. A null Text makes Replace throw, and the catch then returns an empty
        /// string.
        /// </summary>
        public string GetPeca() {
            try { return peca_entry.Text.Replace("'", "`").Replace("\"", "`"); }
            catch (Exception) { return ""; }
        }
        public string GetMarca()
        {
            try { return marca_entry.Text.Replace("'", "`").Replace("\"", "`"); }
            catch (Exception) { return ""; }
        }
        public string GetModelo()
        {
            try { return modelo_entry.Text.Replace("'", "`").Replace("\"", "`"); }
            catch (Exception) { return ""; }
        }
        public string GetNSerie()
        {
            try { return nserie_entry.Text.Replace("'", "`").Replace("\"", "`"); }
            catch (Exception) { return ""; }
        }
        /// <summary>
        /// Formats the picker date as zero-padded year-month-day, the same pattern PmocField uses
        /// for its dates.
        /// </summary>
        public string GetGarantiaServico()
        {
            try { return garantia_servico_picker.Date.ToString("yyyy-MM-dd"); }
            catch (Exception) { return ""; }
        }
        public string GetGarantiaPeca()
        {
            try { return garantia_peca_picker.Date.ToString("yyyy-MM-dd"); }
            catch (Exception) { return ""; }
        }
        public StackLayout slayout = new StackLayout();
        public Grid grid = new Grid();
        /// <summary>
        /// Id-only form: the controls start empty and the data properties keep their defaults.
        /// </summary>
        public Peca(int id)
        {
            this.id = id;
            this.Draw();
        }
        public Peca(int id, string peca, string marca, string modelo, string nserie, DateTime garantia_servico, DateTime garantia_peca)
        {
            this.id = id;
            this.peca = peca;
            this.marca = marca;
            this.modelo = modelo;
            this.nserie = nserie;
            this.garantia_servico = garantia_servico;
            this.garantia_peca = garantia_peca;
            this.Draw();
            // Draw only tags and places the controls, so filling them afterwards still shows the
            // passed values.
            peca_entry.Text = peca; marca_entry.Text = marca; modelo_entry.Text = modelo; nserie_entry.Text = nserie;
            garantia_servico_picker.Date = garantia_servico; garantia_peca_picker.Date = garantia_peca;
        }
        /// <summary>
        /// Only the constructors call this, once each, and every run appends twelve rows to the
        /// same grid. The counter i is the next free row. Each label and each control gets its own
        /// row in column 0, giving rows 0 to 11.
        /// </summary>
        private void Draw() {
            int i = 0;
            BackgroundColor = Color.FromHex("EFEFEF");
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label ctitle = new Label { Text = "Peça", FontSize = 10};
            grid.Children.Add(ctitle, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // field_name and type are the IField tags; the date pickers further down get type
            // "datepicker" instead of "text".
            peca_entry.field_name = "peca";
            peca_entry.type = "text";
            grid.Children.Add(peca_entry, 0, i);
            i++;


            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label ctitle1 = new Label { Text = "Marca", FontSize = 10 };
            grid.Children.Add(ctitle1, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            marca_entry.field_name = "marca";
            marca_entry.type = "text";
            grid.Children.Add(marca_entry, 0, i);
            i++;


            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label ctitle2 = new Label { Text = "Modelo", FontSize = 10 };
            grid.Children.Add(ctitle2, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            modelo_entry.field_name = "modelo";
            modelo_entry.type = "text";
            grid.Children.Add(modelo_entry, 0, i);
            i++;

            // This label row has a fixed height of 11 units instead of Auto, so its height does
            // not follow the label's size.
            grid.RowDefinitions.Add(new RowDefinition { Height = 11 });
            Label ctitle3 = new Label { Text = "Número de Série", FontSize = 10 };
            grid.Children.Add(ctitle3, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            nserie_entry.field_name = "nserie";
            nserie_entry.type = "text";
            grid.Children.Add(nserie_entry, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label ctitle4 = new Label { Text = "Garantia do Serviço", FontSize = 10 };
            grid.Children.Add(ctitle4, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            garantia_servico_picker.field_name = "garantia_servico";
            garantia_servico_picker.type = "datepicker";
            grid.Children.Add(garantia_servico_picker, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label ctitle5 = new Label { Text = "Garantia da Peça", FontSize = 10 };
            grid.Children.Add(ctitle5, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            garantia_peca_picker.field_name = "garantia_peca";
            garantia_peca_picker.type = "datepicker";
            grid.Children.Add(garantia_peca_picker, 0, i);
            i++;

            // The grid sits inside a stack layout that becomes the frame's content; slayout and
            // grid are public, so other code can add to them.
            slayout.Children.Add(grid);
            Content = slayout;
        }
    }
}
