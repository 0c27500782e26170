using System.Windows;

namespace WpfComponents.SubWindows
{
    /// <summary>
    /// Interaction logic for CymenexMessage.xaml: the message box window of CymenexMessageViewModel,
    /// which is its DataContext; MainPanel takes an extra control under the message.
    /// </summary>
    public partial class CymenexMessage : Window
    {
        public CymenexMessage()
        {
            InitializeComponent();
        }
    }
}
