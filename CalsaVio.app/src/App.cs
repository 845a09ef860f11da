/*
 * Makes Login the app's first page by assigning it to MainPage when App is constructed.
 */
using Xamarin.Forms;

namespace CalsaVio.app
{
    public partial class App : Application
    {
        public App()
        {
            MainPage = new Login();
        }
    }
}
