/*
 * Shows a titled group of checklist items: a header label, then one PmocField per PField in list,
 * each in its own Auto row. Every item's CheckChange goes to this group, which copies all item
 * values back into list and then raises its own CheckChange. The items are kept in _fields in the
 * same order as list, and GetFields relies on that order.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using CalsaVio.app.Models.Components;
using static System.String;
using Frame = CalsaVio.app.Models.Components.Frame;

namespace CalsaVio.app.Models.Views
{
    public class PmocGroup: Frame
    {
        private List<PmocField> _fields = new List<PmocField>();
        public int pmoc_id { get; set; }
        public int group_id { get; set; }
        public string group { get; set; }
        public List<PField> list { get; set; }
        public EventHandler CheckChange;
        public StackLayout slayout = new StackLayout();
        public Grid grid = new Grid();

        public PmocGroup(int pmoc_id, int group_id, string group, List<PField> list)
        {
            this.pmoc_id = pmoc_id;
            this.group_id = group_id;
            this.group = group;
            this.list = list;

            this.Draw();
        }

        /// <summary>
        /// Leaves list null and draws nothing; only the other constructor calls Draw.
        /// </summary>
        public PmocGroup() { }
        public void Draw()
        {
            Margin = 0;
            Padding = 0;
            BorderColor = Color.White;

            int i = 0;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label lb = new Label
            {
                Text = group,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 15,
                TextColor = Color.Black,
            };
            grid.Children.Add(lb, 0, i);
            i++;

            foreach (PField f in list)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                PmocField pmocField = new PmocField(f.pmoc_id, f.field, f.value, f.data, f.period, f.fieldname, f.group_id, f.groupname, f.obs);
                pmocField.CheckChange += ChkEvent;
                grid.Children.Add(pmocField, 0, i);
                _fields.Add(pmocField);
                i++;
            }

            slayout.Children.Add(grid);
            Content = slayout;
        }

        /// <summary>
        /// Writes the current state of each item into the PField at the same index and returns the
        /// same list object, changed in place. list must not grow after Draw, or the index into
        /// _fields goes out of range; an empty list comes back unchanged.
        /// </summary>
        public List<PField> GetFields()
        {
            for (int i=0; i<list.Count; i++)
            {
                list[i].pmoc_id=_fields[i].pmoc_id;
                list[i].field=_fields[i].field;
                list[i].value=_fields[i].value;
                list[i].data = _fields[i].data;
                list[i].period=_fields[i].period;
                list[i].fieldname=_fields[i].fieldname;
                list[i].group_id=_fields[i].group_id;
                list[i].groupname=_fields[i].groupname;
                list[i].obs=_fields[i].obs;
            }

            return list;
        }

        #region Events

        /// <summary>
        /// Syncs list first, so a listener that calls GetFields or reads list sees the new value;
        /// an exception from a missing subscriber is swallowed.
        /// </summary>
        private void ChkEvent(object sender, EventArgs e)
        {
            GetFields();

            try { CheckChange.Invoke(sender, e); }
            catch (Exception) {; }
        }

        #endregion
    }
}
