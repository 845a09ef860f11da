/*
 * Builds a popup page in code that shows a bold loading label above a spinning activity indicator,
 * vertically centred over a translucent background.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    public class Loading : Rg.Plugins.Popup.Pages.PopupPage
    {
        public Loading()
        {
            StackLayout stk = new StackLayout();
            stk.BackgroundColor = Color.Transparent;
            stk.Children.Add(new Label() { Text = "CARREGANDO...", FontSize = 18, TextColor = Color.FromHex("#2774B7"), FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center });
            // IsRunning is set at creation, so the spinner animates as soon as the popup appears.
            stk.Children.Add(new ActivityIndicator() { IsRunning = true });
            stk.VerticalOptions = LayoutOptions.Center;
            stk.Padding = new Thickness(20);

            Content = stk;
            // The 0.85 alpha lets the screen underneath show faintly through the popup.
            BackgroundColor = new Color(255, 255, 255, 0.85);
        }
    }
}
