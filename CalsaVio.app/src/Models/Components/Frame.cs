/*
 * Plain Xamarin.Forms frame subclass; Peca, PmocField and PmocGroup derive from it.
 */
using Xamarin.Forms;

namespace CalsaVio.app.Models.Components
{
    public class Frame:
                Xamarin.Forms.Frame
    {
        public Frame() { }
    }
}
