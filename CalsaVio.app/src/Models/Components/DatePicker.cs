/*
 * Xamarin.Forms date picker that also implements IField with a field name and type tag; Peca and
 * PmocFieldInfo set these on their pickers.
 */
using System;
using Xamarin.Forms;
using CalsaVio.app.Interfaces;
using static System.String;

namespace CalsaVio.app.Models.Components
{
    public class DatePicker: 
                Xamarin.Forms.DatePicker,
                IField
    {
        public string field_name { get; set; }
        public string type { get; set; }
        public double Height { get; set; }

        public DatePicker() { }
    }
}
