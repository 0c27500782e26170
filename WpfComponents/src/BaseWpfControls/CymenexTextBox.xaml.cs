using System.Windows;
using System.Windows.Controls;
using WpfComponents.BaseWpfDecorators;

namespace WpfComponents.BaseWpfControls
{
    /// <summary>
    /// Interaction logic for CymenexTextBox.xaml: edits the text of its WpfTextBoxDecorator.
    /// </summary>
    public partial class CymenexTextBox : UserControl
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(WpfTextBoxDecorator), typeof(CymenexTextBox), new PropertyMetadata(new WpfTextBoxDecorator()));

        public CymenexTextBox()
        {
            InitializeComponent();
            // The decorator asks for a fresh look at its text when it sets or clears an error.
            TextBox.DataContextChanged += (s, e) =>
            {
                if (e.OldValue is WpfTextBoxDecorator oldDecorator)
                {
                    oldDecorator.UpdateTextBindingEvent -= UpdateTextBinding;
                }
                if (e.NewValue is WpfTextBoxDecorator newDecorator)
                {
                    newDecorator.UpdateTextBindingEvent += UpdateTextBinding;
                }
            };
        }

        /// <summary>
        /// The decorator whose text the box edits.
        /// </summary>
        public WpfTextBoxDecorator ViewModel
        {
            get => (WpfTextBoxDecorator)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        private void UpdateTextBinding(object sender, System.EventArgs e)
        {
            TextBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }
    }
}
