using System.Windows;
using System.Windows.Controls;
using WpfComponents.BaseWpfDecorators;

namespace WpfComponents.BaseWpfControls
{
    /// <summary>
    /// Interaction logic for CymenexCheckBox.xaml
    /// </summary>
    public partial class CymenexCheckBox : UserControl
    {
        /// <summary>
        /// The default decorator is created once and shared by every instance that never sets
        /// ViewModel, so state changed through it shows on all of them.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(WpfCheckBoxDecorator), typeof(CymenexCheckBox), new PropertyMetadata(new WpfCheckBoxDecorator()));

        public CymenexCheckBox()
        {
            InitializeComponent();
        }

        public WpfCheckBoxDecorator ViewModel
        {
            // Returns that shared default until a value is set or bound.
            get => (WpfCheckBoxDecorator)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

    }
}
