/*
 * Attaches to an Entry and forces typed text into a fixed mask. Setting Mask records the index and
 * literal of every character that is not 'X'; each X marks a free slot. On each text change the
 * handler trims text longer than the mask and inserts any missing literal at its index. It then
 * writes the result back, which raises TextChanged again until nothing changes.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using static System.String;

namespace CalsaVio.app.Models.Components
{
    public class MaskedBehavior: Behavior<Entry>
    {
        public string Mask
        {
            get { return _mask; }
            set
            {
                _mask = value;
                SetPositions();
            }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        #region Private part
        #region Fields
        /// <summary>
        /// Maps each non-X mask index to its literal; null while the mask is empty, which makes the
        /// handler do nothing.
        /// </summary>
        IDictionary<int, char> _positions;
        string _mask = "";
        #endregion

        #region Methods
        void SetPositions()
        {
            if (IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }
            var positions = new Dictionary<int, char>();
            for (int i = 0; i < Mask.Length; i++)
            {
                if (Mask[i] != 'X')
                    positions.Add(i, Mask[i]);
            }
            _positions = positions;
        }

        #region Events
        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            string text = entry.Text;
            if (IsNullOrWhiteSpace(text) || _positions == null)
                return;
            // Trimming one character raises TextChanged again, so the trimmed text passes through
            // this handler once more.
            if (text.Length > _mask.Length)
            {
                entry.Text = text.Remove(text.Length - 1);
                return;
            }
            // Example with mask "XX/XX": typing "123" reaches index 2, finds '3' instead of '/',
            // and yields "12/3".
            foreach (KeyValuePair<int, char> pos in _positions)
            {
                if (text.Length >= pos.Key + 1)
                {
                    var value = pos.Value.ToString();
                    if (text.Substring(pos.Key, 1) != value)
                        text = text.Insert(pos.Key, value);
                }
            }
            if (entry.Text != text) { entry.Text = text; }
        }
        #endregion
        #endregion
        #endregion
    }
}
