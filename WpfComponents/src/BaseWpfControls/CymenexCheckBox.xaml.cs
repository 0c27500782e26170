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
        /// Each instance that never sets ViewModel gets its own default decorator,
        /// created in the constructor.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(WpfCheckBoxDecorator), typeof(CymenexCheckBox), new PropertyMetadata(null));

        public CymenexCheckBox()
        {
            SetCurrentValue(ViewModelProperty, new WpfCheckBoxDecorator());
            InitializeComponent();
        }

        public WpfCheckBoxDecorator ViewModel
        {
            // Returns this instance's own default until a value is set or bound.
            get => (WpfCheckBoxDecorator)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

    }
}
