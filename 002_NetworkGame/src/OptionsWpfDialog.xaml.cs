/*
 * Builds the options panel from IOptionController. Each option list gets a button showing its
 * current value; clicking it asks the controller to modify that option and then rebuilds every
 * button. A close button that shuts the host window comes last.
 */
using System.Net.NetworkInformation;
using System.Windows.Controls;

namespace NetworkGame
{
    /// <summary>
    /// Interaction logic for OptionsWpfDialog.xaml
    /// </summary>
    public partial class OptionsWpfDialog
    {
        readonly IOptionController OptionController;
        readonly System.Windows.Window Window;

        public OptionsWpfDialog(IOptionController optionController, System.Windows.Window window)
        {
            OptionController = optionController;
            Window = window;

            InitializeComponent();

            Refresh();
        }

        void Refresh()
        {
            var panel = optionStackPanel;
            // Index 0 is the OPTIONS label from the markup, so only the children after it are
            // removed before the buttons are rebuilt.
            while(panel.Children.Count > 1)
            {
                panel.Children.RemoveAt(1);
            }

            foreach(var item in OptionController.GetListOfOptionLists())
            {
                var button = new Button { Content = string.Format("{0}: {1}", item[0], OptionController.GetOption(item[0])) };
                // Each click handler captures its own copy of the current option list.
                var item1 = item;
                button.Click += delegate
                {
                    OptionController.Modify(item1[0]);
                    Refresh();
                };

                panel.Children.Add(button);
            }

            {
                var button = new Button { Content = "CLOSE", Margin = new System.Windows.Thickness { Top = 20 } };
                button.Click += delegate
                {
                    Window.Close();
                };

                panel.Children.Add(button);

            }
        }
    }
}
