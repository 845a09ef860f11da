/*
 * Xamarin.Forms multi-line editor that also implements IField, adding a field name, a type tag and
 * a settable Height.
 */
using CalsaVio.app.Interfaces;
using System;
using Xamarin.Forms;
using static System.String;

namespace CalsaVio.app.Models.Components
{
    public class Editor : 
        Xamarin.Forms.Editor,
        IField
    {
        public string field_name { get; set; }
        public string type { get; set; }
        public double Height { get; set; }

        public Editor() { }
    }
}
