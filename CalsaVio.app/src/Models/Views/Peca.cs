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
        private Entry centry = new Entry();
        private Entry centry1 = new Entry();
        private Entry centry2 = new Entry();
        private Entry centry3 = new Entry();
        private DatePicker centry4 = new DatePicker();
        private DatePicker centry5 = new DatePicker();
        public int GetId() => id;
        public string GetPeca() {
            try { return (centry as Entry).Text.Replace("'", "`").Replace("\"", "`"); }
            catch (Exception) { return ""; }
        }
        public string GetMarca()
        {
            try { return (centry1 as Entry).Text.Replace("'", "`").Replace("\"", "`"); }
            catch (Exception) { return ""; }
        }
        public string GetModelo()
        {
            try { return (centry2 as Entry).Text.Replace("'", "`").Replace("\"", "`"); }
            catch (Exception) { return ""; }
        }
        public string GetNSerie()
        {
            try { return (centry3 as Entry).Text.Replace("'", "`").Replace("\"", "`"); }
            catch (Exception) { return ""; }
        }
        public string GetGarantiaServico()
        {
            try { return (centry4 as DatePicker).Date.ToString("yyyy-MM-dd"); }
            catch (Exception) { return ""; }
        }
        public string GetGarantiaPeca()
        {
            try { return (centry5 as DatePicker).Date.ToString("yyyy-MM-dd"); }
            catch (Exception) { return ""; }
        }
        public StackLayout slayout = new StackLayout();
        public Grid grid = new Grid();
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
            centry.Text = peca; centry1.Text = marca; centry2.Text = modelo; centry3.Text = nserie;
            centry4.Date = garantia_servico; centry5.Date = garantia_peca;
        }
        private void Draw() {
            int i = 0;
            BackgroundColor = Color.FromHex("EFEFEF");
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label ctitle = new Label { Text = "Peça", FontSize = 10};
            grid.Children.Add(ctitle, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            centry.field_name = "peca";
            centry.type = "text";
            grid.Children.Add(centry, 0, i);
            i++;


            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label ctitle1 = new Label { Text = "Marca", FontSize = 10 };
            grid.Children.Add(ctitle1, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            centry1.field_name = "marca";
            centry1.type = "text";
            grid.Children.Add(centry1, 0, i);
            i++;


            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label ctitle2 = new Label { Text = "Modelo", FontSize = 10 };
            grid.Children.Add(ctitle2, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            centry2.field_name = "modelo";
            centry2.type = "text";
            grid.Children.Add(centry2, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = 11 });
            Label ctitle3 = new Label { Text = "Número de Série", FontSize = 10 };
            grid.Children.Add(ctitle3, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            centry3.field_name = "nserie";
            centry3.type = "text";
            grid.Children.Add(centry3, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label ctitle4 = new Label { Text = "Garantia do Serviço", FontSize = 10 };
            grid.Children.Add(ctitle4, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            centry4.field_name = "garantia_servico";
            centry4.type = "datepicker";
            grid.Children.Add(centry4, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label ctitle5 = new Label { Text = "Garantia da Peça", FontSize = 10 };
            grid.Children.Add(ctitle5, 0, i);
            i++;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            centry5.field_name = "garantia_peca";
            centry5.type = "datepicker";
            grid.Children.Add(centry5, 0, i);
            i++;

            slayout.Children.Add(grid);
            Content = slayout;
        }
    }
}
