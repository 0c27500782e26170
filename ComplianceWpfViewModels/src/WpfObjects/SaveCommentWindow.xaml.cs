using MahApps.Metro.Controls;
using ComplianceWpf.ViewModels;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.Sample;

namespace ComplianceWpf.WpfObjects
{
    /// <summary>
    /// Interaction logic for SaveCommentWindow.xaml: asks for the comment saved with a new version
    /// of a library, training set, operating procedure or sample.
    /// </summary>
    public partial class SaveCommentWindow : MetroWindow
    {
        public SaveCommentWindow(Library library, bool isNew)
        {
            InitializeComponent();
            DataContext = new SaveCommentViewModel(library, isNew, this);
        }

        public SaveCommentWindow(OperatingProcedure operatingProcedure, bool isNew)
        {
            InitializeComponent();
            DataContext = new SaveCommentViewModel(operatingProcedure, isNew, this);
        }

        public SaveCommentWindow(Sample sample, bool isNew)
        {
            InitializeComponent();
            DataContext = new SaveCommentViewModel(sample, isNew, this);
        }

        /// <summary>
        /// Shows the window until it closes; true when the user chose Save.
        /// </summary>
        public bool ShowCommentWindow()
        {
            ShowDialog();
            return ((SaveCommentViewModel)DataContext).IsSave;
        }
    }
}
