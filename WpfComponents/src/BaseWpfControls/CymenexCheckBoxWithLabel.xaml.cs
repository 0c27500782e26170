/*
 * Wraps a named CymenexCheckBox from its XAML, gives each instance its own
 * WpfCheckBoxWithLabelDecorator as ViewModel, and exposes that inner checkbox through a public
 * property. The layout and appearance properties are registered again on this type with their own
 * defaults and exposed through `new` wrappers, so their values live in this control's
 * registrations rather than the inherited ones. Code that holds the control as a FrameworkElement,
 * Control or UserControl reaches the inherited properties instead, because `new` hides members
 * rather than overriding them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WpfComponents.BaseWpfDecorators;

namespace WpfComponents.BaseWpfControls
{
    /// <summary>
    /// Interaction logic for CymenexCheckBoxWithLabel.xaml
    /// </summary>
    public partial class CymenexCheckBoxWithLabel : UserControl
    {
        /// <summary>
        /// Each control gives itself its own decorator instance at construction, so a control that
        /// never sets ViewModel does not share state with the others.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register("ViewModel", typeof(WpfCheckBoxWithLabelDecorator), typeof(CymenexCheckBoxWithLabel), new PropertyMetadata(new WpfCheckBoxWithLabelDecorator()));

        /// <summary>
        /// Defaults for these copies are 100 wide, 30 high, a margin of 2 on every side, a
        /// transparent background, and centered alignment for both the control and its content;
        /// each default applies until a value is set on this control.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(CymenexCheckBoxWithLabel), new PropertyMetadata(100.0));

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(CymenexCheckBoxWithLabel), new PropertyMetadata(30.0));

        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin", typeof(Thickness), typeof(CymenexCheckBoxWithLabel), new PropertyMetadata(new Thickness(2)));

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(CymenexCheckBoxWithLabel), new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty HorizontalContentAlignmentProperty =
            DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(CymenexCheckBoxWithLabel), new PropertyMetadata(HorizontalAlignment.Center));

        public static readonly DependencyProperty HorizontalAlignmentProperty =
          DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(CymenexCheckBoxWithLabel), new PropertyMetadata(HorizontalAlignment.Center));

        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(CymenexCheckBoxWithLabel), new PropertyMetadata(VerticalAlignment.Center));

        public static readonly DependencyProperty VerticalContentAlignmentProperty =
            DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(CymenexCheckBoxWithLabel), new PropertyMetadata(VerticalAlignment.Center));

        /// <summary>
        /// The constructor fills this, so any earlier assignment is replaced; a later assignment
        /// only changes what this property returns, not which checkbox the layout shows.
        /// </summary>
        public CheckBox CheckBox { get; set; }

        public CymenexCheckBoxWithLabel()
        {
            // Set before InitializeComponent so that bindings built from the XAML already find
            // this instance's decorator and not the single shared metadata default;
            // SetCurrentValue, unlike SetValue, does not create a local value, so a style setter
            // for ViewModel can still take precedence.
            SetCurrentValue(ViewModelProperty, new WpfCheckBoxWithLabelDecorator());
            InitializeComponent();

            // Exposes the inner checkbox of the CymenexCheckBox template part; valid only after
            // InitializeComponent has built it.
            CheckBox = CymenexCheckBox.CheckBox;
        }

        public WpfCheckBoxWithLabelDecorator ViewModel
        {
            get { return (WpfCheckBoxWithLabelDecorator)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public new double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public new double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public new Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public new Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public new HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        public new HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public new VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        public new VerticalAlignment VerticalContentAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); }
            set { SetValue(VerticalContentAlignmentProperty, value); }
        }

    }
}
