/*
 * Plain Xamarin.Forms view subclass adding only a parameterless constructor.
 */
using System;
using Xamarin.Forms;
using static System.String;

namespace CalsaVio.app.Models.Components
{
    public class View: 
                Xamarin.Forms.View
    {
        public View() { }
    }
}
