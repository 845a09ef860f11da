/*
 * Plain Xamarin.Forms scroll view subclass adding only a parameterless constructor.
 */
using Xamarin.Forms;

namespace CalsaVio.app.Models.Components
{
    public class ScrollView:
                Xamarin.Forms.ScrollView
    {
        public ScrollView() { }
    }
}
