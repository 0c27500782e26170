/*
 * Code-behind that fills its grid with one hard-coded RatioMethod named "Tylenol". That method
 * holds four PeakRatio entries, each given the same list of three Regions. A button click is
 * forwarded through SaveEvent.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Torratra.DataTypes.OperatingProcedures;

namespace WpfComponents.UserControls.OperatingProcedures
{
    /// <summary>
    /// Interaction logic for RatioModel.xaml
    /// </summary>
    public partial class RatioModel : UserControl
    {
        public RatioModel()
        {
            InitializeComponent();
            var numerator1 = new List<PeakRatio>();
            var region1 = new Region(0.1, 0.2);
            var region2 = new Region(0.3, 0.4);
            var region3 = new Region(0.5, 0.6);
            var regions = new List<Region>();
            regions.Add(region1);
            regions.Add(region2);
            regions.Add(region3);
            numerator1.Add(new PeakRatio(222f, 435f, regions));
            numerator1.Add(new PeakRatio(234f, 543f, regions));
            numerator1.Add(new PeakRatio(365f, 865f, regions));
            numerator1.Add(new PeakRatio(986f, 1023f, regions));
            var method1 = new RatioMethod("Tylenol", numerator1);
            Methods = new List<RatioMethod>();
            Methods.Add(method1);
            // Methods is bound once here, so assigning a new list to Methods later does not rebind
            // the grid.
            XamDataGrid.DataSource = Methods;
        }

        public List<RatioMethod> Methods { get; set; }
        public RatioMethod RatioMethod { get; set; }        

        public event System.EventHandler<System.EventArgs> SaveEvent;

        /// <summary>
        /// Without a subscriber the click is ignored. With one, the handler receives the button as
        /// sender and the routed event args, not this control.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if (SaveEvent != null)
            {
                SaveEvent(sender, e);
            }
        }
    }
}
