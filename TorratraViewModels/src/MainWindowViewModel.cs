/*
 * Configures and drives the main window of a WPF application built on Infragistics XamDataGrid and
 * chart controls. The view hands its controls to the public properties and then calls
 * InitializeView, which builds column layouts for an acquisition grid, a device-library grid, a
 * local-library grid and a library-contents grid, and turns on zoom and crosshair for two charts.
 * Relay commands created in the constructor send view events to private handlers that work on
 * those same control references: a terminal selection is copied into the send box, a
 * device-library right click forces that row's selection, expander events resize columns of
 * LibrariesGrid, and chart commands show cursor coordinates, reset zoom, copy the chart as a
 * bitmap or resize its row. Bindable flags for overlay, normalization, tab index and a check box
 * color raise change notifications for the view. Every handler reads the control properties
 * directly, so the view must assign them before InitializeView runs or any command fires.
 */
namespace Torratra.ViewModels
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Torratra.DataTypes;
    using Torratra.Helpers;
    using WpfComponents.BaseWpfDecorators;
    using Infragistics.Windows.DataPresenter;

    /// <summary>
    /// Holds direct references to view controls as well as bindable values, so its behavior depends
    /// on the view filling AcquisitionDataGrid, the library grids, the charts, the terminal
    /// controls and LibrariesGrid first. Apart from the Chart checks in the two clipboard handlers,
    /// the code uses these references without null checks.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        private bool _enableOverlay;
        private bool _enableNormalize = false;
        /// <summary>
        /// Holds the width of LibrariesGrid column 1, saved when the expander collapses. It starts
        /// as Auto, so an expand that comes before any collapse sets that column to Auto.
        /// </summary>
        private GridLength _expanderWidth = GridLength.Auto;
        private int _mainTabControlSelectedIndex = 0;
        private Color _checkBoxBrush;

        /// <summary>
        /// Connects each public command to its private handler. Only the terminal command gets a
        /// can-execute predicate; the others get none, and the handlers that need a particular
        /// parameter type check it themselves.
        /// </summary>
        public MainWindowViewModel()
        {
            // CanTerminalSelectionChanged is the can-execute predicate. TerminalSelectionChanged
            // calls SelectedItem.ToString() with no null check, so it relies on this predicate
            // being consulted before Execute while the list has no selection.
            TerminalSelectionChangedCommand = new RelayCommand<object>(
                TerminalSelectionChanged, CanTerminalSelectionChanged);

            RightClickCommand = new RelayCommand<object>(
                RightClick);

            RightClickLibraryContentsCommand = new RelayCommand<object>(
                RightClickLibraryContents);

            RightClickDeviceLibraryCommand = new RelayCommand<object>(
                RightClickDeviceLibrary);

            RightClickLocalLibraryCommand = new RelayCommand<object>(
                RightClickLocalLibrary);

            ExpanderExpandedCommand = new RelayCommand<object>(
                ExpanderExpanded);

            ExpanderCollapsedCommand = new RelayCommand<object>(
                ExpanderCollapsed);

            // The handler reads its parameter as MouseEventArgs and uses it to get the cursor
            // position over the first chart series.
            AcquisitionChartMouseMoveCommand = new RelayCommand<object>(
                XandYCoordinatesAcquisitionChart);

            ResetZoomAcquisitionChartCommand = new RelayCommand<object>(
                ResetZoomAcquisitionChart);

            CopyToClipboardAcquisitionChartCommand = new RelayCommand<object>(
                CopyToClipboardAcquisitionChart);

            ExpandAcquisitionChartCommand = new RelayCommand<object>(
                ExpandAcquisitionChart);

            CopyToClipboardLibraryChartCommand = new RelayCommand<object>(
                CopyToClipboardLibrary);

            ExpandLibraryChartCommand = new RelayCommand<object>(
                ExpandLibraryChart);

            ResetZoomLibraryChartCommand = new RelayCommand<object>(
                ResetZoomLibraryChart);

            // Set through the properties rather than the fields, so bindings get change
            // notifications carrying the initial false values even though _enableNormalize already
            // starts as false.
            EnableNormalize = false;
            EnableOverlay = false;
        }

        #region Public properties

        /// <summary>
        /// Control references assigned by the view. The Init methods and the handlers below use
        /// them without checks, so each must be set before InitializeView and before any command
        /// runs.
        /// </summary>
        public DataCharts AcquisitionDataChart { get; set; }
        public XamDataGrid AcquisitionDataGrid { get; set; }
        public DataCharts LibraryDataChart { get; set; }
        public XamDataGrid DeviceLibraryDataGrid { get; set; }
        public XamDataGrid LocalLibraryDataGrid { get; set; }
        public XamDataGrid LibraryContentsDataGrid { get; set; }
        public TextBox TerminalSendTextBox { get; set; }
        public ListView TerminalListView { get; set; }
        public Grid LibrariesGrid { get; set; }
        public TextBlock XTextBlock { get; set; }
        public TextBlock YTextBlock { get; set; }
        public SpectrumItem LastSelectedSpectrumItem { get; set; }
        public System.Windows.Controls.Primitives.ToggleButton ArmLaserButton { get; set; }

        /// <summary>
        /// Each bindable property below raises OnPropertyChanged with its own name on every set,
        /// even when the new value equals the old one, so bound elements always refresh.
        /// </summary>
        public int MainTabControlSelectedIndex
        {
            get { return _mainTabControlSelectedIndex; }
            set
            {
                _mainTabControlSelectedIndex = value;
                OnPropertyChanged("MainTabControlSelectedIndex");
            }
        }

        public bool EnableOverlay
        {
            get { return _enableOverlay; }
            set
            {
                _enableOverlay = value;
                OnPropertyChanged("EnableOverlay");
            }
        }

        public bool EnableNormalize
        {
            get { return _enableNormalize; }
            set
            {
                _enableNormalize = value;
                OnPropertyChanged("EnableNormalize");
            }
        }

        /// <summary>
        /// Holds a Color value despite the Brush in its name, and bindings receive that Color.
        /// </summary>
        public Color CheckBoxBrush
        {
            get { return _checkBoxBrush; }
            set
            {
                _checkBoxBrush = value;
                OnPropertyChanged("CheckBoxBrush");
            }
        }

        #endregion

        #region OnClicks
        
        /// <summary>
        /// Puts the selected terminal entry into the send box using the item's ToString, so the box
        /// shows whatever text the item's type produces.
        /// </summary>
        private void TerminalSelectionChanged(object param)
        {
            this.TerminalSendTextBox.Text = this.TerminalListView.SelectedItem.ToString();
        }
        
        private void RightClick(object param)
        {
        }

        private void RightClickLibraryContents(object param)
        {
        }

        private void RightClickDeviceLibrary(object param)
        {
            // Does nothing unless the parameter is a DataRecord; null or any other type leaves the
            // selection as it was. Clearing SelectedDataItems before setting ActiveDataItem and
            // IsSelected makes the right-clicked record the only selected record and the active
            // one. Without the clear, it would join an earlier multi-selection.
            if (!(param is DataRecord deviceLibrary)) return;

            ((DataPresenterBase)DeviceLibraryDataGrid).SelectedDataItems = null;
            ((DataPresenterBase)DeviceLibraryDataGrid).ActiveDataItem = deviceLibrary.DataItem;
            // Done after the clear, so this record ends up as the single selected record.
            deviceLibrary.IsSelected = true;
        }

        private void RightClickLocalLibrary(object param)
        {
        }
        
        #endregion

        #region Init

        /// <summary>
        /// Run this once, after the view has assigned the grid and chart properties. Each call adds
        /// new FieldLayout objects to the grids. The six calls touch different controls, so their
        /// order among themselves does not matter. UpdateLibraryContentsDataGrid depends on the
        /// layouts added here, so it must come after this method.
        /// </summary>
        public void InitializeView()
        {
            InitAcquisitionDataGrid();
            InitDeviceLibraryDataGrid();
            InitLocalLibraryDataGrid();
            InitLibraryContentsDataGrid();
            InitAcquisitionDataChart();
            InitLibraryDataChart();
        }

        /// <summary>
        /// Sets the acquisition grid's defaults and then builds three keyed field layouts, one each
        /// for group records, spectrum-item records and correlation records. All three are
        /// registered on the grid at the end.
        /// </summary>
        private void InitAcquisitionDataGrid()
        {
            // Removes the group-by area. SelectedDataItems then reports whole records only, not
            // cells or fields.
            AcquisitionDataGrid.GroupByAreaLocation = GroupByAreaLocation.None;
            AcquisitionDataGrid.SelectedDataItemsScope = SelectedDataItemsScope.RecordsOnly;
            AcquisitionDataGrid.AutoFit = true;
            AcquisitionDataGrid.Theme = "Office2013";
            // Virtualize creates cell containers only for rows in view, so a long acquisition list
            // does not build every cell up front.
            AcquisitionDataGrid.CellContainerGenerationMode = CellContainerGenerationMode.Virtualize;
            // Each edit is written to the bound item as soon as the cell value changes, not when
            // the record is committed. A GroupName rename, for example, reaches the data object
            // immediately.
            AcquisitionDataGrid.FieldSettings.DataItemUpdateTrigger = DataItemUpdateTrigger.OnCellValueChange;
            // A click enters edit mode only where a field's AllowEdit is not false. Among the
            // visible listed columns this leaves GroupName in the group layout and Name and
            // Comment in the spectrum layout editable.
            AcquisitionDataGrid.FieldSettings.CellClickAction = CellClickAction.EnterEditModeIfAllowed;
            // Child records are always shown expanded, not left for the user to open.
            AcquisitionDataGrid.FieldSettings.ExpandableFieldRecordExpansionMode =
                ExpandableFieldRecordExpansionMode.ExpandAlways;

            AcquisitionDataGrid.FieldLayoutSettings.AutoFitMode = AutoFitMode.OnlyWithVisibleStarFields;
            // Autogeneration is on at grid level. The group layout inherits it, so a property it
            // does not list still gets a generated field. The spectrum and correlation layouts
            // turn it off in their own Settings, which keeps them to their listed fields.
            AcquisitionDataGrid.FieldLayoutSettings.AutoGenerateFields = true;
            AcquisitionDataGrid.FieldLayoutSettings.ExpansionIndicatorDisplayMode =
                ExpansionIndicatorDisplayMode.CheckOnExpand;
            AcquisitionDataGrid.FieldLayoutSettings.HeaderPrefixAreaDisplayMode =
                HeaderPrefixAreaDisplayMode.None;

            // The key strings used here are repeated in the other grids, so layouts with the same
            // role have the same key across this class.
            var overviewFl = new FieldLayout { Key = "GroupFieldLayout" };
            overviewFl.Settings.LabelLocation = LabelLocation.Default;
            // Record selectors sit below the cell area, as they do in the two child layouts.
            overviewFl.Settings.RecordSelectorLocation = RecordSelectorLocation.BelowCellArea;

            // Fields are added in array order, which gives the default column order. GroupName,
            // GroupFilePath, Count and Spectra are the visible columns; the other listed
            // properties stay in the layout but are collapsed.
            foreach (var field in new[]
            {
                new Field
                {
                    // Count uses '#,###0', so 1234567 shows as 1,234,567 and zero still shows as
                    // 0. GroupFilePath, Count and Spectra are read-only. GroupName leaves
                    // AllowEdit unset, so the click action above lets it be edited.
                    Name = "GroupName",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto
                },
                new Field
                {
                    Name = "GroupFilePath",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false
                },
                new Field
                {
                    Name = "Enabled",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "IsChecked",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Protected",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Local",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Id",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Count",
                    Visibility = Visibility.Visible,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Format = "#,###0",
                    Width = FieldLength.Auto,
                    AllowEdit = false
                },
                new Field
                {
                    Name = "Description",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Modified",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Spectra",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false
                },
                new Field
                {
                    Name = "ChildIdentifierCounter",
                    Visibility = Visibility.Collapsed
                }
            })
                overviewFl.Fields.Add(field);




            // Layout for spectrum-item records. Turning AutoGenerateFields off in its own Settings
            // overrides the grid-level true, so only the fields listed below exist in this layout.
            var spectrumItemFl = new FieldLayout { Key = "SpectrumItemFieldLayout" };

            // The expansion settings repeat the grid-level values at layout level, so this layout
            // keeps them even if the grid defaults change.
            spectrumItemFl.Settings.ExpansionIndicatorDisplayMode = ExpansionIndicatorDisplayMode.CheckOnExpand;
            spectrumItemFl.FieldSettings.ExpandableFieldRecordExpansionMode =
                ExpandableFieldRecordExpansionMode.ExpandAlways;
            spectrumItemFl.Settings.AutoGenerateFields = false;
            spectrumItemFl.Settings.RecordSelectorLocation = RecordSelectorLocation.BelowCellArea;
            spectrumItemFl.Settings.SortEvaluationMode = SortEvaluationMode.Manual;

            // Record presenter style with zero margin. The same Style instance is given to this
            // layout and to the correlation layout below.
            Style emptyStyle = new Style();
            emptyStyle.TargetType = typeof(DataRecordPresenter);
            emptyStyle.Setters.Add(new Setter(DataRecordPresenter.MarginProperty, new Thickness(0, 0, 0, 0)));
            spectrumItemFl.Settings.DataRecordPresenterStyle = emptyStyle;



            // Two cell styles: a plain white background for most visible columns, and white plus a
            // 30-unit left margin that only the Name column uses, which indents spectrum names.
            Style whiteBackgroundStyle = new Style();
            whiteBackgroundStyle.TargetType = typeof(CellValuePresenter);
            whiteBackgroundStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.White));

            Style whiteBackgroundIndentationStyle = new Style();
            whiteBackgroundIndentationStyle.TargetType = typeof(CellValuePresenter);
            whiteBackgroundIndentationStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.White));
            whiteBackgroundIndentationStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(30, 0, 0, 0)));


            // Visible columns in order are Name, IntTime, MatchScore, SerialNum, AcquireDateTime,
            // Path, Comment and Correlations. Every other listed property is collapsed.
            foreach (var field in new[]
            {
                new Field
                {
                    // IntTime and MatchScore use '###0.00', so 12.3456 shows as 12.35 and 0.5 as
                    // 0.50. AcquireDateTime uses the standard 'G' pattern, which is a short date
                    // plus long time in the current culture. Among the visible columns only Name
                    // and Comment leave AllowEdit unset.
                    Name = "Name",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    CellValuePresenterStyle = whiteBackgroundIndentationStyle
                },
                new Field
                {
                    Name = "Local",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "IsChecked",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Protected",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "IntTime",
                    Visibility = Visibility.Visible,
                    Format = "###0.00",
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "MatchScore",
                    Visibility = Visibility.Visible,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Format = "###0.00",
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "SerialNum",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "AcquireDateTime",
                    Visibility = Visibility.Visible,
                    Format = "G",
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "Path",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "Comment",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "FirstWavenumber",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Calibrated",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "BatchId",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "LotId",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "CasId",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Parent",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Intensities",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "RefIntensities",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "DisplayIntensities",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "FirmwareVersion",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Correlations",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "AutoInt",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Referencing",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "CalParameters",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Baselined",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "GaussSigma",
                    Visibility = Visibility.Collapsed
                },
                new Field()
                {
                    Name = "GaussThreshold",
                    Visibility = Visibility.Collapsed
                },
                new Field()
                {
                    Name = "LaserPwr",
                    Visibility = Visibility.Collapsed
                },
                new Field()
                {
                    Name = "Wavelength",
                    Visibility = Visibility.Collapsed
                },
                new Field()
                {
                    Name = "LdTemp",
                    Visibility = Visibility.Collapsed
                },
                new Field()
                {
                    Name = "PcbTemp",
                    Visibility = Visibility.Collapsed
                },
                new Field()
                {
                    Name = "Averages",
                    Visibility = Visibility.Collapsed
                },
                new Field()
                {
                    Name = "IntensitiesCount",
                    Visibility = Visibility.Collapsed
                },
                new Field()
                {
                    Name = "Bins",
                    Visibility = Visibility.Collapsed
                },
                new Field()
                {
                    Name = "LastCalDateTime",
                    Visibility = Visibility.Collapsed
                },
                new Field()
                {
                    Name = "SourceLibrary",
                    Visibility = Visibility.Collapsed
                },
                new Field()
                {
                    Name = "Id",
                    Visibility = Visibility.Collapsed
                },
                new Field()
                {
                    Name = "ResolutionFactor",
                    Visibility = Visibility.Collapsed
                }
            })
                spectrumItemFl.Fields.Add(field);




            // Layout for correlation records, set up like the spectrum layout: no autogeneration,
            // selectors below the cells, children always expanded, and the shared zero-margin
            // record style.
            var correlationsFl = new FieldLayout { Key = "CorrelationsFieldLayout" };

            correlationsFl.Settings.RecordSelectorLocation = RecordSelectorLocation.BelowCellArea;
            correlationsFl.Settings.AutoGenerateFields = false;
            correlationsFl.Settings.SortEvaluationMode = SortEvaluationMode.Manual;
            correlationsFl.FieldSettings.ExpandableFieldRecordExpansionMode =
                ExpandableFieldRecordExpansionMode.ExpandAlways;
            correlationsFl.Settings.DataRecordPresenterStyle = emptyStyle;


            // Despite the variable names, both correlation cell styles paint a light green
            // background. The indented one adds a 48-unit left margin on Name, more than the 30
            // units used for spectrum names, so correlation rows sit further right and stand out
            // in color.
            Style whiteBackgroundCorrelationsStyle = new Style();
            whiteBackgroundCorrelationsStyle.TargetType = typeof(CellValuePresenter);
            whiteBackgroundCorrelationsStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.LightGreen));

            Style whiteBackgroundCorrelationsIndentationStyle = new Style();
            whiteBackgroundCorrelationsIndentationStyle.TargetType = typeof(CellValuePresenter);
            whiteBackgroundCorrelationsIndentationStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.LightGreen));
            whiteBackgroundCorrelationsIndentationStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(48, 0, 0, 0)));

            // Visible columns are Name, MatchScore, SourceLibrary, Comment and Path, and all of
            // them are read-only. IntTime, SerialNum and AcquireDateTime keep their formats but
            // stay collapsed.
            foreach (var field in new[]
            {
                new Field
                {
                    // AcquireDateTime has the pattern 'd/M/yyyy  -  HH:mm:ss'. It shows day and
                    // month without leading zeros and 24-hour time, with two spaces on each side
                    // of the dash. Each '/' is replaced by the culture's date separator. The
                    // pattern only matters if the field is made visible.
                    Name = "Name",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundCorrelationsIndentationStyle
                },
                new Field
                {
                    Name = "MatchScore",
                    Visibility = Visibility.Visible,
                    Format = "###0.00",
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundCorrelationsStyle
                },
                new Field
                {
                    Name = "SourceLibrary",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundCorrelationsStyle
                },
                new Field
                {
                    Name = "IntTime",
                    Format = "###0.00",
                    Visibility = Visibility.Collapsed,
                },
                new Field
                {
                    Name = "SerialNum",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "AcquireDateTime",
                    Visibility = Visibility.Collapsed,
                    Format = "d/M/yyyy  -  HH:mm:ss"
                },
                new Field
                {
                    Name = "Comment",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundCorrelationsStyle
                },
                new Field
                {
                    Name = "FirstWavenumber",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "AutoInt",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Referencing",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Calibrated",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Baselined",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Path",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundCorrelationsStyle
                },
                new Field
                {
                    Name = "Wavelength",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "FirmwareVersion",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Intensities",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Local",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Protected",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "IsChecked",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Parent",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "DisplayIntensities",
                    Visibility = Visibility.Collapsed
                }
            })
                correlationsFl.Fields.Add(field);


            // This class never chooses which of the three layouts a record uses; the grid makes
            // that choice.
            AcquisitionDataGrid.FieldLayouts.Add(overviewFl);
            AcquisitionDataGrid.FieldLayouts.Add(spectrumItemFl);
            AcquisitionDataGrid.FieldLayouts.Add(correlationsFl);
        }

        /// <summary>
        /// The device-library grid shows group records only. Its group-by area sits above the data
        /// and starts collapsed. A click selects a cell instead of editing it, and a click on a
        /// column label does nothing.
        /// </summary>
        private void InitDeviceLibraryDataGrid()
        {
            DeviceLibraryDataGrid.IsGroupByAreaExpanded = false;
            DeviceLibraryDataGrid.GroupByAreaLocation = GroupByAreaLocation.AboveDataArea;


            DeviceLibraryDataGrid.FieldSettings.CellClickAction = CellClickAction.SelectCell;
            DeviceLibraryDataGrid.FieldSettings.ExpandableFieldRecordExpansionMode =
                ExpandableFieldRecordExpansionMode.ShowExpansionIndicatorIfSiblingsExist;
            DeviceLibraryDataGrid.FieldSettings.LabelClickAction = LabelClickAction.Nothing;
            DeviceLibraryDataGrid.FieldSettings.DataItemUpdateTrigger = DataItemUpdateTrigger.OnCellValueChange;

            DeviceLibraryDataGrid.FieldLayoutSettings.AutoGenerateFields = true;
            DeviceLibraryDataGrid.FieldLayoutSettings.ExpansionIndicatorDisplayMode =
                ExpansionIndicatorDisplayMode.CheckOnExpand;
            DeviceLibraryDataGrid.FieldLayoutSettings.HeaderPrefixAreaDisplayMode =
                HeaderPrefixAreaDisplayMode.None;
            // Users can drag columns to reorder them; the local-library and library-contents grids
            // allow this too.
            DeviceLibraryDataGrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.Yes;
            DeviceLibraryDataGrid.FieldLayoutSettings.AutoFitMode = AutoFitMode.OnlyWithVisibleStarFields;

            // A single layout, keyed like the acquisition group layout. Grid-level autogeneration
            // stays on, so a property not listed here still gets a generated field.
            var overviewFl = new FieldLayout { Key = "GroupFieldLayout" };
            foreach (var field in new[]
            {
                new Field
                {
                    // Enabled and GroupName are the only visible listed columns, and both are
                    // read-only. GroupFilePath, Count, Spectra and the other properties are
                    // collapsed.
                    Name = "Enabled",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false
                },
                new Field
                {
                    Name = "GroupName",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false
                },
                new Field
                {
                    Name = "GroupFilePath",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "IsChecked",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Protected",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Local",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Count",
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Description",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Modified",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Spectra",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Id",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "ChildIdentifierCounter",
                    Visibility = Visibility.Collapsed
                }
            })
                overviewFl.Fields.Add(field);

            DeviceLibraryDataGrid.FieldLayouts.Add(overviewFl);
        }

        /// <summary>
        /// Set up like the device-library grid except that a click enters edit mode where allowed.
        /// GroupName has no AllowEdit restriction here, so it can be renamed in place. The visible
        /// columns are GroupName and Count rather than Enabled and GroupName.
        /// </summary>
        private void InitLocalLibraryDataGrid()
        {
            LocalLibraryDataGrid.IsGroupByAreaExpanded = false;
            LocalLibraryDataGrid.GroupByAreaLocation = GroupByAreaLocation.AboveDataArea;

            LocalLibraryDataGrid.FieldSettings.CellClickAction = CellClickAction.EnterEditModeIfAllowed;
            LocalLibraryDataGrid.FieldSettings.ExpandableFieldRecordExpansionMode =
                ExpandableFieldRecordExpansionMode.ShowExpansionIndicatorIfSiblingsExist;
            LocalLibraryDataGrid.FieldSettings.LabelClickAction = LabelClickAction.Nothing;
            LocalLibraryDataGrid.FieldSettings.DataItemUpdateTrigger = DataItemUpdateTrigger.OnCellValueChange;

            LocalLibraryDataGrid.FieldLayoutSettings.AutoGenerateFields = true;
            LocalLibraryDataGrid.FieldLayoutSettings.ExpansionIndicatorDisplayMode =
                ExpansionIndicatorDisplayMode.CheckOnExpand;
            LocalLibraryDataGrid.FieldLayoutSettings.HeaderPrefixAreaDisplayMode =
                HeaderPrefixAreaDisplayMode.None;
            LocalLibraryDataGrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.Yes;
            LocalLibraryDataGrid.FieldLayoutSettings.AutoFitMode = AutoFitMode.OnlyWithVisibleStarFields;

            var overviewFl = new FieldLayout { Key = "GroupFieldLayout" };
            foreach (var field in new[]
            {
                new Field
                {
                    // Count uses '#,###' with no trailing 0, so 1234 shows as 1,234 but a count of
                    // 0 shows as an empty cell. The acquisition grid's '#,###0' shows zero as 0.
                    Name = "Enabled",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "GroupName",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto
                },
                new Field
                {
                    Name = "GroupFilePath",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "IsChecked",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Protected",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Local",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Count",
                    Format = "#,###",
                    Visibility = Visibility.Visible,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Width = FieldLength.Auto,
                    AllowEdit = false
                },
                new Field
                {
                    Name = "Description",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Modified",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Spectra",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Id",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "ChildIdentifierCounter",
                    Visibility = Visibility.Collapsed
                }
            })
                overviewFl.Fields.Add(field);

            LocalLibraryDataGrid.FieldLayouts.Add(overviewFl);
        }

        /// <summary>
        /// Shows or hides the MatchScore column of the library-contents grid; calling it with no
        /// argument hides the column. It reads FieldLayouts[0], which is the spectrum-item layout
        /// because InitLibraryContentsDataGrid adds that layout first. It must therefore run after
        /// InitializeView, once that index exists.
        /// </summary>
        public void UpdateLibraryContentsDataGrid(bool showMatchScore = false)
        {
            // Sets every field named MatchScore in that layout. The spectrum-item layout lists
            // exactly one, so a single column changes visibility.
            foreach (Field field in LibraryContentsDataGrid.FieldLayouts[0].Fields)
            {
                if (field.Name == "MatchScore")
                {
                    field.Visibility = showMatchScore ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Like the acquisition grid, the library-contents grid virtualizes cells and reports
        /// records only. Here, though, autogeneration is off at grid level, and there is no group
        /// layout, only a spectrum-item layout and a correlation layout. Every visible cell uses
        /// one plain white style with no indentation.
        /// </summary>
        private void InitLibraryContentsDataGrid()
        {
            LibraryContentsDataGrid.GroupByAreaLocation = GroupByAreaLocation.None;
            LibraryContentsDataGrid.SelectedDataItemsScope = SelectedDataItemsScope.RecordsOnly;
            LibraryContentsDataGrid.AutoFit = true;
            LibraryContentsDataGrid.Theme = "Office2013";
            LibraryContentsDataGrid.CellContainerGenerationMode = CellContainerGenerationMode.Virtualize;
            LibraryContentsDataGrid.FieldSettings.CellClickAction = CellClickAction.EnterEditModeIfAllowed;

            LibraryContentsDataGrid.FieldLayoutSettings.AutoGenerateFields = false;
            LibraryContentsDataGrid.FieldLayoutSettings.ExpansionIndicatorDisplayMode =
                ExpansionIndicatorDisplayMode.CheckOnExpand;
            LibraryContentsDataGrid.FieldLayoutSettings.HeaderPrefixAreaDisplayMode =
                HeaderPrefixAreaDisplayMode.None;
            LibraryContentsDataGrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.Yes;
            LibraryContentsDataGrid.FieldLayoutSettings.AutoFitMode = AutoFitMode.OnlyWithVisibleStarFields;
            Style whiteBackgroundStyle = new Style();
            whiteBackgroundStyle.TargetType = typeof(CellValuePresenter);
            whiteBackgroundStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.White));

            // Visible by default are Name, SerialNum, SourceLibrary, Path and Comment. MatchScore
            // starts collapsed and is switched by UpdateLibraryContentsDataGrid. Name and Comment
            // can be edited through the EnterEditModeIfAllowed click action.
            var spectrumItemFl = new FieldLayout { Key = "SpectrumItemFieldLayout" };

            foreach (var field in new[]
            {
                new Field
                {
                    // MatchScore keeps the '###0.00' format and left alignment while hidden, so
                    // once shown a score of 87.5 reads 87.50.
                    Name = "Name",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "Local",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "IsChecked",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Protected",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "IntTime",
                    Format = "###0.00",
                    Visibility = Visibility.Collapsed,
                },
                new Field
                {
                    Name = "MatchScore",
                    Format = "###0.00",
                    Visibility = Visibility.Collapsed,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle,
                    HorizontalContentAlignment = HorizontalAlignment.Left
                },
                new Field
                {
                    Name = "SerialNum",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "AcquireDateTime",
                    Visibility = Visibility.Collapsed,
                    Format = "d/M/yyyy  -  HH:mm:ss"
                },
                new Field
                {
                    Name = "SourceLibrary",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "Path",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "Comment",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "FirstWavenumber",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Calibrated",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "BatchId",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "LotId",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "CasId",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Parent",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Intensities",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "RefIntensities",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "DisplayIntensities",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "FirmwareVersion",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Correlations",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "AutoInt",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Referencing",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "CalParameters",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Baselined",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "GaussSigma",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "GaussThreshold",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "LaserPwr",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Wavelength",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "LdTemp",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "PcbTemp",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Averages",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "IntensitiesCount",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Bins",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "LastCalDateTime",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Id",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "ResolutionFactor",
                    Visibility = Visibility.Collapsed
                }
            })
                spectrumItemFl.Fields.Add(field);

            // Same columns as the acquisition grid's correlation layout: Name, MatchScore,
            // SourceLibrary, Comment and Path, all read-only. It differs in style only: cells use
            // the shared white style with no indentation margin, and no zero-margin record style
            // is set.
            var correlationsFl = new FieldLayout { Key = "CorrelationsFieldLayout" };

            correlationsFl.Settings.RecordSelectorLocation = RecordSelectorLocation.BelowCellArea;
            correlationsFl.Settings.AutoGenerateFields = false;
            correlationsFl.Settings.SortEvaluationMode = SortEvaluationMode.Manual;
            correlationsFl.FieldSettings.ExpandableFieldRecordExpansionMode =
                ExpandableFieldRecordExpansionMode.ExpandAlways;
            foreach (var field in new[]
            {
                new Field
                {
                    Name = "Name",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "MatchScore",
                    Visibility = Visibility.Visible,
                    Format = "###0.00",
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "SourceLibrary",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "IntTime",
                    Format = "###0.00",
                    Visibility = Visibility.Collapsed,
                },
                new Field
                {
                    Name = "SerialNum",
                    Visibility = Visibility.Collapsed,
                },

                new Field
                {
                    Name = "AcquireDateTime",
                    Visibility = Visibility.Collapsed,
                    Format = "d/M/yyyy  -  HH:mm:ss"
                },
                new Field
                {
                    Name = "Comment",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "FirstWavenumber",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "AutoInt",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Referencing",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Calibrated",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Baselined",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Path",
                    Visibility = Visibility.Visible,
                    Width = FieldLength.Auto,
                    AllowEdit = false,
                    CellValuePresenterStyle = whiteBackgroundStyle
                },
                new Field
                {
                    Name = "Wavelength",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "FirmwareVersion",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Intensities",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Local",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Protected",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "IsChecked",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "Parent",
                    Visibility = Visibility.Collapsed
                },
                new Field
                {
                    Name = "DisplayIntensities",
                    Visibility = Visibility.Collapsed
                }
            })
                correlationsFl.Fields.Add(field);

            // Adding the spectrum-item layout first is what makes FieldLayouts[0] in
            // UpdateLibraryContentsDataGrid refer to it. If the two lines were swapped, that
            // method would switch the correlation layout's MatchScore column instead.
            LibraryContentsDataGrid.FieldLayouts.Add(spectrumItemFl);
            LibraryContentsDataGrid.FieldLayouts.Add(correlationsFl);
        }

        #endregion

        #region Charts

        /// <summary>
        /// Turns on zoom along both axes and a visible crosshair for the acquisition chart, and
        /// disables dropping onto it. The library chart gets the same zoom and crosshair settings
        /// but leaves AllowDrop at its default.
        /// </summary>
        private void InitAcquisitionDataChart()
        {
            AcquisitionDataChart.Chart.VerticalZoomable = true;
            AcquisitionDataChart.Chart.HorizontalZoomable = true;

            AcquisitionDataChart.Chart.CrosshairVisibility = Visibility.Visible;
            AcquisitionDataChart.Chart.AllowDrop = false;

        }

        private void InitLibraryDataChart()
        {
            LibraryDataChart.Chart.VerticalZoomable = true;
            LibraryDataChart.Chart.HorizontalZoomable = true;

            LibraryDataChart.Chart.CrosshairVisibility = Visibility.Visible;
        }

        #endregion

        #region PaneHeaderControl events

        /// <summary>
        /// Restores LibrariesGrid column 1 to the width saved by the last collapse, or to Auto if
        /// no collapse has happened yet. LibrariesGrid must have at least two columns.
        /// </summary>
        private void ExpanderExpanded(object param)
        {
            LibrariesGrid.ColumnDefinitions[1].Width =
                _expanderWidth;
        }

        /// <summary>
        /// Saves column 1's current width into _expanderWidth so that ExpanderExpanded can restore
        /// it; a column the user dragged to 250 units returns to 250 on the next expand. Column 2
        /// is also indexed, so LibrariesGrid must have at least three columns.
        /// </summary>
        private void ExpanderCollapsed(object param)
        {
            _expanderWidth = LibrariesGrid.ColumnDefinitions[1].Width;

            LibrariesGrid.ColumnDefinitions[2].Width = GridLength.Auto;
        }

        #endregion

        #region XandYCoordinates

        /// <summary>
        /// Updates the X and Y readouts for the cursor position on the acquisition chart. Both
        /// readouts are cleared and the method returns when the chart has fewer than two axes or no
        /// series. The axis count is checked before Axes[0] and Axes[1] are read below. A parameter
        /// that is not MouseEventArgs returns without changing the text.
        /// </summary>
        private void XandYCoordinatesAcquisitionChart(object param)
        {
            var series = AcquisitionDataChart.Chart.Series.FirstOrDefault();
            if (AcquisitionDataChart.Chart.Axes.Count < 2)
            {
                XTextBlock.Text = "";
                YTextBlock.Text = "";
                return;
            }

            if (series == null)
            {
                XTextBlock.Text = "";
                YTextBlock.Text = "";
                return;
            }

            if (!(param is System.Windows.Input.MouseEventArgs e)) return;
            // The cursor position is taken relative to the first series, not to the chart control
            // as a whole.
            var p = e.GetPosition(series);

            var xAxis = AcquisitionDataChart.Chart.Axes[0];
            var yAxis = AcquisitionDataChart.Chart.Axes[1];
            // Builds the viewport from the x-axis width and the y-axis height. Combined with the
            // chart's WindowRect, which is the current zoom window, ScalerParams lets
            // GetUnscaledValue turn pixel positions into axis values, so the readouts follow
            // zooming.
            var rect = new Rect(0, 0, xAxis.ActualWidth, yAxis.ActualHeight);
            var scalerParams = new Infragistics.Controls.Charts.ScalerParams(
                AcquisitionDataChart.Chart.WindowRect, rect, false);
            // Rounds both values to two decimals with Math.Round's default round-half-to-even
            // rule; 523.4567 becomes 523.46.
            var xVal = Math.Round(xAxis.GetUnscaledValue(p.X, scalerParams), 2);
            var yVal = Math.Round(yAxis.GetUnscaledValue(p.Y, scalerParams), 2);
            
            // A Y value that is NaN or infinite is shown as 0 instead.
            if (Double.IsPositiveInfinity(yVal) || Double.IsNegativeInfinity(yVal) || Double.IsNaN(yVal) || Double.IsInfinity(yVal))
            {
                yVal = 0;
            }
            
            // The X readout adds AcquisitionDataChart.XAxisMin to the unscaled value: an unscaled
            // 120.5 with XAxisMin 200 shows as 'X: 320.5'. Invariant culture keeps '.' as the
            // decimal separator in every locale.
            var offset = AcquisitionDataChart.XAxisMin;
            XTextBlock.Text = "X: " + (xVal + offset).ToString(System.Globalization.CultureInfo.InvariantCulture);
            YTextBlock.Text = "Y: " + yVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion

        #region ResetZoom

        /// <summary>
        /// Returns the acquisition chart to its unzoomed view after the zooming enabled in
        /// InitAcquisitionDataChart.
        /// </summary>
        private void ResetZoomAcquisitionChart(object param)
        {
            AcquisitionDataChart.Chart.ResetZoom();
        }

        #endregion

        #region CopyToClipboard

        /// <summary>
        /// Renders the chart at 96 DPI, so one device-independent unit becomes one pixel. The int
        /// casts truncate ActualWidth and ActualHeight, so 640.7 by 400.2 gives a 640 by 400
        /// bitmap. Pbgra32 includes an alpha channel, and Clipboard.SetImage puts the bitmap on the
        /// system clipboard.
        /// </summary>
        private void CopyToClipboardAcquisitionChart(object param)
        {
            // Only the inner Chart is checked, so AcquisitionDataChart itself must already be
            // assigned.
            if (AcquisitionDataChart.Chart == null) return;
            var rtb = new RenderTargetBitmap((int) AcquisitionDataChart.Chart.ActualWidth,
                (int) AcquisitionDataChart.Chart.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(AcquisitionDataChart.Chart);
            Clipboard.SetImage(rtb);
        }

        #endregion

        #region Expand

        /// <summary>
        /// Gives the row passed as the parameter an absolute height equal to its MinHeight, so
        /// MinHeight 150 gives a fixed 150-unit row in place of star or Auto sizing. Any parameter
        /// that is not a RowDefinition is ignored.
        /// </summary>
        private void ExpandAcquisitionChart(object param)
        {
            if (!(param is RowDefinition rowDefinition)) return;
            rowDefinition.Height = new GridLength(rowDefinition.MinHeight);
        }

        #endregion

        #region CopyToClipboard

        /// <summary>
        /// Same capture as CopyToClipboardAcquisitionChart, applied to the library chart.
        /// </summary>
        private void CopyToClipboardLibrary(object param)
        {
            if (LibraryDataChart.Chart == null) return;
            var rtb = new RenderTargetBitmap((int) LibraryDataChart.Chart.ActualWidth,
                (int) LibraryDataChart.Chart.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(LibraryDataChart.Chart);
            Clipboard.SetImage(rtb);
        }

        #endregion

        #region Expand

        /// <summary>
        /// Same row resizing as ExpandAcquisitionChart; the caller chooses which RowDefinition to
        /// pass.
        /// </summary>
        private void ExpandLibraryChart(object param)
        {
            if (!(param is RowDefinition rowDefinition)) return;
            rowDefinition.Height = new GridLength(rowDefinition.MinHeight);
        }

        #endregion

        #region ResetZoom

        /// <summary>
        /// Returns the library chart to its unzoomed view.
        /// </summary>
        private void ResetZoomLibraryChart(object param)
        {
            LibraryDataChart.Chart.ResetZoom();
        }

        #endregion

        #region RelayCommands

        /// <summary>
        /// Public so that the view can bind to it; CanTerminalSelectionChanged below is its
        /// can-execute predicate.
        /// </summary>
        public RelayCommand<object> TerminalSelectionChangedCommand { get; set; }

        /// <summary>
        /// True only while the terminal list has a selected item. TerminalListView must already be
        /// assigned, because a null reference here throws NullReferenceException.
        /// </summary>
        private bool CanTerminalSelectionChanged(object o)
        {
            return this.TerminalListView.SelectedItem != null;
        }

        public RelayCommand<object> RightClickCommand { get; set; }

        public RelayCommand<object> RightClickLibraryContentsCommand { get; set; }

        public RelayCommand<object> RightClickDeviceLibraryCommand { get; set; }

        public RelayCommand<object> RightClickLocalLibraryCommand { get; set; }

        public RelayCommand<object> ExpanderExpandedCommand { get; set; }

        public RelayCommand<object> ExpanderCollapsedCommand { get; set; }

        /// <summary>
        /// Its parameter must be MouseEventArgs for the X and Y readouts to update.
        /// </summary>
        public RelayCommand<object> AcquisitionChartMouseMoveCommand { get; set; }

        public RelayCommand<object> ResetZoomAcquisitionChartCommand { get; set; }

        public RelayCommand<object> CopyToClipboardAcquisitionChartCommand { get; set; }

        public RelayCommand<object> ExpandAcquisitionChartCommand { get; set; }

        public RelayCommand<object> CopyToClipboardLibraryChartCommand { get; set; }

        public RelayCommand<object> ExpandLibraryChartCommand { get; set; }

        public RelayCommand<object> ResetZoomLibraryChartCommand { get; set; }

        public RelayCommand<object> ItemNameChangedCommand { get; set; }
        #endregion
    }
}
