using System.Windows;
using System.Windows.Controls;
using WpfComponents.BaseWpfDecorators;

namespace WpfComponents.BaseWpfControls
{
    /// <summary>
    /// Interaction logic for CymenexTextLabel.xaml: shows the text of its WpfTextDecorator.
    /// </summary>
    public partial class CymenexTextLabel : UserControl
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(WpfTextDecorator), typeof(CymenexTextLabel), new PropertyMetadata(new WpfTextDecorator()));

        public CymenexTextLabel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The decorator whose text and style the label shows.
        /// </summary>
        public WpfTextDecorator ViewModel
        {
            get => (WpfTextDecorator)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
