/*
 * Xamarin.Forms text entry that also implements IField; MaskedBehavior attaches to this type, and
 * the forms tag each entry's field name and type.
 */
using Xamarin.Forms;
using CalsaVio.app.Interfaces;

namespace CalsaVio.app.Models.Components
{
    public class Entry:
                Xamarin.Forms.Entry,
                IField
    {
        public string field_name { get; set; }
        public string type { get; set; }
        public double Height { get; set; }

        public Entry() { }
    }
}
