/*
 * Builds the side menu page. The constructor loads the XAML, binds the page to a private view
 * model, and exposes the XAML-named list view through a public field so other code can reach it.
 * The view model fills MenuItems once, when it is constructed, with two groups. The first is a
 * main menu whose entries depend on Globals.Auth.PmocPermission. The second is a fixed settings
 * group.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeMaster : ContentPage
    {
        /// <summary>
        /// Stays null until the constructor assigns it after InitializeComponent has run.
        /// </summary>
        public ListView ListView;

        public HomeMaster()
        {
            // Must run first, because it creates MenuItemsListView, which the assignment below
            // reads.
            InitializeComponent();

            // XAML bindings on the page resolve against this view model's MenuItems property.
            BindingContext = new HomeMasterViewModel();
            ListView = MenuItemsListView;
        }

        class HomeMasterViewModel : INotifyPropertyChanged
        {
            public List<MenuGroup> MenuItems { get; set; }
            
            public HomeMasterViewModel()
            {
                MenuGroup menuItems;

                // Any value other than the string "1", including null, takes this branch and gives
                // eight entries without the Pmocs item. The value "1" gives nine entries.
                if (Globals.Auth.PmocPermission != "1")
                {
                    // Ids repeat within the group, with two entries using 0, and four entries
                    // target Clientes. Neither Id nor TargetType alone identifies an item here.
                    menuItems = new MenuGroup
                {
                    new HomeMasterMenuItem {Id =  2,Title="Agenda"               ,Icon="\uf073"               , TargetType=typeof(Agenda)},
                    new HomeMasterMenuItem {Id =  3,Title="Ordens de Serviço"    ,Icon="\uf044"    ,TargetType=typeof(Ordens)   },
                    new HomeMasterMenuItem {Id =  6,Title="Ocorrências"          ,Icon="\uf086"       ,TargetType=typeof(Ocorrencias)},
                    new HomeMasterMenuItem {Id =  0,Title="Manutenção"           ,Icon="\uf0C0"       ,TargetType=typeof(Clientes)},
                    new HomeMasterMenuItem {Id =  1,Title="QR Code"              ,Icon="\uf029"         ,TargetType=typeof(Clientes)},
                    new HomeMasterMenuItem {Id =  0,Title="Cadastar Cliente"     ,Icon="\uf234",       TargetType=typeof(CadCliente)},
                    new HomeMasterMenuItem {Id =  7,Title="Estoque"              ,Icon="\uf187"         ,TargetType=typeof(Clientes)},
                    new HomeMasterMenuItem {Id =  4,Title="Mensagens"            ,Icon="\uf4ad"         ,TargetType=typeof(Mensagens)},
                 };
                }
                else
                {
                    menuItems = new MenuGroup
                {
                    new HomeMasterMenuItem {Id =  2,Title="Agenda"               ,Icon="\uf073"               , TargetType=typeof(Agenda)},
                    new HomeMasterMenuItem {Id =  3,Title="Ordens de Serviço"    ,Icon="\uf044"    ,TargetType=typeof(Ordens)   },
                    new HomeMasterMenuItem {Id =  5,Title="Pmocs Programados"    ,Icon="\uf56c"       ,TargetType=typeof(Pmocs)},
                    new HomeMasterMenuItem {Id =  6,Title="Ocorrências"          ,Icon="\uf086"       ,TargetType=typeof(Ocorrencias)},
                    new HomeMasterMenuItem {Id =  0,Title="Manutenção"           ,Icon="\uf0C0"       ,TargetType=typeof(Clientes)},
                    new HomeMasterMenuItem {Id =  1,Title="QR Code"              ,Icon="\uf029"         ,TargetType=typeof(Clientes)},
                    new HomeMasterMenuItem {Id =  0,Title="Cadastar Cliente"     ,Icon="\uf234",       TargetType=typeof(CadCliente)},
                    new HomeMasterMenuItem {Id =  7,Title="Estoque"              ,Icon="\uf187"         ,TargetType=typeof(Clientes)},
                    new HomeMasterMenuItem {Id =  4,Title="Mensagens"            ,Icon="\uf4ad"         ,TargetType=typeof(Mensagens)},
                 };
                }
                

                 // Set after the collection initializer, which fills the group through its Add
                 // method.
                 menuItems.Heading = "Menu";

                // Built the same way whatever the permission. Its Ids 0 and 1 also appear in the
                // main group.
                var settingsItems = new MenuGroup
                {
                    new HomeMasterMenuItem {Id =  0, Title = "Termos de Uso e Privacidade"   , Icon = "\uf70e"  ,TargetType=typeof(Privacidade)  },
                    new HomeMasterMenuItem {Id =  1, Title = "Sair"               , Icon = "\uf011"     ,TargetType=typeof(Clientes)},
                };

                settingsItems.Heading = "Configurações";

                // List order gives display order: the main menu first, then settings.
                MenuItems = new List<MenuGroup>
                {
                    menuItems,
                    settingsItems
                };
            }
            #region INotifyPropertyChanged Implementation

            public event PropertyChangedEventHandler PropertyChanged;
            void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                // Returns without raising anything when no handler is subscribed.
                if (PropertyChanged == null)
                    return;

                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion
        }
    }
}
