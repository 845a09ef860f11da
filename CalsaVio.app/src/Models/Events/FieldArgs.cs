/*
 * Event data that PmocFieldInfo sends on close: the observation text and the chosen date.
 */
using System;

namespace CalsaVio.app.Models.Events
{
    public class FieldArgs : EventArgs
    {
        public string obs { get; set; }
        public DateTime data { get; set; }
    }
}
