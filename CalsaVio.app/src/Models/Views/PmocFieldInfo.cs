/*
 * Popup page for editing one item's observation and next maintenance date, with a close button.
 * Update fills the two controls before the page is pushed. Each close reports the edited values
 * through OnClose: the button only pops the page, and the page's Disappearing event raises
 * OnClose.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using CalsaVio.app.Models.Components;
using System;
using Xamarin.Forms;
using CalsaVio.app.Models.Events;
using static System.String;
using Entry = CalsaVio.app.Models.Components.Entry;
using DatePicker = CalsaVio.app.Models.Components.DatePicker;

namespace CalsaVio.app.Models.Views
{
    public class PmocFieldInfo : PopupPage
    {
        public EventHandler OnClose;
        private Label label = new Label
        {
            Text = "Observação",
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalTextAlignment = TextAlignment.Start,
            FontSize = 15,
            TextColor = Color.Black,
        };
        private Label lblData = new Label
        {
            Text = "Próxima Manutenção",
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalTextAlignment = TextAlignment.Start,
            FontSize = 15,
            TextColor = Color.Black,        
        };
        private Entry obs = new Entry { field_name = "obs", type = "text" };
        private DatePicker data = new DatePicker { field_name = "data", type = "text" };

        private Button btn = new Button { Text = "Fechar" };


        public PmocFieldInfo()
        {
            btn.Clicked += CloseEvent;
            Disappearing += CloseEvent;

            StackLayout slayout = new StackLayout();
            slayout.BackgroundColor = Color.Transparent;

            slayout.Children.Add(label);
            slayout.Children.Add(obs);
            slayout.Children.Add(lblData);
            slayout.Children.Add(data);
            slayout.Children.Add(btn);

            slayout.VerticalOptions = LayoutOptions.Center;
            slayout.Padding = new Thickness(20, 20, 20, 20);


            Content = slayout;

            BackgroundColor = new Color(255.0, 255.0, 255.0, 0.95);
        }

        public void Update(DateTime dt, string obsv)
        {
            obs.Text = obsv;
            data.Date = dt;
        }

        /// <summary>
        /// The button and Disappearing share this handler and are told apart by sender.
        /// Disappearing passes the page, so it raises OnClose with the entry text and picker date.
        /// The button pops the popup with animation, which in turn raises Disappearing. An
        /// exception from a missing OnClose subscriber is caught and ignored.
        /// </summary>
        private async void CloseEvent(object sender, EventArgs e)
        {
            try { if (sender != btn) OnClose.Invoke(sender, new FieldArgs { obs = obs.Text, data = data.Date }); }
            catch (Exception) { ; }

            if (sender == btn) await PopupNavigation.PopAsync(true);
        }
    }
}
