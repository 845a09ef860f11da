/*
 * Holds a menu entry (id, title, icon, page Type to open) and MenuGroup, a list of such entries
 * under one Heading.
 */
using System;
using System.Collections.Generic;

namespace CalsaVio.app.Views
{
    public class HomeMasterMenuItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public Type TargetType { get; set; }
    }

    public class MenuGroup : List<HomeMasterMenuItem>
    {
        public string Heading { get; set; }
    }
}
