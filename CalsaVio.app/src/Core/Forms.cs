/*
 * Builds a data-driven form inside a Xamarin.Forms Grid and reads it back as JSON. CreateForm
 * walks an array of FormField descriptions and, by each field's type, adds caption and input rows
 * in column 1. It stores each input on its field and hooks checkbox, dropdown and entry events to
 * the public handler fields. Tapping a text or textarea caption marks that input as selected and
 * starts speech recognition, and Update later writes text into it. The Set* methods find inputs in
 * grid.Children by field_name, and Json walks the same children to collect values by field_name,
 * plus any Peca frames added through AddFrame.
 */
using Newtonsoft.Json.Linq;
using CalsaVio.app.Interfaces;
using CalsaVio.app.Models;
using CalsaVio.app.Models.Components;
using CalsaVio.app.Models.Views;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using View = Xamarin.Forms.View;

namespace CalsaVio.app.Core
{
    /// <summary>
    /// One instance serves one grid: the row counter c and the selected component are per-instance
    /// state shared by every method, so CreateForm must run before the others.
    /// </summary>
    public class Forms
    {
        /// <summary>
        /// Resolved once from DependencyService; any exception from resolving it or from a later
        /// start call is caught and ignored.
        /// </summary>
        private ISpeechToText _speechRecognitionInstance;
        /// <summary>
        /// Tells Update which cast to use: "textarea" or "text"; any other value makes Update do
        /// nothing.
        /// </summary>
        public string selected_type = "";
        public object SelectedComponent;
        /// <summary>
        /// Next free grid row index. Each added row is placed at c and then increments it, so
        /// CreateForm, AddEntry and AddFrame keep appending below earlier content.
        /// </summary>
        public int c = 0;
        public Grid grid;
        /// <summary>
        /// Handlers assigned by the owning page. The private wrappers forward to them and swallow
        /// any exception, including the one raised when a handler is unassigned.
        /// </summary>
        public EventHandler CheckChange;
        public EventHandler DropdownChange;
        public EventHandler DropdownLoad;
        public EventHandler EntryBlur;
        /// <summary>
        /// Rebuilt on each Json call from the Peca frames found in the grid.
        /// </summary>
        public List<Peca> pecas = new List<Peca>();
        public Forms()
        {
            try
            {
                _speechRecognitionInstance = DependencyService.Get<ISpeechToText>();
            }
            catch (Exception exception)
            {

            }
        }
        /// <summary>
        /// Being async void, this returns control to the caller at the first await, which happens
        /// only for a dropdown with a Source. Fields after such a dropdown are added once its
        /// response arrives, and rows still follow array order because the loop resumes where it
        /// stopped.
        /// </summary>
        public async void CreateForm(Grid grid, FormField[] fields)
        {
            this.grid = grid;
            foreach (FormField field in fields)
            {
                // An unknown type adds no rows and leaves c unchanged.
                switch (field.type)
                {
                    // A title takes a single row with a larger font and no input control.
                    case "title":
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        Label lblTitle = new Label { Text = field.name, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = 20, TextColor = Color.Black, IsVisible = field.IsVisible };
                        grid.Children.Add(lblTitle, 1, c);
                        c++;
                        break;
                    // The caption and the checkbox share one row and one cell, with the caption
                    // shifted 40 units right of the box.
                    case "checkbox":
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        Label lblCheckbox = new Label { Text = field.name, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = 15, TextColor = Color.Black, Margin = new Thickness(40, 0, 0, 0), IsVisible = field.IsVisible };
                        grid.Children.Add(lblCheckbox, 1, c);
                        CalsaVio.app.Models.Components.CheckBox checkbox = new CalsaVio.app.Models.Components.CheckBox { field_name = field.field_name, type = "checkbox", IsVisible = field.IsVisible };
                        // field.obj keeps the created control so the caller can reach it through
                        // its FormField.
                        field.obj = checkbox;
                        try
                        {
                            checkbox.CheckedChanged += ChkEvent;
                        }
                        catch (Exception exception) { }
                        grid.Children.Add(checkbox, 1, c);
                        c++;
                        break;
                    // Caption and date picker each get their own row, so this type uses two rows.
                    case "datepicker":
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        Label labelData = new Label { Text = field.name, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = 15, TextColor = Color.Black, IsVisible = field.IsVisible };
                        grid.Children.Add(labelData, 1, c);
                        c++;
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        CalsaVio.app.Models.Components.DatePicker datePicker = new CalsaVio.app.Models.Components.DatePicker { field_name = field.field_name, type = "datepicker", IsVisible = field.IsVisible };
                        field.obj = datePicker;
                        grid.Children.Add(datePicker, 1, c);
                        c++;
                        break;
                    case "textarea":
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        Label lblTextarea = new Label { Text = field.name, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = 15, TextColor = Color.FromHex("0059B2"), IsVisible = field.IsVisible };
                        grid.Children.Add(lblTextarea, 1, c);
                        c++;
                        // A visible textarea gets a fixed 110-unit row and a hidden one a star
                        // row, the same heights SetVisible switches between.
                        grid.RowDefinitions.Add(new RowDefinition() { Height = field.IsVisible ? 110 : new GridLength(1, GridUnitType.Star) });
                        CalsaVio.app.Models.Components.Editor editor = new CalsaVio.app.Models.Components.Editor { field_name = field.field_name, type = "textarea", VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex("FEFEFE"), IsVisible = field.IsVisible };
                        field.obj = editor;
                        grid.Children.Add(editor, 1, c);
                        c++;
                        // The tap gesture is on the caption label. Tapping it records this editor
                        // as the target for Update and starts speech recognition.
                        TapGestureRecognizer editor_tapped = new TapGestureRecognizer();
                        editor_tapped.Tapped += (s, e) =>
                        {
                            selected_type = "textarea";
                            SelectedComponent = editor;
                            try
                            {
                                _speechRecognitionInstance.StartSpeechToText();
                            }
                            catch (Exception exception) { }
                        };
                        lblTextarea.GestureRecognizers.Add(editor_tapped);
                        break;
                    case "text":
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        Label lblText = new Label { Text = field.name, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = 15, TextColor = Color.FromHex("0059B2"), IsVisible = field.IsVisible };
                        grid.Children.Add(lblText, 1, c);
                        c++;
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        CalsaVio.app.Models.Components.Entry entry = new CalsaVio.app.Models.Components.Entry { field_name = field.field_name, type = "text", IsVisible = field.IsVisible };
                        // A non-empty Mask attaches a MaskedBehavior to the entry.
                        if (!String.IsNullOrEmpty(field.Mask))
                        {
                            var mask = new MaskedBehavior();
                            mask.Mask = field.Mask;
                            entry.Behaviors.Add(mask);
                        }
                        // Losing focus reaches EntryBlur through EntryBlurEvent.
                        entry.Unfocused += EntryBlurEvent;
                        field.obj = entry;
                        grid.Children.Add(entry, 1, c);
                        c++;
                        TapGestureRecognizer entry_tapped = new TapGestureRecognizer();
                        entry_tapped.Tapped += (s, e) =>
                        {
                            selected_type = "text";
                            SelectedComponent = entry;
                            try
                            {
                                _speechRecognitionInstance.StartSpeechToText();
                            }
                            catch (Exception exception) { }
                        };
                        lblText.GestureRecognizers.Add(entry_tapped);
                        break;
                    case "dropdown":
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        Label lblDropdown = new Label { Text = field.name, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = 15, TextColor = Color.Black, IsVisible = field.IsVisible };
                        grid.Children.Add(lblDropdown, 1, c);
                        c++;
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        CalsaVio.app.Models.Components.Picker dropdown = new CalsaVio.app.Models.Components.Picker { field_name = field.field_name, type = "dropdown", IsVisible = field.IsVisible };
                        dropdown.SelectedIndexChanged += DropdownEvent;
                        // Without a Source the picker is added empty. With one, the list is
                        // fetched by POST with SourcePost as a JSON body when that is set,
                        // otherwise by GET. Any network, status or parse failure is caught, leaves
                        // the picker empty, and the picker is still added below.
                        if (!String.IsNullOrEmpty(field.Source))
                        try
                        {
                            using (var client = new HttpClient())
                            {
                                HttpResponseMessage response;
                                if (!String.IsNullOrEmpty(field.SourcePost))
                                {
                                    var content = new StringContent(field.SourcePost, Encoding.UTF8, "application/json");
                                    response = await client.PostAsync(field.Source, content);
                                }
                                else
                                {
                                    response = await client.GetAsync(field.Source);
                                }
                                // A non-success status becomes an exception, which the outer catch
                                // absorbs.
                                response.EnsureSuccessStatusCode();

                                var json = await response.Content.ReadAsStringAsync();
                                // The response must be a JSON array of DropdownString. Items
                                // display their name, and selecting index 0 fires
                                // SelectedIndexChanged, so DropdownChange runs before
                                // DropdownLoad.
                                List<DropdownString> dropdownInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DropdownString>>(json);
                                dropdown.ItemsSource = dropdownInfo;
                                dropdown.ItemDisplayBinding = new Binding("name");
                                dropdown.SelectedIndex = 0;
                                try
                                {
                                    // Raised once per loaded dropdown, with this Forms instance as
                                    // sender rather than the picker.
                                    DropdownLoad(this, new EventArgs());
                                }
                                catch (Exception exception2) { }
                            }
                        }
                        catch (Exception exception) { }

                        field.obj = dropdown;
                        grid.Children.Add(dropdown, 1, c);
                        c++;
                        break;
                    case "radiogroup":
                        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        Label lblRadioGroup = new Label { Text = field.name, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = 15, TextColor = Color.Black, IsVisible = field.IsVisible };
                        grid.Children.Add(lblRadioGroup, 1, c);
                        c++;

                        // All buttons of the group share this one row; a hidden group's row has
                        // zero height.
                        grid.RowDefinitions.Add(new RowDefinition() { Height = field.IsVisible ? new GridLength(1, GridUnitType.Star) : 0 });
                        // Here Source is a JSON array of objects, not a URL: each gives key (shown
                        // text), value, an optional selected flag, and space.
                        JArray json_fields = JArray.Parse(field.Source);
                        double space = 0;
                        foreach (JObject field_json in json_fields)
                        {
                            RadioButton radio = new RadioButton();
                            radio.Content = Exists.String(field_json, "key");
                            radio.Value = Exists.String(field_json, "value");
                            radio.GroupName = field.field_name;
                            // Each button's left margin is the running sum of earlier space
                            // values. For example, spaces 100, 100 and 100 give margins 0, 100 and
                            // 200, which places the buttons side by side in the one cell.
                            radio.Margin = new Thickness(space, 0, 0, 0);
                            radio.IsVisible = field.IsVisible;
                            try
                            {
                                radio.IsChecked = Exists.Boolean(field_json, "selected");
                            }
                            catch (Exception exception) { }
                            space += (double)Exists.Double(field_json, "space");
                            grid.Children.Add(radio, 1, c);
                        }
                        // The whole group advances c once, after all its buttons are placed.
                        c++;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Writes text into the component last chosen by a caption tap; before any tap
        /// SelectedComponent is null and nothing happens.
        /// </summary>
        public void Update(string args)
        {
            if (SelectedComponent != null)
            {
                switch (selected_type)
                {
                    case "textarea":
                        ((CalsaVio.app.Models.Components.Editor)SelectedComponent).Text = args;
                        break;
                    case "text":
                        ((CalsaVio.app.Models.Components.Entry)SelectedComponent).Text = args;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Appends obj as a new star-height row at c, below whatever CreateForm built.
        /// </summary>
        public void AddEntry(CalsaVio.app.Models.Components.Entry obj, string field_name, string type, int height)
        {
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.Children.Add(obj, 1, c);
            c++;
        }

        public void AddFrame(Peca obj, string field_name, string type, int height)
        {
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.Children.Add(obj, 1, c);
            c++;
        }
        /// <summary>
        /// Removes the frame and decrements c, so the next AddEntry or AddFrame places its control
        /// one row index lower.
        /// </summary>
        public void RemoveFrame(Peca obj)
        {
            grid.Children.Remove(obj);
            c--;
        }
        /// <summary>
        /// Each wrapper forwards the control's event to the matching public handler.
        /// </summary>
        private void ChkEvent(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                CheckChange(sender, e);
            }
            catch (Exception exception2) { }
        }
        private void DropdownEvent(object sender, EventArgs e)
        {
            try
            {
                DropdownChange(sender, e);
            }
            catch (Exception exception2) { }
        }
        private void EntryBlurEvent(object sender, FocusEventArgs e)
        {
            try
            {
                EntryBlur(sender, e);
            }
            catch (Exception exception2) { }
        }
        /// <summary>
        /// Scans grid.Children in order. Types are compared exactly with GetType, so subclasses of
        /// these controls are not matched. A repeated field_name makes JObject.Add throw; inside
        /// the try blocks the later value is dropped and the first one kept.
        /// </summary>
        public JObject Json()
        {
            // Cleared first so repeated calls do not accumulate frames.
            pecas.Clear();
            var json = new JObject();

            foreach (var _el in grid.Children)
            {
                Type type = _el.GetType();
                if (type == typeof(CalsaVio.app.Models.Components.CheckBox))
                {
                    CalsaVio.app.Models.Components.CheckBox el = (CalsaVio.app.Models.Components.CheckBox)_el;
                    // Checkbox state is written as 1 or 0, not as a boolean.
                    json.Add(el.field_name, el.IsChecked ? 1 : 0);
                } else if(type == typeof(CalsaVio.app.Models.Components.DatePicker))
                {
                    CalsaVio.app.Models.Components.DatePicker el = (CalsaVio.app.Models.Components.DatePicker)_el;
                    try
                    {
                        // Dates are written as yyyy-MM-dd, with no time part.
                        json.Add(el.field_name, el.Date.ToString("yyyy-MM-dd"));
                    }
                    catch (Exception exception) { }
                }
                else if (type == typeof(CalsaVio.app.Models.Components.Editor))
                {
                    CalsaVio.app.Models.Components.Editor el = (CalsaVio.app.Models.Components.Editor)_el;
                    try
                    {
                        // Single and double quotes become a backtick, so Say "hi" is stored as Say
                        // `hi`. A null Text throws inside the try, which leaves the key out.
                        json.Add(el.field_name, el.Text.Replace("'", "`").Replace("\"", "`"));
                    }
                    catch (Exception exception) { }
                } else if (type == typeof(CalsaVio.app.Models.Components.Entry))
                {
                    CalsaVio.app.Models.Components.Entry el = (CalsaVio.app.Models.Components.Entry)_el;
                    try
                    {
                        json.Add(el.field_name, el.Text.Replace("'", "`").Replace("\"", "`"));
                    }
                    catch (Exception exception) { }
                } else if (type == typeof(CalsaVio.app.Models.Components.Picker))
                {
                    CalsaVio.app.Models.Components.Picker el = (CalsaVio.app.Models.Components.Picker)_el;
                    try
                    {
                        // Writes the selected item's id; the cast expects ItemsSource to hold
                        // DropdownString items, as CreateForm and SetPickerSource set it.
                        json.Add(el.field_name, ((DropdownString)el.SelectedItem)?.id);
                    }
                    catch (Exception exception) { }
                } else if (type == typeof(RadioButton))
                {
                    RadioButton el = (RadioButton)_el;
                    try
                    {
                        // Only the checked button of a group adds a value, keyed by GroupName,
                        // which CreateForm sets to the field's field_name.
                        if (el.IsChecked)
                        {
                            json.Add(el.GroupName, el.Value.ToString());
                        }
                    }
                    catch (Exception exception) { }
                } else if (type == typeof(Peca))
                {
                    Peca el = (Peca)_el;
                    pecas.Add(el);
                } 
            }
            // Frames are written as a pecas array, one object per frame in grid order, holding six
            // values read from each Peca. The key is absent when there are no frames.
            if (pecas.Count > 0)
            {
                JArray peca_array = new JArray();
                foreach(Peca peca in pecas)
                {
                    JObject peca_json = new JObject();
                    peca_json.Add("peca", peca.GetPeca());
                    peca_json.Add("marca", peca.GetMarca());
                    peca_json.Add("modelo", peca.GetModelo());
                    peca_json.Add("nserie", peca.GetNSerie());
                    peca_json.Add("garantia_servico", peca.GetGarantiaServico());
                    peca_json.Add("garantia_peca", peca.GetGarantiaPeca());
                    peca_array.Add(peca_json);
                }
                json.Add("pecas", peca_array);
            }
            return json;
        }
        /// <summary>
        /// Each Set* method changes only the first control of its type whose field_name matches,
        /// and does nothing when none matches. Here the picker gets a new list, and its first item
        /// is selected, which fires SelectedIndexChanged.
        /// </summary>
        public void SetPickerSource(string field_name, List<DropdownString> list)
        {
            foreach (View a in grid.Children)
            {
                Type type = a.GetType();
                if (type == typeof(CalsaVio.app.Models.Components.Picker))
                {
                    CalsaVio.app.Models.Components.Picker picker = (CalsaVio.app.Models.Components.Picker)a;
                    if (picker.field_name == field_name)
                    {
                        picker.ItemsSource = list;
                        picker.ItemDisplayBinding = new Binding("name");
                        picker.SelectedIndex = 0;
                        return;
                    }
                }
            }
        }

        public void SetEditorValue(string field_name, string text)
        {
            foreach (View a in grid.Children)
            {
                Type type = a.GetType();
                if (type == typeof(CalsaVio.app.Models.Components.Editor))
                {
                    CalsaVio.app.Models.Components.Editor editor = (CalsaVio.app.Models.Components.Editor)a;
                    if (editor.field_name == field_name)
                    {
                        editor.Text = text;
                        return;
                    }
                }
            }
        }

        public void SetEntryValue(string field_name, string text)
        {
            foreach (View a in grid.Children)
            {
                Type type = a.GetType();
                if (type == typeof(CalsaVio.app.Models.Components.Entry))
                {
                    CalsaVio.app.Models.Components.Entry entry = (CalsaVio.app.Models.Components.Entry)a;
                    if (entry.field_name == field_name)
                    {
                        entry.Text = text;
                        return;
                    }
                }
            }
        }

        public void SetPickerValue(string field_name, string text)
        {
            foreach (View a in grid.Children)
            {
                Type type = a.GetType();
                if (type == typeof(CalsaVio.app.Models.Components.Picker))
                {
                    CalsaVio.app.Models.Components.Picker picker = (CalsaVio.app.Models.Components.Picker)a;
                    if (picker.field_name == field_name)
                    {
                        // Items holds the display strings built from name, so text must match a
                        // name. An unknown text gives -1, which clears the selection.
                        int pos = picker.Items.IndexOf(text);
                        picker.SelectedIndex = pos;
                        return;
                    }
                }
            }
        }
        public void SetPickerValue(string field_name, int index)
        {
            foreach (View a in grid.Children)
            {
                Type type = a.GetType();
                if (type == typeof(CalsaVio.app.Models.Components.Picker))
                {
                    CalsaVio.app.Models.Components.Picker picker = (CalsaVio.app.Models.Components.Picker)a;
                    if (picker.field_name == field_name)
                    {
                        picker.SelectedIndex = index;
                        return;
                    }
                }
            }
        }
        public void SetCheckboxValue(string field_name, bool value)
        {
            foreach (View a in grid.Children)
            {
                Type type = a.GetType();
                if (type == typeof(CalsaVio.app.Models.Components.CheckBox))
                {
                    CalsaVio.app.Models.Components.CheckBox checkbox = (CalsaVio.app.Models.Components.CheckBox)a;
                    if (checkbox.field_name == field_name)
                    {
                        checkbox.IsChecked = value;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// field_name may hold several names separated by commas, so "a,b" toggles both fields. The
        /// caption is taken to be the child just before the control, which matches how CreateForm
        /// adds caption then control.
        /// </summary>
        public void SetVisible(string field_name, bool Visible = true)
        {
            int i = 0;
            foreach (View v in grid.Children)
            {
                if (v is IField)
                {
                    IField field = (IField)v;
                    foreach (string field_n in field_name.Split(','))
                    if (field.field_name == field_n)
                    {
                        var previousLabel = (Label)grid.Children[i - 1];
                            field.IsVisible = previousLabel.IsVisible = Visible;
                        if (field.type == "textarea")
                        {
                            // A textarea row switches between 110 and star height, and the
                            // editor's own height follows, going to 0 when hidden.
                            grid.RowDefinitions[Grid.GetRow(v)].Height = Visible ? 110 : new GridLength(1, GridUnitType.Star);
                                ((CalsaVio.app.Models.Components.Editor)field).Height = Visible ? 110 : 0;
                                    ((CalsaVio.app.Models.Components.Editor)field).HeightRequest = Visible ? 110 : 0;
                        } else if (field.type == "text")
                        {
                            // A text row is reset to star height whether shown or hidden.
                            grid.RowDefinitions[Grid.GetRow(v)].Height = new GridLength(1, GridUnitType.Star);
                        }
                    }
                }
                i++;
            }
        }
    }
}
