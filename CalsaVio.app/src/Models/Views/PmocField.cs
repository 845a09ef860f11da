/*
 * Shows one checklist item as a check box next to a label reading "(PERIOD) name", and keeps its
 * value, next date and observation as string properties. The constructor turns the given date into
 * the next due date for the period, then draws the row. Tapping the label opens the item's own
 * PmocFieldInfo popup. When the popup closes, the edited observation and date are copied back and
 * CheckChange is raised, the same event a toggle raises.
 */
using CalsaVio.app.Models.Components;
using System;
using static System.String;
using Rg.Plugins.Popup.Services;
using CalsaVio.app.Models.Events;
using Xamarin.Forms;
using Frame = CalsaVio.app.Models.Components.Frame;
using Entry = CalsaVio.app.Models.Components.Entry;
using DatePicker = CalsaVio.app.Models.Components.DatePicker;
using CheckBox = CalsaVio.app.Models.Components.CheckBox;

namespace CalsaVio.app.Models.Views
{
    public class PmocField : Frame
    {
        public int pmoc_id { get; set; }
        public string field { get; set; }
        public string value { get; set; }
        public string data { get; set; }
        public string period { get; set; }
        public string fieldname { get; set; }
        public int group_id { get; set; }
        public string groupname { get; set; }
        public string obs { get; set; }
        private string _value;
        public StackLayout slayout = new StackLayout();
        public Grid grid = new Grid();
        /// <summary>
        /// Each item gets its own popup; Draw subscribes to its OnClose, so a popup reports back
        /// only to this item.
        /// </summary>
        public PmocFieldInfo _infoView = new PmocFieldInfo();
        private Label label_chk;
        private CheckBox _check;
        private Entry _obs;
        private DatePicker _data;

        public EventHandler CheckChange;

        public PmocField() { }
        public PmocField(int pmoc_id, string field, string value, string data, string period, string fieldname, int group_id, string groupname, string obs)
        {
            this.pmoc_id = pmoc_id;
            this.field = field;
            this.value = value;
            // Stored as the due date, not the date passed in: a yyyy-MM-dd string with the
            // period's interval added.
            this.data = DateTransform(data, period).ToString("yyyy-MM-dd");
            this.period = period;
            this.fieldname = fieldname;
            this.group_id = group_id;
            this.groupname = groupname;
            this.obs = obs;
            this.Draw();
        }

        public void Draw()
        {
            Margin = 0;
            Padding = 0;
            BorderColor = Color.White;
            int i = 0;

            _check = new CheckBox { field_name = field, type = "checkbox", IsChecked = value == "1" };
            try { _check.CheckedChanged += ChkEvent; } catch (Exception) {; }
            grid.Children.Add(_check, 0, i);

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Shares row 0 with the check box, and the 40-unit left margin moves the text past it.
            // The period is upper-cased, so "m" shows as "(M) name".
            label_chk = new Label { Text = "(" + period.ToUpper() + ") " + fieldname,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 15,
                TextColor = Color.Black,
                Margin = new Thickness(40, 0, 0, 0),
            };
            grid.Children.Add(label_chk, 0, i);
            i++;
            var gest = new TapGestureRecognizer();
            gest.Tapped += async (s, e) =>
            {
                try
                {
                    // data holds the yyyy-MM-dd due date from the constructor or from the last
                    // popup close; if parsing or the push fails, the exception is swallowed and
                    // the tap does nothing.
                    _infoView.Update(Convert.ToDateTime(data), obs);
                    await PopupNavigation.PushAsync(_infoView, false);
                }
                catch (Exception) { }
            };
            label_chk.GestureRecognizers.Add(gest);

            slayout.Children.Add(grid);
            Content = slayout;

            // Copies the popup's observation and date into this item, then runs ChkEvent with the
            // current check state so listeners see the change as if the box had been toggled.
            _infoView.OnClose += (object sender, EventArgs args) =>
            {
                obs = ((FieldArgs)args).obs;
                data = ((FieldArgs)args).data.ToString("yyyy-MM-dd");
                ChkEvent(sender, new CheckedChangedEventArgs(_check.IsChecked));
            };
        }

        /// <summary>
        /// Day/month/year text with slashes is reordered to year-month-day; other text is parsed as
        /// it is. Then the period is added: q adds 15 days, m one month, b two, t three, s six and
        /// a one year, and any other code adds nothing. Example: "t" on the last day of January
        /// gives the last day of April, because AddMonths clamps to the month's end. If parsing
        /// fails or period is null, the current time is returned.
        /// </summary>
        private DateTime DateTransform(string data, string period)
        {
            string _d = data.IndexOf("/")>0 ? data.Split('/')[2] + "-" + data.Split('/')[1] + "-" + data.Split('/')[0] : data;

            DateTime d;
            try
            {
                switch (period.ToLower())
                {
                    case "q": d = Convert.ToDateTime(_d); d = d.AddDays(15); break;
                    case "m": d = Convert.ToDateTime(_d).AddMonths(1); break;
                    case "b": d = Convert.ToDateTime(_d).AddMonths(2); break;
                    case "t": d = Convert.ToDateTime(_d).AddMonths(3); break;
                    case "s": d = Convert.ToDateTime(_d).AddMonths(6); break;
                    case "a": d = Convert.ToDateTime(_d).AddYears(1); break;
                    default: d = Convert.ToDateTime(_d); break;
                }
            }
            catch (Exception) { d = DateTime.Now; }

            return d;
        }

        public object GetObjectValue()
        {
            // Value is "1" or "0", read from the live check box, together with the field key and
            // data parsed back to a DateTime.
            return new { value = (_check.IsChecked ? "1" : "0"), field = field, data = Convert.ToDateTime(data) };
        }


        #region Events

        /// <summary>
        /// Updates value from the check box before notifying listeners; with no CheckChange
        /// subscriber, invoking null throws and the catch discards it.
        /// </summary>
        private void ChkEvent(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                value = (_check.IsChecked ? "1" : "0");
                CheckChange.Invoke(sender, e);
            }
            catch (Exception) { ; }
        }

        #endregion
    }
}
