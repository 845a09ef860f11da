/*
 * Xamarin.Forms check box that also implements IField, with a field name, a type tag and a
 * settable Height that hides the inherited one.
 */
using Xamarin.Forms;
using CalsaVio.app.Interfaces;

namespace CalsaVio.app.Models.Components
{
    public class CheckBox: 
                Xamarin.Forms.CheckBox,
                IField
    {
        public string field_name { get; set; }
        public string type { get; set; }
        public double Height { get; set; }

        public CheckBox() { }
    }
}
