/*
 * ProgressChainItem creates a ProgressChainItemDecorator and sets it as the DataContext, so the
 * XAML bindings read the decorator's properties. The decorator's constructor builds the visual
 * pieces: a gear icon path, a blank state icon path, a label, a size and a gray background. Update
 * then changes the background, the tooltip and the state icon. The StateAndMessage overload maps
 * each GenericState onto a ChainItemState and passes the message on as the tooltip. Only
 * Background and Tooltip raise change notifications, so the other properties should be changed by
 * mutating their objects, not by replacing them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Torratra.Common;
using Torratra.Helpers;

namespace WpfComponents.UserControls.OperatingProcedures
{
    /// <summary>
    /// Interaction logic for ProgressChainItem.xaml
    /// </summary>
    public partial class ProgressChainItem : UserControl
    {
        public ProgressChainItem()
        {
            InitializeComponent();

            // DataContext is set once from Dc, so assigning a new Dc later leaves the bindings on
            // this first instance.
            Dc = new ProgressChainItemDecorator();            
            DataContext = Dc;                          
        }       
       
        public ProgressChainItemDecorator Dc { get; set; }        
    }

    public class ProgressChainItemDecorator : ViewModelBase
    {
        public ProgressChainItemDecorator()
        {
            ChainItemPath = new Path
            {
                Fill = Brushes.White,
                Stretch = Stretch.Fill,
                Width = 20,
                Height = 20,
                Data = Geometry.Parse(Paths.SettingsGear),
                Visibility = Visibility.Visible
            };

            Background = Brushes.Gray;
            Width = 160;
            Height = 40;
            // Data is null, so no state icon is drawn until Update sets a non-Clear state.
            StatePath = new Path
            {
                Data = null,
                Width = 20,
                Height = 20,
                Visibility = Visibility.Visible,
                Stretch = Stretch.Fill,
                Fill = Brushes.White,
                Margin = new Thickness(2)
            }; 
            StateBorderBrush = Brushes.White;   
            Label = new Label{Foreground = Brushes.White , Content = "Default Text"};
            StateVisibility = System.Windows.Visibility.Visible;
            Tooltip = null;
        }


        /// <summary>
        /// Background and Tooltip are replaced first, and a null tooltip clears any earlier one.
        /// The icon is changed by editing Data and Fill on the existing StatePath object, because
        /// replacing StatePath itself would raise no notification. A ChainItemState not listed
        /// below leaves the icon as it was.
        /// </summary>
        public void Update(ChainItemState state, System.Windows.Media.Brush background, string tooltip = null)
        {
            Background = background;
            Tooltip = tooltip;
            switch (state)
            {
                case ChainItemState.Clear:
                    {
                        StatePath.Data = null;
                        StatePath.Fill = Brushes.White;
                        break;
                    }
                case ChainItemState.Check:
                    {
                        StatePath.Data = Geometry.Parse(Paths.Check);
                        StatePath.Fill = Brushes.White;
                        break;
                    }
                case ChainItemState.Warning:
                    {
                        StatePath.Data = Geometry.Parse(Paths.WarningDiamond);
                        StatePath.Fill = Brushes.Yellow;
                        break;
                    }
                case ChainItemState.Error:
                    {
                        StatePath.Data = Geometry.Parse(Paths.Close);
                        StatePath.Fill = Brushes.Red;
                        break;
                    }
            }
        }

        /// <summary>
        /// A GenericState outside these four cases does nothing at all: background and tooltip also
        /// stay unchanged, unlike the other overload.
        /// </summary>
        public void Update(StateAndMessage state, Brush background)
        {
            switch (state.State)
            {
                case GenericState.Error:
                    {
                        Update(ChainItemState.Error, background, state.Message);
                        break;
                    }
                case GenericState.Empty:
                    {
                        Update(ChainItemState.Clear, background, state.Message);
                        break;
                    }
                case GenericState.Ok:
                    {
                        Update(ChainItemState.Check, background, state.Message);
                        break;
                    }
                case GenericState.Warning:
                    {
                        Update(ChainItemState.Warning, background, state.Message);
                        break;
                    }
            }               
        }

        /// <summary>
        /// None of these auto-properties notify, so the view keeps whatever objects were bound at
        /// construction.
        /// </summary>
        public Path ChainItemPath { get; set; }
        public System.Windows.Media.Brush StateBorderBrush { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Path StatePath { get; set; }
        public Label Label { get; set; }
        public System.Windows.Visibility StateVisibility { get; set; }

        private System.Windows.Media.Brush _background;
        public System.Windows.Media.Brush Background
        {
            get { return _background; }
            set
            {
                _background = value;
                OnPropertyChanged("Background");
            }
        }

        private string _tooltip;
        public string Tooltip
        {
            get { return _tooltip; }
            set
            {
                _tooltip = value;
                OnPropertyChanged("Tooltip"); 
            }
        }
    }
}
