using System.Windows.Controls;

namespace WpfComponents.UserControls.Libraries
{
    /// <summary>
    /// Interaction logic for TrainingSetManagerUc.xaml: the list of training sets; its DataContext is the training set manager
    /// view model.
    /// </summary>
    public partial class TrainingSetManagerUc : UserControl
    {
        public TrainingSetManagerUc()
        {
            InitializeComponent();
        }
    }
}
