// Stands in for Rg.Plugins.Popup: PopupPage and PopupNavigation over the screen's popup layer.
using System.Threading.Tasks;
using Xamarin.Forms;
using Stack = Xamarin.Forms.Internals.PopupStack;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage { }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static Task PushAsync(Pages.PopupPage page, bool animate = true) => Stack.Push(page);
        public static Task PopAsync(bool animate = true) => Stack.Pop();
    }
}
