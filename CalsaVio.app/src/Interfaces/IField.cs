/*
 * Members shared by form controls, which Forms.SetVisible uses to find and toggle fields.
 */
namespace CalsaVio.app.Interfaces
{
    public interface IField
    {
        string field_name { get; set; }
        string type { get; set; }
        bool IsVisible { get; set; }
        double Height { get; set; }
    }
}
