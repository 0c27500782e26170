/*
 * Drives the operating-procedure screens. One part is a manager list of stored procedures with
 * sign, withdraw, archive, sync, report, import and export actions; the other is an editor whose
 * bound decorators and values are copied into an OperatingProcedure on save. NewOp, EditOp and the
 * Save As path load or create the current adapter and call UpdateUi, which resets the editor
 * controls and, when editing or saving as, refills them from that procedure. SaveOp and
 * isEditDirty later read the same controls back, so the fields written in UpdateUi and those read
 * in SaveOp and isEditDirty must stay in step. Library and training-set choices come from modal
 * popups that use this instance as their data context and report selections through commands. The
 * list is rebuilt by updateOpGuidItems after each change and on login events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComplianceWpf.ViewModels;
using ComplianceWpf.WpfObjects;
using Controllers;
using MahApps.Metro.Controls;
using MvvmDialogs;
using Torratra.Compliance;
using Torratra.Compliance.Resources;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.Records;
using Torratra.DataTypes.Sample;
using Torratra.DataTypes.VirtualObjects;
using Torratra.Helpers;
using Torratra.ViewModels.Manager;
using WpfComponents;
using WpfComponents.BaseWpfDecorators;
using WpfComponents.SubWindows;
using WpfComponents.UserControls.Libraries;
using WpfComponents.UserControls.OperatingProcedures;
using WpfComponents.WpfStrings;


namespace Torratra.ViewModels
{
    /// <summary>
    /// Holds both the manager-list state and the editor state in one instance. The manager control,
    /// the viewer control and both selection popups all take this object as their data context, so
    /// a property change raised here reaches every one of them.
    /// </summary>
    public class OperatingProceduresViewModel : ViewModelBase
    {
        private readonly IDialogService _dialogService;
        private readonly Window _mainWindow;
        /// <summary>
        /// Holds whichever selection popup was opened last, either the training-set list or the
        /// identification-library list. Each launch replaces it, the add and close commands close
        /// it, and the auto-logout handler closes it if it is still set.
        /// </summary>
        private GenericPopupWindow _samplesWindow;
        private ObservableCollection<OpAdapter> _opGuidItems;
        private readonly MessageWindows _messageWindows;
        private SaveAsOpViewModel _saveAsOpViewModel;
        private OpController _opController;
        /// <summary>
        /// The adapter that the editor, the save path, the sign checks and the sync action work on.
        /// It is set by list selection, right-click, EditOp, SaveAs, SaveAsCurrentOp, SetOpToSync
        /// and the new-procedure branch of UpdateUi, so its meaning depends on which flow ran last.
        /// SaveOp writes into it, and CanSignLevelOne and CanSignLevelTwo read its signature level.
        /// </summary>
        private OpAdapter _currentOp;
        private string _cantSaveMessage;

        /// <summary>
        /// Stores the complement of the confidence shown to the user. The ConfidenceInterval
        /// property exposes one minus this value, so the default 0.05 appears as 0.95. SaveOp
        /// persists this stored complement rounded to two places, and isEditDirty compares against
        /// that rounded value.
        /// </summary>
        private double _confidenceInterval = 0.05;
        /// <summary>
        /// Pearson correlation threshold used for identification. SaveOp rounds it to two places
        /// before storing it, and isEditDirty rounds it the same way before comparing, so 0.853 and
        /// 0.85 count as equal.
        /// </summary>
        private double _thresholdValue = 0.85;
        private WpfCheckBoxWithLabelDecorator _verificationCheckboxDecorator;

        private WpfCheckBoxWithLabelDecorator _identificationCheckboxDecorator;
        private WpfTextDecorator _confidenceIntervalDecorator;
        private WpfTextDecorator _thresholdIntervalDecorator;
        private WpfTextDecorator _trainingSetDecorator;
        private ObservableCollection<LibraryAdapter> _selectedTrainingSet;

        private WpfTextDecorator _identificationSetDecorator;
        private LibraryAdapter _selectedTrainingSpectrum;

        private ObservableCollection<LibraryAdapter> _selectedLibraries;


        /// <summary>
        /// Enables the Add button of the training-set popup. SelectionTrainingSampleChanged sets it
        /// to true only when the popup selection yields a library, so AddSelectedTrainingSample
        /// normally sees a non-null entry.
        /// </summary>
        private bool _trainingAddClearEnabled;

        private ObservableCollection<LibraryAdapter> _selectedIndentificationSpectra;

        private ObservableCollection<LibraryAdapter> _selectedIdentificationToAdd;

        /// <summary>
        /// Enables the Add button of the identification popup. It becomes true when at least one
        /// library is selected, and it is reset when the popup opens and when it is closed without
        /// adding.
        /// </summary>
        private bool _identificationAddClearEnabled;

        /// <summary>
        /// These flags are set when the user replaces or clears the training set or the
        /// identification libraries. isEditDirty treats either flag as a change even when the
        /// threshold and confidence still match the stored values, and UpdateUi clears both on
        /// every reload.
        /// </summary>
        private bool _VerificationSampleChanged;
        private bool _IdentificationSampleChanged;

        private WpfTextDecorator _nameLabel;
        private WpfTextDecorator _prefixLabel;
        private WpfTextDecorator _laserPowerLabel;
        private WpfTextDecorator _integrationTimeLabel;
        private WpfTextDecorator _autoIntegrationCheckboxLabel;
        private WpfTextDecorator _descriptionLabel;
        private WpfTextBoxDecorator _nameBox;
        private WpfTextBoxDecorator _prefixBox;
        private int _laserPower;
        private float _integrationTime;
        private bool _autoIntegrationEnabled;
        private WpfTextBoxDecorator _descriptionBox;
        /// <summary>
        /// True while an existing procedure is open in the editor. It switches CanSaveOp to the
        /// dirty check, makes SaveOp take the update path even though the Guid already exists, and
        /// makes UpdateUi refill the controls from _currentOp.
        /// </summary>
        private bool _editing;
        /// <summary>
        /// True only while SaveAsCurrentOp runs. During that time UpdateUi refills the editor from
        /// the copied procedure even though _editing is false.
        /// </summary>
        private bool _isSaveAsOp;
        /// <summary>
        /// Set on the stored-save path of SaveOp and read by CanCancel. When it is set, CanCancel
        /// skips the unsaved-changes prompt once and then clears it.
        /// </summary>
        private bool _isSaveOperation;
        /// <summary>
        /// Set by EditOp when the loaded procedure's signed state is anything other than unsigned,
        /// and cleared by NewOp. While it is set, CanSaveOp refuses every save and shows the
        /// read-only message.
        /// </summary>
        private bool _readOnly;
        private WpfTextBoxDecorator _barCodeText;
        private WpfCheckBoxWithLabelDecorator _sampleNameFullStringCheckboxDecorator;
        private WpfCheckBoxWithLabelDecorator _sampleNameSubstringCheckboxDecorator;
        /// <summary>
        /// Substring rule for the sample name: a 1-based start position and a character count
        /// within the barcode text. UpdateSampleName uses them for the preview, and SaveOp stores
        /// them in the SubStringMatch.
        /// </summary>
        private int _barcodeSampleStartPosition;
        private int _barcodeSampleStartLength;
        private WpfTextDecorator _barcodeSampleExample;
        private WpfCheckBoxWithLabelDecorator _sampleStringDelimiterCheckboxDecorator;
        private WpfCheckBoxWithLabelDecorator _lotIdSubstringCheckboxDecorator;
        /// <summary>
        /// Substring rule for the lot ID, with the same 1-based meaning as the sample-name pair.
        /// UpdateLotId uses them for the preview, and SaveOp stores them.
        /// </summary>
        private int _lotIdStartPosition;
        private int _lotIdStartLength;
        private WpfTextDecorator _lotIdExample;
        private WpfCheckBoxWithLabelDecorator _lotIdFullStringCheckboxDecorator;
        private WpfCheckBoxWithLabelDecorator _lotIdDelimiterCheckboxDecorator;
        /// <summary>
        /// 1-based index of the delimited field to take from the barcode, for the sample name and
        /// the lot ID respectively. A value of 1 picks the text before the first delimiter.
        /// </summary>
        private int _barcodeSampleDelimiterCount;
        private int _lotIdDelimiterCount;
        private WpfTextBoxDecorator _barcodeSampleDelimiter;
        private WpfTextBoxDecorator _lotIdDelimiter;
        private int _averages;
        private WpfTextDecorator _averagesLabel;
        private WpfTextDecorator _smartTipLabel;
        private ObservableCollection<SmartTipInfo> _smartTipAvailableList;
        private SmartTipInfo _smartTipSelected;
        private bool _nameEditEnabled;
        private int _selectedTab;


        /// <summary>
        /// Libraries highlighted in the selected-libraries list so they can be removed.
        /// SelectedLibrariesChanged fills it and RemoveSelectedLibraries consumes it. It is
        /// separate from SelectedIndentificationSpectra, which holds the libraries the procedure
        /// will actually use.
        /// </summary>
        public ObservableCollection<LibraryAdapter> SelectedLibraries
        {
            get { return _selectedLibraries; }
            set
            {
                _selectedLibraries = value;
                OnPropertyChanged("SelectedLibraries");
            }
        }
        /// <summary>
        /// The identification libraries of the procedure being edited. SaveOp turns each entry into
        /// a GuidVersion, and CanSaveOp requires at least one entry when identification is checked.
        /// UpdateUi rebuilds the collection from the stored procedure and inserts placeholders for
        /// libraries it cannot find.
        /// </summary>
        public ObservableCollection<LibraryAdapter> SelectedIndentificationSpectra
        {
            get { return _selectedIndentificationSpectra; }
            set
            {
                _selectedIndentificationSpectra = value;
                OnPropertyChanged("SelectedIndentificationSpectra");
            }
        }


        /// <summary>
        /// Each read fetches the controller from the ComplianceController singleton and also stores
        /// it in _opController. Signing, withdrawing, archiving and syncing use that field
        /// directly, so they depend on this property having been read earlier, for example by
        /// updateOpGuidItems.
        /// </summary>
        private OpController OpController
        {
            get { return _opController = ComplianceController.Singleton().OpController; }
        }
        private List<OpAdapter> _selectedOperatingProcedures;
        /// <summary>
        /// Builds the controls and decorators first, then the commands, then an empty selection
        /// list, and finally subscribes to the login and auto-logout events. The selection list has
        /// to exist before the right-click handler runs, because that handler clears and adds to it
        /// without a null check.
        /// </summary>
        public OperatingProceduresViewModel(Window mainWindow, MessageWindows messageWindows,
            IDialogService dialogService)
        {
            _mainWindow = mainWindow;
            _messageWindows = messageWindows;
            _dialogService = dialogService;
            InitUi();
            InitRelayCommands();
            this.SelectedOperatingProcedures = new List<OpAdapter>();
            UserLoginListener(ComplianceController.Singleton().UsersController.LoginEvent);
            AutoLogoutListener(ComplianceController.Singleton().UsersController.AutoLogoutEvent);
        }

        //Commands for Buttons and other stuff
        #region Commands

        //Commands to change listboxes

        public RelayCommand<object> SelectedLibrariesToRemoveChangedCommand { get; set; }
        public RelayCommand<object> SelectTrainingSetCommand { get; set; }
        public RelayCommand<object> WithdrawSignaturesCommand { get; set; }
        public RelayCommand<object> ViewSignaturesCommand { get; set; }
        public RelayCommand<object> SaveAsCommand { get; set; }
        public RelayCommand<object> SignOp1Command { get; set; }
        public RelayCommand<object> SignOp2Command { get; set; }
        public RelayCommand<object> ArchiveOpCommand { get; set; }
        public RelayCommand<object> SaveCurrentOpCommand { get; set; }

        /// <summary>
        /// Can-execute check for the save command. It first refreshes the sample-name and lot-ID
        /// previews. While editing, something must differ from the loaded procedure; otherwise a
        /// non-empty name is required. Later checks overwrite CantSaveMessage, so when both
        /// identification and verification are checked but empty, the verification message is
        /// shown. Example: a new procedure named "A" with verification checked and no training set
        /// returns false with the verification message.
        /// </summary>
        private bool CanSaveOp(object o)
        {
            bool validName = false;
            // Refreshing here keeps the example texts in step with edits to the barcode text,
            // because this class has no setter hook on BarCodeText that would recompute them.
            UpdateLotId();
            UpdateSampleName();
            if (_editing)
            {
                // In edit mode a valid name is not enough. isEditDirty must find a difference,
                // otherwise the no-changes message is shown and the command stays disabled.
                validName = isEditDirty();
                CantSaveMessage = validName ? null : OPStrings.NoChanges;
            }
            else
            {
                validName = !NameBox.Text.IsNullOrEmpty();
                CantSaveMessage = validName ? null : OPStrings.OpNeedsName;
            }
            if (IdentificationCheckboxDecorator.CheckBoxDecorator.IsChecked && SelectedIndentificationSpectra.Count <= 0)
            {
                CantSaveMessage = OPStrings.IdentificationRequiresLibrary;
                validName = false;
            }
            if (VerificationCheckboxDecorator.CheckBoxDecorator.IsChecked && SelectedTrainingSet.Count <= 0)
            {
                CantSaveMessage = OPStrings.VerificationRequiresTrainingSet;
                validName = false;
            }
            // Read-only takes precedence over every earlier message, and the return value is also
            // false whenever _readOnly is set, whatever the other checks found.
            CantSaveMessage = _readOnly ? OPStrings.ReadOnly : CantSaveMessage;
            return (validName && !_readOnly);
        }
        public RelayCommand<object> ResetAcquisitionDefaultsCommand { get; set; }
        public RelayCommand<object> LoadCustomSpectralSubtractionCommand { get; set; }
        public RelayCommand<object> SavePearsonModelCommand { get; set; }
        public RelayCommand<object> NewOpCommand { get; set; }
        public RelayCommand<object> EditOpCommand { get; set; }
        public RelayCommand<object> CancelOpEditCommand { get; set; }
        public RelayCommand<object> SetOpToSyncCommand { get; set; }

        public RelayCommand<object> LaunchTrainingSampleSelectionCommand { get; set; }
        public RelayCommand<object> LaunchIndentificationSamplesSelectionCommand { get; set; }
        public RelayCommand<object> SelectedIdentificationChangedCommand { get; set; }
        public RelayCommand<object> AddSelectedIdentificationCommand { get; set; }
        public RelayCommand<object> AddSelectedSamplesCommand { get; set; }
        public RelayCommand<object> WindowClosedCommand { get; set; }
        public RelayCommand<object> SelectedSamplesChangedCommand { get; set; }
        public RelayCommand<object> SelectedOperatingProceduresChangedCommand { get; set; }
        public RelayCommand<object> SelectedRightClickChangedCommand { get; set; }
        public RelayCommand<object> RemoveSelectedLibrariesCommand { get; set; }
        public RelayCommand<object> RemoveSelectedTrainingSetCommand { get; set; }
        public RelayCommand<object> ImportOperatingProcedure { get; set; }
        public RelayCommand<object> ExportOperatingProcedure { get; set; }
        public RelayCommand<object> GenerateReportCommand { get; set; }

        /// <summary>
        /// Returns true when the manager list holds at least one selected procedure.
        /// </summary>
        private bool OpSelected(object o)
        {
            return SelectedOperatingProcedures.Count > 0;
        }

        #endregion
        #region Uc/User Controls
        public UserControl OpManagerUc { get; set; }
        public UserControl OpViewerUc { get; set; }
        #endregion

        #region ListBox/ListView Properties
        /// <summary>
        /// The setter raises no change notification. The EditOpEnabled and ArchiveEnabled states
        /// are refreshed explicitly through UpDateOPManagerButtonEnabled instead.
        /// </summary>
        public List<OpAdapter> SelectedOperatingProcedures
        {
            get { return _selectedOperatingProcedures; }
            set
            {
                _selectedOperatingProcedures = value;
            }
        }

        public ObservableCollection<OpAdapter> OpGuidItems
        {
            get
            {
                return _opGuidItems;
            }
            set
            {
                _opGuidItems = value;
                OnPropertyChanged("OpGuidItems");
            }
        }
        #endregion

        #region OperatingProcedure ComplianceMetadata
        /// <summary>
        /// Explains why the save command is disabled. Only CanSaveOp writes it, and it is null
        /// while saving is allowed.
        /// </summary>
        public string CantSaveMessage
        {
            get { return _cantSaveMessage; }
            set
            {
                _cantSaveMessage = value;
                OnPropertyChanged("CantSaveMessage");
            }
        }
        #endregion

        #region Checkboxes

        public bool IdentificationAddClearEnabled
        {
            get { return _identificationAddClearEnabled; }
            set
            {
                _identificationAddClearEnabled = value;
                OnPropertyChanged("IdentificationAddClearEnabled");
            }
        }

        public bool TrainingAddClearEnabled
        {
            get { return _trainingAddClearEnabled; }
            set
            {
                _trainingAddClearEnabled = value;
                OnPropertyChanged("TrainingAddClearEnabled");
            }
        }
        public WpfCheckBoxWithLabelDecorator VerificationCheckboxDecorator
        {
            get { return _verificationCheckboxDecorator; }
            set
            {
                _verificationCheckboxDecorator = value;
                OnPropertyChanged("VerificationCheckboxDecorator");
            }
        }

        public WpfCheckBoxWithLabelDecorator IdentificationCheckboxDecorator
        {
            get { return _identificationCheckboxDecorator; }
            set
            {
                _identificationCheckboxDecorator = value;
                OnPropertyChanged("IdentificationCheckboxDecorator");
            }
        }
        #endregion

        #region Verification

        public WpfTextDecorator ConfidenceIntervalDecorator
        {
            get { return _confidenceIntervalDecorator; }
            set
            {
                _confidenceIntervalDecorator = value;
                OnPropertyChanged("ConfidenceIntervalDecorator");
            }
        }

        public WpfTextDecorator ThresholdIntervalDecorator
        {
            get { return _thresholdIntervalDecorator; }
            set
            {
                _thresholdIntervalDecorator = value;
                OnPropertyChanged("ThresholdIntervalDecorator");
            }
        }

        public WpfTextDecorator TrainingSetDecorator
        {
            get { return _trainingSetDecorator; }
            set
            {
                _trainingSetDecorator = value;
                OnPropertyChanged("TrainingSetDecorator");
            }
        }

        public WpfTextDecorator IdentificationSetDecorator
        {
            get { return _identificationSetDecorator; }
            set
            {
                _identificationSetDecorator = value;
                OnPropertyChanged("IdentificationSetDecorator");
            }
        }


        /// <summary>
        /// The training set chosen for verification. SaveOp reads only its first entry, and
        /// AddSelectedTrainingSample and UpdateUi put at most one entry in it.
        /// </summary>
        public ObservableCollection<LibraryAdapter> SelectedTrainingSet
        {
            get { return _selectedTrainingSet; }
            set
            {
                _selectedTrainingSet = value;
                OnPropertyChanged("SelectedTrainingSet");
            }
        }

        /// <summary>
        /// Points at TrainingSetsAvailableList while the training popup is open, because the shared
        /// library list control binds to this name.
        /// </summary>
        public ObservableCollection<LibraryAdapter> SamplesAvailableList { get; set; }

        private ObservableCollection<LibraryAdapter> _trainingSetsAvailableList;

        private ObservableCollection<LibraryAdapter> _identificationSetsAvailableList;

        public ObservableCollection<LibraryAdapter> TrainingSetsAvailableList
        {
            get { return _trainingSetsAvailableList; }
            set
            {
                _trainingSetsAvailableList = value;
                OnPropertyChanged("TrainingSetsAvailableList");
            }
        }

        public ObservableCollection<LibraryAdapter> IdentificationSetsAvailableList
        {
            get { return _identificationSetsAvailableList; }
            set
            {
                _identificationSetsAvailableList = value;
                OnPropertyChanged("IdentificationSetsAvailableList");
            }
        }

        private ObservableCollection<LibraryAdapter> _availableAndStandardIdentList;


        /// <summary>
        /// Identification choices shown in the popup: the stored identification sets plus the fixed
        /// entries appended by AddLicensedLibraries. It is rebuilt before each append so that the
        /// fixed entries appear only once.
        /// </summary>
        public ObservableCollection<LibraryAdapter> AvailableAndStandardIdentList
        {
            get { return _availableAndStandardIdentList; }
            set
            {
                _availableAndStandardIdentList = value;
                OnPropertyChanged("AvailableAndStandardIdentList");
            }
        }



        /// <summary>
        /// Converts between the confidence shown to the user and the stored complement. Example:
        /// setting 0.95 stores 0.05 (up to double rounding). SaveOp writes Math.Round(0.05, 2) =
        /// 0.05, and UpdateUi reads it back as 1.0 - 0.05 = 0.95.
        /// </summary>
        public double ConfidenceInterval
        {
            get { return 1.0 - _confidenceInterval; }
            set
            {
                _confidenceInterval = 1.0 - value;
                OnPropertyChanged("ConfidenceInterval");
            }
        }

        public double ThresholdValue
        {
            get { return _thresholdValue; }
            set
            {
                _thresholdValue = value;
                OnPropertyChanged("ThresholdValue");
            }
        }

        /// <summary>
        /// Passed in inverted form to the controller's import and export calls.
        /// </summary>
        public bool EngineeringMode { get; set; }

        #endregion

        #region Op Decorators

        public WpfTextDecorator NameLabel
        {
            get { return _nameLabel; }
            set
            {
                _nameLabel = value;
                OnPropertyChanged("NameLabel");
            }
        }

        public WpfTextDecorator PrefixLabel
        {
            get { return _prefixLabel; }
            set
            {
                _prefixLabel = value;
                OnPropertyChanged("PrefixLabel");
            }
        }

        /// <summary>
        /// Read-only details of the current procedure. UpdateUi fills the box decorators with its
        /// version, its Guid and its last-modified time.
        /// </summary>
        public WpfTextDecorator CurrentOpVersionLabel { get; private set; }
        public WpfTextDecorator CurrentOpVersionBox { get; private set; }
        public WpfTextDecorator CurrentOpLastModifiedLabel { get; private set; }
        public WpfTextDecorator CurrentOpLastModifiedBox { get; private set; }
        public WpfTextDecorator CurrentOpGuidLabel { get; private set; }
        public WpfTextDecorator CurrentOpGuidBox { get; private set; }

        public WpfTextDecorator LaserPowerLabel
        {
            get { return _laserPowerLabel; }
            set
            {
                _laserPowerLabel = value;
                OnPropertyChanged("LaserPowerLabel");
            }
        }

        public WpfTextDecorator IntegrationTimeLabel
        {
            get { return _integrationTimeLabel; }
            set
            {
                _integrationTimeLabel = value;
                OnPropertyChanged("IntegrationTimeLabel");
            }
        }

        public WpfTextDecorator AutoIntegrationCheckboxLabel
        {
            get { return _autoIntegrationCheckboxLabel; }
            set
            {
                _autoIntegrationCheckboxLabel = value;
                OnPropertyChanged("AutoIntegrationCheckboxLabel");
            }
        }

        public WpfTextDecorator DescriptionLabel
        {
            get { return _descriptionLabel; }
            set
            {
                _descriptionLabel = value;
                OnPropertyChanged("DescriptionLabel");
            }
        }

        public WpfTextBoxDecorator NameBox
        {
            get { return _nameBox; }
            set
            {
                _nameBox = value;
                OnPropertyChanged("NameBox");
            }
        }

        public WpfTextBoxDecorator PrefixBox
        {
            get { return _prefixBox; }
            set
            {
                _prefixBox = value;
                OnPropertyChanged("PrefixBox");
            }
        }

        public int LaserPower
        {
            get { return _laserPower; }
            set
            {
                _laserPower = value;
                OnPropertyChanged("LaserPower");
            }
        }

        public float IntegrationTime
        {
            get { return _integrationTime; }
            set
            {
                _integrationTime = value;
                OnPropertyChanged("IntegrationTime");
            }
        }

        public bool AutoIntegrationEnabled
        {
            get { return _autoIntegrationEnabled; }
            set
            {
                _autoIntegrationEnabled = value;
                OnPropertyChanged("AutoIntegrationEnabled");
            }
        }

        public WpfTextBoxDecorator DescriptionBox
        {
            get { return _descriptionBox; }
            set
            {
                _descriptionBox = value;
                OnPropertyChanged("DescriptionBox");
            }
        }

        public WpfTextBoxDecorator BarCodeText
        {
            get { return _barCodeText; }
            set
            {
                _barCodeText = value;
                OnPropertyChanged("BarCodeText");
            }
        }

        public WpfCheckBoxWithLabelDecorator SampleNameFullStringCheckboxDecorator
        {
            get { return _sampleNameFullStringCheckboxDecorator; }
            set
            {
                _sampleNameFullStringCheckboxDecorator = value;
                OnPropertyChanged("SampleNameFullStringCheckboxDecorator");
            }
        }

        public WpfCheckBoxWithLabelDecorator SampleNameSubstringCheckboxDecorator
        {
            get { return _sampleNameSubstringCheckboxDecorator; }
            set
            {
                _sampleNameSubstringCheckboxDecorator = value;
                OnPropertyChanged("SampleNameSubstringCheckboxDecorator");
            }
        }

        /// <summary>
        /// Each change recomputes the sample-name preview so the example text follows the input at
        /// once. The position and length only affect the preview when the substring box is checked.
        /// </summary>
        public int BarcodeSampleStartPosition
        {
            get { return _barcodeSampleStartPosition; }
            set
            {
                _barcodeSampleStartPosition = value;
                OnPropertyChanged("BarcodeSampleStartPosition");
                UpdateSampleName();
            }
        }

        public int BarcodeSampleStartLength
        {
            get { return _barcodeSampleStartLength; }
            set
            {
                _barcodeSampleStartLength = value;
                OnPropertyChanged("BarcodeSampleStartLength");
                UpdateSampleName();
            }
        }

        public WpfTextDecorator BarcodeSampleExample
        {
            get { return _barcodeSampleExample; }
            set
            {
                _barcodeSampleExample = value;
                OnPropertyChanged("BarcodeSampleExample");
            }
        }

        public WpfCheckBoxWithLabelDecorator SampleStringDelimiterCheckboxDecorator
        {
            get { return _sampleStringDelimiterCheckboxDecorator; }
            set
            {
                _sampleStringDelimiterCheckboxDecorator = value;
                OnPropertyChanged("SampleStringDelimiterCheckboxDecorator");
            }
        }

        public WpfTextBoxDecorator BarcodeSampleDelimiter
        {
            get { return _barcodeSampleDelimiter; }
            set
            {
                _barcodeSampleDelimiter = value;
                OnPropertyChanged("BarcodeSampleDelimiter");
            }
        }

        public WpfCheckBoxWithLabelDecorator LotIdFullStringCheckboxDecorator
        {
            get { return _lotIdFullStringCheckboxDecorator; }
            set
            {
                _lotIdFullStringCheckboxDecorator = value;
                OnPropertyChanged("LotIdFullStringCheckboxDecorator");
            }
        }

        public WpfCheckBoxWithLabelDecorator LotIdSubstringCheckboxDecorator
        {
            get { return _lotIdSubstringCheckboxDecorator; }
            set
            {
                _lotIdSubstringCheckboxDecorator = value;
                OnPropertyChanged("LotIdSubstringCheckboxDecorator");
            }
        }

        /// <summary>
        /// Each change recomputes the lot-ID preview. The position and length only matter when the
        /// lot-ID substring box is checked.
        /// </summary>
        public int LotIdStartPosition
        {
            get { return _lotIdStartPosition; }
            set
            {
                _lotIdStartPosition = value;
                OnPropertyChanged("LotIdStartPosition");
                UpdateLotId();
            }
        }

        public int LotIdStartLength
        {
            get { return _lotIdStartLength; }
            set
            {
                _lotIdStartLength = value;
                OnPropertyChanged("LotIdStartLength");
                UpdateLotId();
            }
        }

        public WpfTextDecorator LotIdExample
        {
            get { return _lotIdExample; }
            set
            {
                _lotIdExample = value;
                OnPropertyChanged("LotIdExample");
            }
        }

        public WpfCheckBoxWithLabelDecorator LotIdDelimiterCheckboxDecorator
        {
            get { return _lotIdDelimiterCheckboxDecorator; }
            set
            {
                _lotIdDelimiterCheckboxDecorator = value;
                OnPropertyChanged("LotIdDelimiterCheckboxDecorator");
            }
        }

        public WpfTextBoxDecorator LotIdDelimiter
        {
            get { return _lotIdDelimiter; }
            set
            {
                _lotIdDelimiter = value;
                OnPropertyChanged("LotIdDelimiter");
            }
        }

        /// <summary>
        /// Recomputes the sample-name preview. The count only matters in delimiter mode, where it
        /// selects the 1-based field.
        /// </summary>
        public int BarcodeSampleDelimiterCount
        {
            get { return _barcodeSampleDelimiterCount; }
            set
            {
                _barcodeSampleDelimiterCount = value;
                OnPropertyChanged("BarcodeSampleDelimiterCount");
                UpdateSampleName();
            }
        }

        /// <summary>
        /// Recomputes the lot-ID preview. The count only matters in lot-ID delimiter mode.
        /// </summary>
        public int LotIdDelimiterCount
        {
            get { return _lotIdDelimiterCount; }
            set
            {
                _lotIdDelimiterCount = value;
                OnPropertyChanged("LotIdDelimiterCount");
                UpdateLotId();
            }
        }

        #endregion

        #region New Op View Model

        /// <summary>
        /// Creates the two hosted controls bound to this instance and every decorator with its
        /// default. Order matters here. The barcode checkbox decorators and BarCodeText are created
        /// before the position, length and count setters run, because those setters call
        /// UpdateSampleName or UpdateLotId, which read them. ResetAcquisitionDefaults runs last
        /// because it writes into NameBox, PrefixBox and DescriptionBox and reads the smart-tip
        /// list.
        /// </summary>
        private void InitUi()
        {
            this.OpManagerUc = new OperatingProcedureManagerUc { DataContext = this };
            this.OpViewerUc = new OperatingProcedureViewerUc { DataContext = this };

            // Written to the field directly, so the confidence shown starts at 0.95 without a
            // change notification.
            _confidenceInterval = .05;
            ThresholdValue = 0.85;

            AutoIntegrationCheckboxLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ViewModelStrings.AUTO_INTEGRATION
            };
            AutoIntegrationEnabled = false;
            IntegrationTimeLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ViewModelStrings.INTEGRATION_TIME
            };
            IntegrationTime = 0.2f;
            LaserPowerLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ViewModelStrings.LASER_POWER_LEVEL
            };
            LaserPower = 5;
            AveragesLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ViewModelStrings.AVERAGES
            };
            Averages = 1;
            SmartTipLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ViewModelStrings.SMART_TIP
            };
            SmartTipAvailableList = new ObservableCollection<SmartTipInfo>();
            // The None entry goes in first and also becomes the initial selection.
            // ResetAcquisitionDefaults, UpdateUi and the tip-code fallback all rely on index 0
            // being this entry.
            SmartTipSelected = new SmartTipInfo(AttachmentTipTypes.None);
            SmartTipAvailableList.Add(SmartTipSelected);
            SmartTipAvailableList.Add(new SmartTipInfo(AttachmentTipTypes.TipOne));
            SmartTipAvailableList.Add(new SmartTipInfo(AttachmentTipTypes.TipTwo));
            SmartTipAvailableList.Add(new SmartTipInfo(AttachmentTipTypes.SolidTipOne));
            SmartTipAvailableList.Add(new SmartTipInfo(AttachmentTipTypes.SolidTipTwo));

            PrefixLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ViewModelStrings.DEFAULT_SAMPLE_NAME
            };
            PrefixBox = new WpfTextBoxDecorator();
            VerificationCheckboxDecorator = new WpfCheckBoxWithLabelDecorator
            { TextDecorator = { Text = ViewModelStrings.VERIFICATION, FontWeight = FontWeights.SemiBold } };
            IdentificationCheckboxDecorator = new WpfCheckBoxWithLabelDecorator
            { TextDecorator = { Text = ViewModelStrings.IDENTIFICATION, FontWeight = FontWeights.SemiBold } };
            NameLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ViewModelStrings.OP_NAME
            };
            NameBox = new WpfTextBoxDecorator
            {
                ValidateTextFunc = Rules.ValidateGenericName,
                ValidateTextMessage = ComplianceWpfStrings.InvalidEntry
            };
            DescriptionLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ViewModelStrings.DESCRIPTION
            };
            DescriptionBox = new WpfTextBoxDecorator
            {
                ValidateTextFunc = Rules.ValidateGenericName,
                ValidateTextMessage = ComplianceWpfStrings.InvalidEntry
            };
            CurrentOpVersionLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = OPStrings.Version
            };
            CurrentOpVersionBox = new WpfTextDecorator();
            CurrentOpLastModifiedLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = OPStrings.LastModified
            };
            CurrentOpLastModifiedBox = new WpfTextDecorator();
            CurrentOpGuidLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = OPStrings.Guid
            };
            CurrentOpGuidBox = new WpfTextDecorator();
            ConfidenceIntervalDecorator = new WpfTextDecorator
            {
                Text = ViewModelStrings.CONFIDENCE_INTERVAL,
                FontWeight = FontWeights.SemiBold
            };
            TrainingSetDecorator = new WpfTextDecorator
            {
                Text = ViewModelStrings.SELECTED_TRAINING_SET,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.DarkGray
            };
            _selectedTrainingSet = new ObservableCollection<LibraryAdapter>();
            ThresholdIntervalDecorator = new WpfTextDecorator
            {
                Text = ViewModelStrings.PEARSON_CORRELATION,
                FontWeight = FontWeights.SemiBold
            };
            IdentificationSetDecorator = new WpfTextDecorator
            {
                Text = ViewModelStrings.SELECTED_LIBRARIES,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.DarkGray
            };
            BarCodeText = new WpfTextBoxDecorator();

            // The OnChecked callbacks make the three parsing modes of a field exclusive. Checking
            // full string, substring or delimiter clears the other two for the sample name, and
            // the lot-ID decorators below do the same.
            SampleNameFullStringCheckboxDecorator = new WpfCheckBoxWithLabelDecorator
            {
                TextDecorator = { Text = ViewModelStrings.FullString, FontWeight = FontWeights.SemiBold },
                CheckBoxDecorator = { OnChecked = SampleNameFullOnChecked }
            };

            SampleNameSubstringCheckboxDecorator = new WpfCheckBoxWithLabelDecorator
            {
                TextDecorator = { Text = ViewModelStrings.Substring, FontWeight = FontWeights.SemiBold },
                CheckBoxDecorator = { OnChecked = SampleNameSubOnChecked }
            };

            SampleStringDelimiterCheckboxDecorator = new WpfCheckBoxWithLabelDecorator
            {
                TextDecorator = { Text = ViewModelStrings.Delimiter, FontWeight = FontWeights.SemiBold },
                CheckBoxDecorator = { OnChecked = SampleNameDelimiterOnChecked }
            };

            LotIdFullStringCheckboxDecorator = new WpfCheckBoxWithLabelDecorator
            {
                TextDecorator = { Text = ViewModelStrings.FullString, FontWeight = FontWeights.SemiBold },
                CheckBoxDecorator = { OnChecked = LotIdFullOnChecked }
            };

            LotIdSubstringCheckboxDecorator = new WpfCheckBoxWithLabelDecorator
            {
                TextDecorator = { Text = ViewModelStrings.Substring, FontWeight = FontWeights.SemiBold },
                CheckBoxDecorator = { OnChecked = LotIdSubOnChecked }
            };

            LotIdDelimiterCheckboxDecorator = new WpfCheckBoxWithLabelDecorator
            {
                TextDecorator = { Text = ViewModelStrings.Delimiter, FontWeight = FontWeights.SemiBold },
                CheckBoxDecorator = { OnChecked = LotIdDelimiterOnChecked }
            };

            // These run after the checkbox decorators and BarCodeText exist, because each setter
            // recomputes a preview from them.
            BarcodeSampleStartPosition = 1;
            BarcodeSampleStartLength = 5;

            BarcodeSampleExample = new WpfTextDecorator { Text = ViewModelStrings.ExSampleName, FontWeight = FontWeights.SemiBold };

            BarcodeSampleDelimiter = new WpfTextBoxDecorator { FontWeight = FontWeights.SemiBold };

            BarcodeSampleDelimiterCount = 1;

            LotIdStartPosition = 1;

            LotIdStartLength = 5;

            LotIdExample = new WpfTextDecorator
            {
                Text = ViewModelStrings.ExLotId,
                FontWeight = FontWeights.SemiBold
            };

            LotIdDelimiter = new WpfTextBoxDecorator { FontWeight = FontWeights.SemiBold };

            LotIdDelimiterCount = 1;
            
            // Applies the acquisition defaults and clears the prefix and description through the
            // same routine that the reset button uses.
            this.ResetAcquisitionDefaults(new object());
        }

        /// <summary>
        /// Wires the fixed commands. SaveCurrentOpCommand is not created here: NewOp and EditOp
        /// create it with CanSaveOp as its guard, and it is set to null after a stored save or a
        /// cancel. The popup commands are created each time a popup opens.
        /// </summary>
        private void InitRelayCommands()
        {
            SelectTrainingSetCommand = new RelayCommand<object>(SelectTrainingSet);
            ArchiveOpCommand = new RelayCommand<object>(ArchiveOp);
            NewOpCommand = new RelayCommand<object>(NewOp);
            EditOpCommand = new RelayCommand<object>(EditOp);
            CancelOpEditCommand = new RelayCommand<object>(CancelOpEdit);
            SignOp1Command = new RelayCommand<object>(SignLevelOne);
            SignOp2Command = new RelayCommand<object>(SignLevelTwo);
            SaveAsCommand = new RelayCommand<object>(SaveAs);
            ViewSignaturesCommand = new RelayCommand<object>(ViewSignatures);
            WithdrawSignaturesCommand = new RelayCommand<object>(WithdrawSignatures);
            SetOpToSyncCommand = new RelayCommand<object>(SetOpToSync);
            LaunchIndentificationSamplesSelectionCommand = new RelayCommand<object>(LaunchIdentificationSamplesListWindow);
            LaunchTrainingSampleSelectionCommand = new RelayCommand<object>(LaunchTrainingSampleListWindow);
            ResetAcquisitionDefaultsCommand = new RelayCommand<object>(ResetAcquisitionDefaults);
            SelectedLibrariesToRemoveChangedCommand = new RelayCommand<object>(SelectedLibrariesChanged);
            RemoveSelectedLibrariesCommand = new RelayCommand<object>(RemoveSelectedLibraries);
            RemoveSelectedTrainingSetCommand = new RelayCommand<object>(RemoveSelectedTrainingSet);
            ImportOperatingProcedure = new RelayCommand<object>(Import);
            ExportOperatingProcedure = new RelayCommand<object>(Export);
            SelectedOperatingProceduresChangedCommand = new RelayCommand<object>(SelectedOperatingProceduresChanged);
            SelectedRightClickChangedCommand = new RelayCommand<object>(SelectedRightClickChanged);
            GenerateReportCommand = new RelayCommand<object>(GenerateReport);
        }

        #endregion

        #region OpListBox

        /// <summary>
        /// Replaces the selection with the adapters converted from the list's selected items, and
        /// the first one becomes _currentOp. An empty selection leaves _currentOp at its previous
        /// value and only refreshes the button states.
        /// </summary>
        private void SelectedOperatingProceduresChanged(object param)
        {
            _selectedOperatingProcedures = ConvertViewItems.SelectedOpAdaptersConverter(param);
            if (_selectedOperatingProcedures.Any())
            {
                _currentOp = _selectedOperatingProcedures.First();
            }
            UpDateOPManagerButtonEnabled();
        }
        /// <summary>
        /// Clears the selection list in place and refills it with only the clicked row, so archive,
        /// export and the enabled states act on that row. A parameter that is not an adapter leaves
        /// _currentOp null and the selection empty, which disables both sign options.
        /// </summary>
        private void SelectedRightClickChanged(object param)
        {
            _currentOp = param as OpAdapter;
            _selectedOperatingProcedures.Clear();
            if (_currentOp != null)
            {
                _selectedOperatingProcedures.Add(_currentOp);
            }
            UpDateOPManagerButtonEnabled();
            OnNamedPropertyChanged("CanSignLevelOne");
            OnNamedPropertyChanged("CanSignLevelTwo");
        }

        #endregion

        #region Verification
        /// <summary>
        /// Replaces the training set with an empty collection and marks the verification sample as
        /// changed, so the edit counts as dirty. CanSaveOp then blocks saving while verification
        /// stays checked.
        /// </summary>
        private void RemoveSelectedTrainingSet(object obj)
        {
            _VerificationSampleChanged = true;
            SelectedTrainingSet = new ObservableCollection<LibraryAdapter>();
        }

        /// <summary>
        /// Removes each highlighted library from the identification libraries and marks them as
        /// changed so isEditDirty reports the edit. Nothing happens while no highlight has been
        /// reported yet.
        /// </summary>
        private void RemoveSelectedLibraries(object obj)
        {
            if (SelectedLibraries != null)
            {
                _IdentificationSampleChanged = true;
                foreach (LibraryAdapter library in SelectedLibraries)
                {
                    SelectedIndentificationSpectra.Remove(library);
                }
            }
        }

        /// <summary>
        /// Copies the list control's selected items into a new collection. The parameter must be an
        /// IList whose items are LibraryAdapter, because the foreach casts each one; a null
        /// parameter keeps the previous highlight.
        /// </summary>
        private void SelectedLibrariesChanged(object obj)
        {
            if (obj != null)
            {
                var temp = (IList)obj;
                SelectedLibraries = new ObservableCollection<LibraryAdapter>();
                foreach (LibraryAdapter Library in temp)
                {
                    SelectedLibraries.Add(Library);
                }
            }
        }
        #endregion

        #region New Op
        /// <summary>
        /// Restores the acquisition defaults: laser power 5, integration time 0.2, averages 1,
        /// auto-integration off and the None tip. The name is cleared only while name editing is
        /// enabled, so resetting while editing an existing procedure keeps its fixed name.
        /// </summary>
        private void ResetAcquisitionDefaults(object obj)
        {
            this.NameBox.Watermark = ViewModelStrings.DEFAULT_OP_NAME;
            if (this.NameEditEnabled) this.NameBox.Text = "";
            this.PrefixBox.Text = "";
            this.LaserPower = 5;
            this.IntegrationTime = 0.2f;
            this.Averages = 1;
            this.AutoIntegrationEnabled = false;
            this.DescriptionBox.Text = string.Empty;
            this.SmartTipSelected = SmartTipAvailableList[0];
        }

        /// <summary>
        /// Only shows a prompt telling the user to select a training set; no selection state
        /// changes.
        /// </summary>
        private void SelectTrainingSet(object obj)
        {
            _messageWindows.CymenexMessageOkay(ViewModelStrings.SELECT_TRAINING_SET, "", "");
        }
        #endregion
        #region Buttons

        /// <summary>
        /// Opens the signature dialog at level 0 for the procedure passed in. On confirmation, the
        /// entered user name, reason, comment and secure password go to the controller along with
        /// the procedure's Guid and version. The list is reloaded whether or not the dialog was
        /// confirmed.
        /// </summary>
        private void WithdrawSignatures(object param)
        {
            if (param is OpAdapter operatingProcedure)
            {
                var window = new SignatureWindow(0)
                {
                    Height = 330,
                    Width = 220,
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                if (window.ShowSignatureWindow())
                {
                    var vm = (SignatureViewModel)window.DataContext;
                    _opController.WithdrawSignatures(vm.UserNameDecorator.Text,
                        vm.Reason,
                        vm.CommentTextBoxDecorator.Text,
                        operatingProcedure.Op.Guid,
                        operatingProcedure.Op.Version,
                        vm.PasswordDecorator.PasswordBox.SecurePassword,
                        _messageWindows);
                }
                updateOpGuidItems();
            }
        }
        /// <summary>
        /// Lists every stored signature of the procedure's Guid and version in a modal viewer,
        /// mapping each record to a SignatureAdapter with its level, time, user, reason and
        /// comment.
        /// </summary>
        private void ViewSignatures(object param)
        {
            if (param is OpAdapter operatingProcedure)
            {
                var viewer = new SignatureViewerWindow(
                    OpController.GetAllSignatures(operatingProcedure.Op.Guid, operatingProcedure.Op.Version)
                        .Select(
                            dbBaseSignature =>
                                new SignatureAdapter(dbBaseSignature.Level, dbBaseSignature.Created, dbBaseSignature.User,
                                    dbBaseSignature.UserName, dbBaseSignature.Reason, dbBaseSignature.Comment))
                        .ToList());
                viewer.ShowDialog();
            }
        }
        /// <summary>
        /// Prepares a Save As. A fresh adapter is loaded for a new Guid at version 1, and a copy of
        /// the chosen procedure replaces its Op, so the original stays untouched. The name dialog's
        /// button then runs SaveAsCurrentOp. If the parameter is not an adapter, _currentOp is
        /// still replaced but no dialog opens.
        /// </summary>
        private void SaveAs(object param)
        {
            var operatingProcedure = param as OpAdapter;
            _currentOp = this.OpController.Load(System.Guid.NewGuid(), 1, true);
            if (operatingProcedure != null)
            {
                var temp = new OperatingProcedure();

                temp.Copy(operatingProcedure.Op);

                _currentOp.Op = temp;

                // The dialog's name box uses the same validation rule as the editor's name box.
                _saveAsOpViewModel = new SaveAsOpViewModel(_mainWindow)
                {
                    ButtonCommand = new RelayCommand<object>(SaveAsCurrentOp)
                };
                _saveAsOpViewModel.UserNameDecorator.ValidateTextFunc = Rules.ValidateGenericName;
                _saveAsOpViewModel.UserNameDecorator.ValidateTextMessage = ComplianceWpfStrings.InvalidEntry;
                _saveAsOpViewModel.CreateAndLaunchWindow();
            }
        }

        /// <summary>
        /// Same flow as WithdrawSignatures, but the dialog opens at level 1 and the controller
        /// applies a level-1 signature. The menu enables this while the procedure's level is not 2.
        /// </summary>
        private void SignLevelOne(object param)
        {
            if (param is OpAdapter operatingProcedure)
            {
                var window = new SignatureWindow(1)
                {
                    Height = 330,
                    Width = 220,
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                if (window.ShowSignatureWindow())
                {
                    var vm = (SignatureViewModel)window.DataContext;
                    _opController.ApplySignature(vm.UserNameDecorator.Text,
                        vm.Reason,
                        vm.CommentTextBoxDecorator.Text,
                        operatingProcedure.Op.Guid,
                        operatingProcedure.Op.Version,
                        vm.PasswordDecorator.PasswordBox.SecurePassword,
                        1,
                        _messageWindows);
                }
                updateOpGuidItems();
            }
        }

        /// <summary>
        /// Applies a level-2 signature through the same dialog flow. CanSignLevelTwo enables it
        /// only once the procedure's level is above 0.
        /// </summary>
        private void SignLevelTwo(object param)
        {
            if (param is OpAdapter operatingProcedure)
            {
                var window = new SignatureWindow(2)
                {
                    Height = 330,
                    Width = 220,
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                if (window.ShowSignatureWindow())
                {
                    var vm = (SignatureViewModel)window.DataContext;
                    _opController.ApplySignature(vm.UserNameDecorator.Text,
                        vm.Reason,
                        vm.CommentTextBoxDecorator.Text,
                        operatingProcedure.Op.Guid,
                        operatingProcedure.Op.Version,
                        vm.PasswordDecorator.PasswordBox.SecurePassword,
                        2,
                        _messageWindows);
                }
                updateOpGuidItems();
            }
        }

        /// <summary>
        /// After the user confirms, archives every selected procedure by Guid and version, then
        /// reloads the list. ArchiveEnabled allows this only when every selected procedure is at
        /// signature level 0.
        /// </summary>
        private void ArchiveOp(object obj)
        {
            if (_messageWindows.CymenexMessageOkayCancel(ViewModelStrings.ARCHIVE_OP, ViewModelStrings.ARCHIVE_OP_QUESTION, ""))
            {
                _selectedOperatingProcedures.ForEach(op =>
                {
                    _opController.Archive(op.Op.Guid, op.Op.Version);
                });
                updateOpGuidItems();
            }
        }
        /// <summary>
        /// The subscription goes through WeakEventManager, so the login event source does not keep
        /// this view model alive; each login reloads the list.
        /// </summary>
        private void UserLoginListener(ThreadedEvent<EventArgs> source)
        {
            WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source, "Event", RefreshItemsHandler);
        }

        /// <summary>
        /// Lets other code register further events that should reload the list, using the same weak
        /// subscription and handler as login.
        /// </summary>
        public void RefreshItemsListener(ThreadedEvent<EventArgs> source)
        {
            WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source, "Event", RefreshItemsHandler);
        }

        /// <summary>
        /// Runs on each login event and on any source registered through RefreshItemsListener.
        /// </summary>
        private void RefreshItemsHandler(object sender, EventArgs args)
        {
            // The reloaded rows replace the selected ones, so a row is chosen again before Edit/View.
            _selectedOperatingProcedures?.Clear();
            updateOpGuidItems();
        }
        /// <summary>
        /// Runs when the Save As dialog's button is pressed. With _isSaveAsOp set, UpdateUi refills
        /// the editor from the copy prepared by SaveAs. A second fresh adapter then gets an empty
        /// procedure named from the dialog, and SaveOp fills it from the editor, so the copy's
        /// settings reach the new procedure through the controls. The dialog closes only after a
        /// successful save, so a duplicate name leaves it open for another try.
        /// </summary>
        private void SaveAsCurrentOp(object param)
        {
            _isSaveAsOp = true;
            // A Save As always stores a new procedure, also after an edit left without Cancel.
            _editing = false;
            UpdateUi();

            var op = this.OpController.Load(System.Guid.NewGuid(), 1, true);

            op.Op = new OperatingProcedure();

            op.Op.Name = _saveAsOpViewModel.UserNameDecorator.Text.Trim();

            var window = new SaveCommentWindow(op.Op, true)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            if (window.ShowCommentWindow())
            {
                // _currentOp switches to the new adapter only after the comment is confirmed; if
                // the comment window is cancelled, _currentOp keeps the copy from SaveAs.
                _currentOp = op;
                OpController.CurrentComment = ((SaveCommentViewModel)window.DataContext).DescriptionBox.Text;
                if (SaveOp().Successful)
                {
                    _saveAsOpViewModel.CloseWindow();
                }
            }
            // Cleared on every path, so later UpdateUi calls go back to depending on _editing
            // alone.
            _isSaveAsOp = false;
        }

        /// <summary>
        /// Asks for a save comment and then stores the editor contents. The comment window receives
        /// the procedure and a flag that is true for a new procedure. The comment goes to the
        /// controller's CurrentComment before SaveOp runs.
        /// </summary>
        private void SaveCurrentOp(object param)
        {
            if (!_editing)
            {
                // For a new procedure the name is copied before the comment window opens, so the
                // window sees the entered name.
                _currentOp.Op.Name = NameBox.Text;
            }
            var window = new SaveCommentWindow(_currentOp.Op, !_editing)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            if (window.ShowCommentWindow())
            {
                OpController.CurrentComment = ((SaveCommentViewModel)window.DataContext).DescriptionBox.Text;
                _currentOp.Op.Name = NameBox.Text;
                // Trimming the box keeps the display in line with the name SaveOp stores, since
                // SaveOp also trims the procedure's name.
                NameBox.Text = NameBox.Text.Trim();
                SaveOp();
                // After a confirmed save the editor no longer counts as editing. A cancelled
                // comment window leaves _editing unchanged.
                _editing = false;
            }
        }

        /// <summary>
        /// Copies every editor value into _currentOp.Op and stores it. The Guid is recomputed from
        /// the trimmed name on each save. A new procedure whose Guid already exists is rejected
        /// with INVALID_NAME, while an edit always takes the update path. The result goes to
        /// OpSaveResult for the message and is returned to the caller.
        /// </summary>
        private RetVal SaveOp()
        {
            _currentOp.Op.Name = _currentOp.Op.Name.Trim();
            _currentOp.Op.Description = DescriptionBox.Text;
            _currentOp.Op.Guid = Sha1Key.GuidFromString(_currentOp.Op.Name);
            _currentOp.Op.AcquisitionMethod.LaserPower = LaserPower;
            _currentOp.Op.AcquisitionMethod.IntegrationTime = IntegrationTime;
            _currentOp.Op.AcquisitionMethod.AutoIntegration = AutoIntegrationEnabled;
            _currentOp.Op.AcquisitionMethod.InternalAverages = Averages;
            _currentOp.Op.AcquisitionMethod.SmartTip = SmartTipSelected.TipCode;
            // MetaData is replaced by a new object that carries only the prefix.
            _currentOp.Op.MetaData = new MetaData { Prefix = PrefixBox.Text };
            // Stamps the save time as Unix time and records the logged-in user as author.
            _currentOp.Op.ComplianceMetaData.LastModified = new GlobalDateTime(true).UnixTime;
            _currentOp.Op.ComplianceMetaData.Author = new User
            {
                UserGuid = ComplianceController.Singleton().CurrentUser.UserId.ToString(),
                UserName = ComplianceController.Singleton().CurrentUser.UserName,
                FullName = ComplianceController.Singleton().CurrentUser.FullName,
                GroupId = ComplianceController.Singleton().CurrentUser.GroupId
            };


            #region Identification
            // Identification is kept only when it is checked and has libraries; otherwise it is
            // removed from the procedure.
            if (IdentificationCheckboxDecorator.CheckBoxDecorator.IsChecked &&
                SelectedIndentificationSpectra != null &&
                SelectedIndentificationSpectra.Count > 0)
            {
                // An existing Identification object is reused, so only its library list and
                // threshold are overwritten.
                if (_currentOp.Op.Identification == null)
                {
                    _currentOp.Op.Identification = new Identification();
                }
                // Entries named LibDNE are the placeholders UpdateUi makes for stored libraries it
                // could not find, and they are dropped here. Example: [A, LibDNE] is saved as [A].
                _currentOp.Op.Identification.Libraries =
                    SelectedIndentificationSpectra.Select(x => new GuidVersion(x.Library.Id, x.Library.Version)
                    { Name = x.Name })
                        .Where(x => x.Name != OPStrings.LibDNE).ToList();
                _currentOp.Op.Identification.Threshold = Math.Round(ThresholdValue, 2);
            }
            else
            {
                _currentOp.Op.Identification = null;
            }
            #endregion
            #region Verification
            // Verification is rebuilt on every save. When the selected entry is the ModelDNE
            // placeholder, the new object is stored without any training-set fields set.
            if (VerificationCheckboxDecorator.CheckBoxDecorator.IsChecked && SelectedTrainingSet.Count > 0)
            {
                _currentOp.Op.Verification = new Verification();
                if (SelectedTrainingSet.FirstOrDefault().Library.Name != OPStrings.ModelDNE)
                {
                    _currentOp.Op.Verification.TrainingSet = SelectedTrainingSet.FirstOrDefault().Library.Id;
                    _currentOp.Op.Verification.TrainingSetName = SelectedTrainingSet.FirstOrDefault().Library.Name;
                    _currentOp.Op.Verification.Version = SelectedTrainingSet.FirstOrDefault().Version;
                    _currentOp.Op.Verification.SampleName =
                        SelectedTrainingSet.FirstOrDefault().Library.TrainingSetSampleName;
                    // Stores the complement rounded to two places, for example 0.05 when 0.95 is
                    // shown.
                    _currentOp.Op.Verification.ConfidenceInterval = Math.Round(_confidenceInterval, 2);
                }
            }
            else
            {
                _currentOp.Op.Verification = null;
            }
            #endregion

            #region SelectionCriteria

            // Selection criteria are stored when barcode text is present or any parsing box is
            // checked. Each checked mode writes its own match part, and when everything is empty
            // the criteria are removed.
            if (!isBarcodeEmpty())
            {
                _currentOp.Op.SelectionCriteria = new SelectionCriteria();
                _currentOp.Op.SelectionCriteria.SelectionBarcode = new Barcode();

                if (SampleNameFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked)
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.UseFullBarcode = true;

                if (SampleNameSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked)
                {
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.SubStringMatch = new SubStringMatch();
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.SubStringMatch.StartIndex =
                        BarcodeSampleStartPosition;
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.SubStringMatch.Length =
                        BarcodeSampleStartLength;
                }

                if (SampleStringDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked)
                {
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.DelimiterMatch = new DelimiterMatch();
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.DelimiterMatch.Delimiter =
                        BarcodeSampleDelimiter.Text;
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.DelimiterMatch.Index =
                        BarcodeSampleDelimiterCount;
                }


                if (LotIdFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked)
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.UseFullBarcode = true;

                if (LotIdSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked)
                {
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.SubStringMatch = new SubStringMatch();
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.SubStringMatch.StartIndex =
                        LotIdStartPosition;
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.SubStringMatch.Length = LotIdStartLength;
                }

                if (LotIdDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked)
                {
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.DelimiterMatch = new DelimiterMatch();
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.DelimiterMatch.Delimiter =
                        LotIdDelimiter.Text;
                    _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.DelimiterMatch.Index =
                        LotIdDelimiterCount;
                }

                // The current preview texts are stored as the expected match strings for sample
                // name and lot ID, together with the barcode itself, so they should be up to date
                // here. CanSaveOp refreshes them before the save command runs.
                _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.MatchString = BarcodeSampleExample.Text;
                _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.MatchString = LotIdExample.Text;
                _currentOp.Op.SelectionCriteria.SelectionBarcode.BarCode = BarCodeText.Text;
            }
            else
            {
                _currentOp.Op.SelectionCriteria = null;
            }

            #endregion
            var saved = new RetVal(true);
            // New procedures are inserted only when their Guid is unused. Editing always updates,
            // because the edited procedure's Guid already exists.
            if (!OpController.OperatingProcedureExists(_currentOp.Op.Guid) || _editing)
            {
                OpController.UpdateControllerOperatingProcedure(_currentOp.Op);
                saved = new RetVal(OpController.SaveCurrent(_editing ? EventAction.UPDATE : EventAction.INSERT, 0));
                updateOpGuidItems();
                // Set before switching back to the selection view, so the next CanCancel skips the
                // unsaved-changes prompt. The save command is dropped because the editor session
                // has ended.
                _isSaveOperation = true;
                MainWpfManager.Instance.MainArea.SetControl("OPSelect");
                SaveCurrentOpCommand = null;
            }
            else
            {
                // The name-derived Guid already exists, so no write happens and the duplicate-name
                // message follows.
                saved.Successful = false;
                saved.Message = ViewModelStrings.INVALID_NAME;
            }


            OpSaveResult(saved);

            // Raised on every path. After a stored save the view loses the command; after a
            // rejected name the same command stays bound.
            OnNamedPropertyChanged("SaveCurrentOpCommand");

            return saved;
        }

        /// <summary>
        /// A success reloads the list. A failure shows a dialog only for the duplicate-name and
        /// save-failure messages; any other message passes silently.
        /// </summary>
        private void OpSaveResult(RetVal saved)
        {
            if (saved.Successful)
            {
                updateOpGuidItems();
                return;
            }
            if (saved.Message.Equals(ViewModelStrings.INVALID_NAME))
            {
                _messageWindows.CymenexMessageOkay(ViewModelStrings.INVALID_NAME, ViewModelStrings.OP_NAME_ALREADY_EXISTS);
                return;
            }
            if (saved.Message.Equals(ViewModelStrings.SAVE_FAILURE))
            {
                _messageWindows.CymenexMessageOkay(ViewModelStrings.SAVE_FAILURE, ViewModelStrings.OP_SAVE_FAILURE);
            }
        }

        /// <summary>
        /// The editing and read-only flags are cleared before UpdateUi, so UpdateUi takes its
        /// new-procedure branch and creates a fresh adapter. The name box is made editable and the
        /// first tab is selected after the view switch.
        /// </summary>
        private void NewOp(object param)
        {
            _editing = false;
            _readOnly = false;
            SaveCurrentOpCommand = new RelayCommand<object>(SaveCurrentOp, CanSaveOp);
            OnNamedPropertyChanged("SaveCurrentOpCommand");
            UpdateUi();

            MainWpfManager.Instance.MainArea.SetControl("OPEdit");
            NameEditEnabled = true;
            SelectedTab = 0;
        }

        /// <summary>
        /// Resets the editor and, when editing or saving as, refills it from _currentOp; otherwise
        /// it creates a fresh adapter with an empty procedure. The shown confidence is reset to
        /// 0.95 and the threshold to 0.85. Everything SaveOp and isEditDirty read is set here, so a
        /// field added to one of them should also be loaded here.
        /// </summary>
        private void UpdateUi()
        {
            //Reset shown values
            ConfidenceInterval = .95;
            ThresholdValue = 0.85;
            AutoIntegrationEnabled = false;
            IntegrationTime = 0.2f;
            LaserPower = 5;
            Averages = 1;
            SmartTipSelected = SmartTipAvailableList[0];
            // Fresh decorators, each raising a change notification, drop any text or check state
            // left from the last session. They must exist before ResetAcquisitionDefaults, which
            // writes into NameBox, PrefixBox and DescriptionBox.
            PrefixBox = new WpfTextBoxDecorator();

            // Clearing the change flags makes a freshly loaded procedure count as unchanged, so
            // isEditDirty reports differences only from later edits.
            _VerificationSampleChanged = false;
            _IdentificationSampleChanged = false;
            VerificationCheckboxDecorator = new WpfCheckBoxWithLabelDecorator
            { TextDecorator = { Text = ViewModelStrings.VERIFICATION, FontWeight = FontWeights.SemiBold } };
            IdentificationCheckboxDecorator = new WpfCheckBoxWithLabelDecorator
            { TextDecorator = { Text = ViewModelStrings.IDENTIFICATION, FontWeight = FontWeights.SemiBold } };

            NameBox = new WpfTextBoxDecorator
            {
                ValidateTextFunc = Rules.ValidateGenericName,
                ValidateTextMessage = ComplianceWpfStrings.InvalidEntry
            };

            DescriptionBox = new WpfTextBoxDecorator
            {
                ValidateTextFunc = Rules.ValidateGenericName,
                ValidateTextMessage = ComplianceWpfStrings.InvalidEntry
            };

            SelectedTrainingSet = new ObservableCollection<LibraryAdapter>();

            //Reset empty acquistion names
            ResetAcquisitionDefaults(new object());

            //Reset barcode parsing values
            ResetBarcodeDefaults();

            //Clear lb selections
            SelectedIndentificationSpectra = new ObservableCollection<LibraryAdapter>();
            SelectedTrainingSet = new ObservableCollection<LibraryAdapter>();

            //Reset checkbox lists
            AvailableAndStandardIdentList = new ObservableCollection<LibraryAdapter>(IdentificationSetsAvailableList);
            // Rebuilt before the stored libraries are matched, so entries from
            // AddLicensedLibraries, such as the one with version -1, can also be matched by Id.
            AddLicensedLibraries();

            //Check if we are trying to edit otherwise creat new op
            if (_editing || _isSaveAsOp)
            {
                // Each stored library Guid is matched to the first available entry with the same
                // Id. A missing one becomes a placeholder named LibDNE, which keeps it visible to
                // the user and is dropped again by SaveOp. Example: stored [A, B] with only A
                // available gives [A, LibDNE].
                if ((_currentOp.Op.Identification != null) && (_currentOp.Op.Identification.Libraries).Any())
                {
                    IdentificationCheckboxDecorator.CheckBoxDecorator.IsChecked = true;
                    ThresholdValue = _currentOp.Op.Identification.Threshold;
                    var matches = new ObservableCollection<LibraryAdapter>();
                    foreach (GuidVersion libraryGuid in _currentOp.Op.Identification.Libraries)
                    {
                        LibraryAdapter match =
                            AvailableAndStandardIdentList.FirstOrDefault(x => x.Library.Id.Equals(libraryGuid.Id));
                        if (match != null)
                        {
                            matches.Add(match);
                        }
                        else
                        {
                            matches.Add(new LibraryAdapter(new Library { Name = OPStrings.LibDNE }, null, null));
                        }
                    }

                    SelectedIndentificationSpectra = matches;
                }
                // Verification is restored only when a non-empty training set Guid is stored. An
                // unknown Guid becomes a ModelDNE placeholder, so the checkbox and the non-empty
                // set still satisfy CanSaveOp.
                if ((_currentOp.Op.Verification != null) && (_currentOp.Op.Verification.TrainingSet != Guid.Empty))
                {
                    VerificationCheckboxDecorator.CheckBoxDecorator.IsChecked = true;
                    // Converts the stored complement back for display. Example: a stored 0.05
                    // gives 1.0 - 0.05 = 0.95 shown, and the field becomes 0.05 again.
                    ConfidenceInterval = 1.0 - Math.Round(_currentOp.Op.Verification.ConfidenceInterval, 2);
                    SelectedTrainingSet = new ObservableCollection<LibraryAdapter>();
                    LibraryAdapter match =
                        TrainingSetsAvailableList.FirstOrDefault(
                            ts => ts.Library.Id.Equals(_currentOp.Op.Verification.TrainingSet));
                    if (match != null)
                    {
                        SelectedTrainingSet.Add(match);
                    }
                    else
                    {
                        SelectedTrainingSet.Add(new LibraryAdapter(new Library { Name = OPStrings.ModelDNE }, null, null));
                    }
                }

                if (_currentOp.Op.SelectionCriteria != null)
                {
                    // The barcode, the mode checkboxes, and then each mode's positions or
                    // delimiter are restored. The positions and delimiter are read only when their
                    // mode is stored, because the corresponding match object is null otherwise.
                    BarCodeText.Text = _currentOp.Op.SelectionCriteria.SelectionBarcode.BarCode;

                    //Sample Parrsing
                    SampleStringDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked =
                        _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.DelimiterMatch != null;
                    SampleNameFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked =
                        _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.UseFullBarcode;
                    SampleNameSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked =
                        _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.SubStringMatch != null;
                    if (SampleNameSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked)
                    {
                        BarcodeSampleStartPosition =
                            _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.SubStringMatch.StartIndex;
                        BarcodeSampleStartLength =
                            _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.SubStringMatch.Length;
                    }
                    if (SampleStringDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked)
                    {
                        BarcodeSampleDelimiter.Text =
                            _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.DelimiterMatch.Delimiter;
                        BarcodeSampleDelimiterCount =
                            _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.DelimiterMatch.Index;
                    }

                    //Lot ID Parsing
                    LotIdDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked =
                        _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.DelimiterMatch != null;
                    LotIdFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked =
                        _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.UseFullBarcode;
                    LotIdSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked =
                        _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.SubStringMatch != null;
                    if (LotIdSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked)
                    {
                        LotIdStartPosition =
                            _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.SubStringMatch.StartIndex;
                        LotIdStartLength =
                            _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.SubStringMatch.Length;
                    }
                    if (LotIdDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked)
                    {
                        LotIdDelimiter.Text =
                            _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.DelimiterMatch.Delimiter;
                        LotIdDelimiterCount =
                            _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.DelimiterMatch.Index;
                    }

                    // Both previews are recomputed once every position, length and delimiter is
                    // back in place, so they reflect the stored rule rather than a state halfway
                    // through loading.
                    UpdateLotId();
                    UpdateSampleName();
                }

                //Acquisition parameters
                LaserPower = _currentOp.Op.AcquisitionMethod.LaserPower;
                IntegrationTime = _currentOp.Op.AcquisitionMethod.IntegrationTime;
                Averages = _currentOp.Op.AcquisitionMethod.InternalAverages;
                // A tip code not in the list falls back to the None tip at index 0, so SaveOp and
                // isEditDirty always have a selection.
                SmartTipSelected =
                    SmartTipAvailableList.FirstOrDefault(n => n.TipCode == _currentOp.Op.AcquisitionMethod.SmartTip)
                    ?? SmartTipAvailableList[0];
                AutoIntegrationEnabled = _currentOp.Op.AcquisitionMethod.AutoIntegration;
                // Name, description and prefix are loaded last. isEditDirty compares the prefix
                // and description against these same stored values.
                NameBox.Text = _currentOp.Op.Name;
                DescriptionBox.Text = _currentOp.Op.Description;
                PrefixBox.Text = _currentOp.Op.MetaData.Prefix;
            }
            else
            {
                // A new procedure gets a fresh adapter under a new Guid at version 1. SaveOp later
                // replaces that Guid with the one derived from the entered name.
                _currentOp = OpController.Load(System.Guid.NewGuid(), 1, true);
                _currentOp.Op = new OperatingProcedure();
            }

            // Shows the current adapter's version, Guid and last-modified time. For a new
            // procedure these come from the fresh adapter and the empty procedure.
            CurrentOpVersionBox.Text = _currentOp.Version.ToString();
            CurrentOpGuidBox.Text = _currentOp.Op.Guid.ToString();
            CurrentOpLastModifiedBox.Text = (new GlobalDateTime(_currentOp.Op.ComplianceMetaData.LastModified)).ToString();
        }

        /// <summary>
        /// Switches to the editor and loads the selected Guid and version from the controller
        /// rather than using the list's copy. The editing flag and the save command are set before
        /// UpdateUi, so it takes the edit branch. The name stays locked afterwards, which also
        /// keeps the name-derived Guid stable on save.
        /// </summary>
        private void EditOp(object param)
        {
            if (param is OpAdapter operatingProcedure)
            {
                MainWpfManager.Instance.MainArea.SetControl("OPEdit");

                _editing = true;
                SaveCurrentOpCommand = new RelayCommand<object>(SaveCurrentOp, CanSaveOp);
                OnNamedPropertyChanged("SaveCurrentOpCommand");
                _currentOp = OpController.Load(operatingProcedure.Op.Guid, operatingProcedure.Version, false);
                // Any signed state makes the editor read-only; CanSaveOp then blocks saving with
                // the read-only message.
                _readOnly = _currentOp.Signed != DataTypesStrings.Unsigned;

                UpdateUi();

                NameEditEnabled = false;
                SelectedTab = 0;
            }
        }

        /// <summary>
        /// Leaves the editor only when the view switch succeeds. If the switch is refused, the
        /// editing flag and the save command stay as they were.
        /// </summary>
        private void CancelOpEdit(object param)
        {
            if (MainWpfManager.Instance.MainArea.SetControl("OPSelect"))
            {
                SaveCurrentOpCommand = null;
                _editing = false;
                OnNamedPropertyChanged("SaveCurrentOpCommand");
            }
        }

        /// <summary>
        /// Returns whether the editor may be left. When no save has just happened and CanSaveOp
        /// would allow a save, that is, there is a change or a new name, the user is asked to
        /// confirm the discard. The save flag is consumed here, and the list is reloaded only when
        /// leaving.
        /// </summary>
        public bool CanCancel()
        {
            var discard = true;
            if (!_isSaveOperation && CanSaveOp(new object()))
            {
                discard = _messageWindows.CymenexMessageOkayCancel(WpfDialogStrings.OPNotSaved,
               WpfDialogStrings.OPModifiedDiscardQuestion + "\n\n" + WpfDialogStrings.DiscardChanges, "");
            }
            _isSaveOperation = false;
            if (discard)
            {
                updateOpGuidItems();
            }
            return discard;
        }
        /// <summary>
        /// Loads the passed procedure into the controller, pushes the adapter's procedure into it,
        /// and then sets the sync state from the adapter's Sync value. The OpController read on the
        /// first call also refreshes _opController, which the last call uses.
        /// </summary>
        private void SetOpToSync(object param)
        {
            var operatingProcedure = param as OpAdapter;
            _currentOp = operatingProcedure;
            OpController.Load(_currentOp.Op.Guid, _currentOp.Version, false);
            OpController.UpdateControllerOperatingProcedure(_currentOp.Op);
            _opController.SetOperatingProcedureToSync(operatingProcedure.Sync);
        }
        #endregion

        #region Spectral Matching
        /// <summary>
        /// Opens the training-set popup modally. Its commands are created first because the popup
        /// binds to them through this instance. ShowDialog blocks until the popup closes, after
        /// which the add and selection commands are cleared.
        /// </summary>
        private void LaunchTrainingSampleListWindow(object param)
        {
            AddSelectedSamplesCommand = new RelayCommand<object>(AddSelectedTrainingSample);

            WindowClosedCommand = new RelayCommand<object>(WindowClosedTrainingSample);

            SelectedSamplesChangedCommand = new RelayCommand<object>(SelectionTrainingSampleChanged);

            TrainingAddClearEnabled = false;
            //Only Library Entries Displayed

            SamplesAvailableList = TrainingSetsAvailableList;

            _samplesWindow = new GenericPopupWindow(this)
            {
                Owner = Application.Current.MainWindow,
                Width = 540,
                Height = 500,
                MinWidth = 540,
                MinHeight = 500,
                Title = ViewModelStrings.TRAINING_SETS,
                IsMinButtonEnabled = false,
                IsCloseButtonEnabled = true,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = this,
                Resources = Application.Current.Resources
            };
            var control = new LibrariesListUc { DataContext = this };
            // Registers the popup control's event with the compliance controller's timer listener.
            ComplianceController.Singleton().ResetTimerListener(control.Event);
            //Inject the user control onto the window
            _samplesWindow.Content = control;

            _samplesWindow.ShowDialog();

            AddSelectedSamplesCommand = null;
            SelectedSamplesChangedCommand = null;
        }

        /// <summary>
        /// Opens the identification-library popup modally. The available list is rebuilt from the
        /// stored sets plus the fixed entries each time, so repeated opens do not duplicate the
        /// fixed entries.
        /// </summary>
        private void LaunchIdentificationSamplesListWindow(object param)
        {
            AddSelectedIdentificationCommand = new RelayCommand<object>(AddSelectedIdentificationSamples);

            WindowClosedCommand = new RelayCommand<object>(WindowClosedIdentificationSamples);

            SelectedIdentificationChangedCommand = new RelayCommand<object>(SelectionIdentificationSamplesChanged);

            AvailableAndStandardIdentList = new ObservableCollection<LibraryAdapter>(IdentificationSetsAvailableList);

            IdentificationAddClearEnabled = false;

            AddLicensedLibraries();

            _samplesWindow = new GenericPopupWindow(this)
            {
                Owner = Application.Current.MainWindow,
                Width = 540,
                Height = 500,
                MinWidth = 540,
                MinHeight = 500,
                Title = ViewModelStrings.LIBRARIES,
                IsMinButtonEnabled = false,
                IsCloseButtonEnabled = true,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = this,
                Resources = Application.Current.Resources
            };

            var control = new IdentificationListUc { DataContext = this };
            ComplianceController.Singleton().ResetTimerListener(control.Event);
            //Inject the user control onto the window
            _samplesWindow.Content = control;

            _samplesWindow.ShowDialog();
        }

        /// <summary>
        /// Replaces the training set with the single highlighted entry and marks verification as
        /// changed. The Add button is enabled only when that entry is non-null.
        /// </summary>
        private void AddSelectedTrainingSample(object param)
        {
            _VerificationSampleChanged = true;
            SelectedTrainingSet = new ObservableCollection<LibraryAdapter> { _selectedTrainingSpectrum };
            _samplesWindow.Close();
        }
        private void WindowClosedTrainingSample(object param)
        {
            _samplesWindow.Close();
        }
        /// <summary>
        /// The popup may report several items, but only the first becomes the candidate training
        /// set; a null parameter keeps the previous candidate.
        /// </summary>
        private void SelectionTrainingSampleChanged(object param)
        {
            if (param != null)
            {
                _selectedTrainingSpectrum = new ObservableCollection<LibraryAdapter>(ConvertViewItems.SelectedLibraryConverter(param)).FirstOrDefault();
                TrainingAddClearEnabled = (_selectedTrainingSpectrum != null);
            }
        }

        /// <summary>
        /// Copies the popup selection into a new collection, so later selection changes in a
        /// reopened popup do not alter it until Add is pressed again.
        /// </summary>
        private void AddSelectedIdentificationSamples(object param)
        {
            _IdentificationSampleChanged = true;
            SelectedIndentificationSpectra = new ObservableCollection<LibraryAdapter>(_selectedIdentificationToAdd);
           _samplesWindow.Close();
        }
        private void WindowClosedIdentificationSamples(object param)
        {
            // Closing without adding disables Add and keeps the libraries chosen earlier.
            IdentificationAddClearEnabled = false;
            _samplesWindow.Close();
        }
        /// <summary>
        /// Stores the highlighted libraries as the candidates for Add and enables Add when there is
        /// at least one; a null parameter keeps the previous candidates.
        /// </summary>
        private void SelectionIdentificationSamplesChanged(object param)
        {
            if (param != null)
            {
                _selectedIdentificationToAdd = new ObservableCollection<LibraryAdapter>(ConvertViewItems.SelectedLibraryConverter(param));
                IdentificationAddClearEnabled = _selectedIdentificationToAdd.Any();
            }
        }
        #endregion

        #region Barcode EngineeringSampleParsing

        #region Reset methods
        /// <summary>
        /// Clears the barcode and every parsing mode, and restores positions 1, lengths 5 and
        /// delimiter counts 1. The checkboxes are cleared first, so the setters' preview updates do
        /// not overwrite the fresh example texts.
        /// </summary>
        private void ResetBarcodeDefaults()
        {
            BarCodeText.Text = "";
            SampleNameFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked = false;
            SampleNameSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked = false;
            SampleStringDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked = false;
            LotIdFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked = false;
            LotIdSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked = false;
            LotIdDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked = false;
            BarcodeSampleStartPosition = 1;
            BarcodeSampleStartLength = 5;
            BarcodeSampleExample = new WpfTextDecorator { Text = OPStrings.SampleNameEx, FontWeight = FontWeights.SemiBold };
            BarcodeSampleDelimiter = new WpfTextBoxDecorator { FontWeight = FontWeights.SemiBold };
            BarcodeSampleDelimiterCount = 1;
            LotIdStartPosition = 1;
            LotIdStartLength = 5;
            LotIdExample = new WpfTextDecorator { Text = OPStrings.LotIdEx, FontWeight = FontWeights.SemiBold };
            LotIdDelimiter = new WpfTextBoxDecorator { FontWeight = FontWeights.SemiBold };
            LotIdDelimiterCount = 1;
        }
        #endregion
        #region CheckBox methods
        /// <summary>
        /// Checking delimiter mode for the lot ID clears the other two modes and seeds the preview
        /// with the whole barcode. The text is split once a delimiter count changes or CanSaveOp
        /// refreshes it. Every callback returns true.
        /// </summary>
        private bool LotIdDelimiterOnChecked()
        {
            if (LotIdDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked)
            {
                LotIdFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked =
                    LotIdSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked = false;
                LotIdExample.Text = BarCodeText.Text;
            }
            return true;
        }
        /// <summary>
        /// Checking substring mode clears the other lot-ID modes and then cuts the preview from the
        /// current position and length.
        /// </summary>
        private bool LotIdSubOnChecked()
        {
            if (LotIdSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked)
            {
                LotIdFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked =
                    LotIdDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked = false;
                LotIdExample.Text = BarCodeText.Text;
                UpdateLotId();
            }
            return true;
        }
        /// <summary>
        /// Checking full-string mode clears the other lot-ID modes, so the preview becomes the
        /// whole barcode text.
        /// </summary>
        private bool LotIdFullOnChecked()
        {
            if (LotIdFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked)
            {
                LotIdSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked =
                    LotIdDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked = false;
                LotIdExample.Text = BarCodeText.Text;
                UpdateLotId();
            }
            return true;
        }

        /// <summary>
        /// The sample-name callbacks follow the same pattern as the lot-ID ones. Checking one mode
        /// clears the other two and recomputes the preview; unchecking changes nothing.
        /// </summary>
        private bool SampleNameDelimiterOnChecked()
        {
            if (SampleStringDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked)
            {
                SampleNameFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked =
                    SampleNameSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked = false;
                UpdateSampleName();
            }
            return true;
        }
        private bool SampleNameSubOnChecked()
        {
            if (SampleNameSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked)
            {
                SampleNameFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked =
                    SampleStringDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked = false;
                UpdateSampleName();
            }
            return true;
        }
        private bool SampleNameFullOnChecked()
        {
            if (SampleNameFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked)
            {
                SampleNameSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked =
                    SampleStringDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked = false;
                UpdateSampleName();
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Computes the sample-name preview from the barcode text in the checked mode; with no mode
        /// checked the preview is left as it is. Substring positions are 1-based and the length is
        /// clipped at the end. Example: with "ABC123XYZ", position 4 and length 3 give "123";
        /// position 8 and length 5 give the 2 remaining characters "YZ"; position 10 gives empty
        /// text.
        /// </summary>
        private void UpdateSampleName()
        {
            if (SampleNameFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked)
            {
                BarcodeSampleExample.Text = BarCodeText.Text;
            }
            else if (SampleNameSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked)
            {
                if ((BarcodeSampleStartPosition - 1 + BarcodeSampleStartLength) <= BarCodeText.Text.Length)
                {
                    BarcodeSampleExample.Text = BarCodeText.Text.Substring(BarcodeSampleStartPosition - 1,
                        BarcodeSampleStartLength);
                }
                else if ((BarcodeSampleStartPosition - 1) < (BarCodeText.Text.Length))
                {
                    BarcodeSampleExample.Text = BarCodeText.Text.Substring(BarcodeSampleStartPosition - 1,
                        (BarCodeText.Text.Length - BarcodeSampleStartPosition + 1));
                }
                else
                {
                    BarcodeSampleExample.Text = string.Empty;
                }
            }
            else if (SampleStringDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked)
            {
                // Every character of the delimiter text acts as a separator. With an empty
                // delimiter, string.Split splits on white space.
                string[] splitArray = BarCodeText.Text.Split(BarcodeSampleDelimiter.Text.ToCharArray());
                // Example: "LOT7-S12-A" with delimiter "-" splits into three fields, and a count
                // of 2 yields "S12". A count above the field count yields empty text.
                if (splitArray.Length >= BarcodeSampleDelimiterCount)
                {
                    BarcodeSampleExample.Text = splitArray[BarcodeSampleDelimiterCount - 1];
                }
                else
                {
                    BarcodeSampleExample.Text = string.Empty;
                }

            }
        }
        /// <summary>
        /// Computes the lot-ID preview from the barcode text with the same rules as
        /// UpdateSampleName, but using the lot-ID checkboxes, positions, delimiter and count.
        /// </summary>
        private void UpdateLotId()
        {
            if (LotIdFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked)
            {
                LotIdExample.Text = BarCodeText.Text;
            }
            else if (LotIdSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked)
            {
                if ((LotIdStartPosition - 1 + LotIdStartLength) <= BarCodeText.Text.Length)
                {
                    LotIdExample.Text = BarCodeText.Text.Substring(LotIdStartPosition - 1,
                        LotIdStartLength);
                }
                else if ((LotIdStartPosition - 1) < (BarCodeText.Text.Length))
                {
                    LotIdExample.Text = BarCodeText.Text.Substring(LotIdStartPosition - 1,
                        (BarCodeText.Text.Length - LotIdStartPosition + 1));
                }
                else
                {
                    LotIdExample.Text = string.Empty;
                }
            }
            else if (LotIdDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked)
            {
                string[] splitArray = BarCodeText.Text.Split(LotIdDelimiter.Text.ToCharArray());
                if (splitArray.Length >= LotIdDelimiterCount)
                {
                    LotIdExample.Text = splitArray[LotIdDelimiterCount - 1];
                }
                else
                {
                    LotIdExample.Text = string.Empty;
                }

            }
        }

        #endregion

        #region Op Editor

        /// <summary>
        /// Reports whether the editor differs from the loaded procedure. The acquisition values and
        /// text fields are checked first. Then, for identification, verification and the barcode
        /// criteria, a mismatch between "enabled in the editor" and "present in the stored
        /// procedure" counts as a change; when the two agree, the detailed values are compared. The
        /// first difference found returns true.
        /// </summary>
        private bool isEditDirty()
        {
            if (_currentOp.Op.MetaData.Prefix != PrefixBox.Text ||
                _currentOp.Op.Description != DescriptionBox.Text ||
                _currentOp.Op.AcquisitionMethod.LaserPower != LaserPower ||
                _currentOp.Op.AcquisitionMethod.IntegrationTime != IntegrationTime ||
                _currentOp.Op.AcquisitionMethod.AutoIntegration != AutoIntegrationEnabled ||
                _currentOp.Op.AcquisitionMethod.InternalAverages != Averages ||
                _currentOp.Op.AcquisitionMethod.SmartTip != SmartTipSelected.TipCode)
            {
                return true;
            }
            // The checkbox and the stored object agree when checked-and-present or
            // unchecked-and-absent. Only checked-and-present compares the threshold and the change
            // flag; either mismatch means identification was switched on or off.
            if (IdentificationCheckboxDecorator.CheckBoxDecorator.IsChecked != (_currentOp.Op.Identification == null))
            {
                if (_currentOp.Op.Identification != null && (_currentOp.Op.Identification.Threshold != Math.Round(ThresholdValue, 2) || _IdentificationSampleChanged))
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            if (VerificationCheckboxDecorator.CheckBoxDecorator.IsChecked != (_currentOp.Op.Verification == null))
            {
                // The stored value is the complement, so it is compared with the rounded field,
                // not with the displayed confidence.
                if (_currentOp.Op.Verification != null && (_currentOp.Op.Verification.ConfidenceInterval != Math.Round(_confidenceInterval, 2) || _VerificationSampleChanged))
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            // Parsed as (criteria are null) == isBarcodeEmpty(). They agree when stored criteria
            // exist and the editor holds barcode settings, or when neither does; disagreement
            // means criteria were added or removed.
            if (_currentOp.Op.SelectionCriteria == null == isBarcodeEmpty())
            {
                if (_currentOp.Op.SelectionCriteria != null)
                {
                    if (BarCodeText.Text != _currentOp.Op.SelectionCriteria.SelectionBarcode.BarCode)
                    {
                        return true;
                    }
                    if (SampleNameFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked !=
                        _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.UseFullBarcode)
                    {
                        return true;
                    }
                    if (SampleNameSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked !=
                        (_currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.SubStringMatch != null))
                    {
                        return true;
                    }
                    // Positions are compared only when the stored rule has a substring match.
                    // Whether the editor's substring box matches was already checked just above.
                    if (_currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.SubStringMatch != null)
                    {
                        if (_currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.SubStringMatch.StartIndex != BarcodeSampleStartPosition ||
                            _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.SubStringMatch.Length != BarcodeSampleStartLength)
                        {
                            return true;
                        }
                    }
                    if (SampleStringDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked !=
                        (_currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.DelimiterMatch != null))
                    {
                        return true;
                    }
                    if (_currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.DelimiterMatch != null)
                    {
                        if (_currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.DelimiterMatch.Delimiter != BarcodeSampleDelimiter.Text ||
                            _currentOp.Op.SelectionCriteria.SelectionBarcode.SampleName.DelimiterMatch.Index != BarcodeSampleDelimiterCount)
                        {
                            return true;
                        }
                    }
                    if (LotIdFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked !=
                        _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.UseFullBarcode)
                    {
                        return true;
                    }
                    if (LotIdSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked !=
                        (_currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.SubStringMatch != null))
                    {
                        return true;
                    }
                    if (_currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.SubStringMatch != null)
                    {
                        if (_currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.SubStringMatch.StartIndex != LotIdStartPosition ||
                            _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.SubStringMatch.Length != LotIdStartLength)
                        {
                            return true;
                        }
                    }
                    if (LotIdDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked !=
                        (_currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.DelimiterMatch != null))
                    {
                        return true;
                    }
                    if (_currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.DelimiterMatch != null)
                    {
                        if (_currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.DelimiterMatch.Delimiter != LotIdDelimiter.Text ||
                            _currentOp.Op.SelectionCriteria.SelectionBarcode.LotId.DelimiterMatch.Index != LotIdDelimiterCount)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when there is no barcode text and none of the six parsing checkboxes is checked.
        /// Checking a mode alone is enough for SaveOp to store selection criteria.
        /// </summary>
        private bool isBarcodeEmpty()
        {
            return BarCodeText.Text.IsNullOrEmpty() && !SampleNameFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked &&
                !SampleNameSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked &&
                !SampleStringDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked &&
                !LotIdFullStringCheckboxDecorator.CheckBoxDecorator.IsChecked &&
                !LotIdSubstringCheckboxDecorator.CheckBoxDecorator.IsChecked &&
                !LotIdDelimiterCheckboxDecorator.CheckBoxDecorator.IsChecked;
        }
        #endregion


        #region EngineeringMetaDataDecorators
        /// <summary>
        /// Internal averages used for acquisition; SaveOp copies the value into the acquisition
        /// method unchanged.
        /// </summary>
        public int Averages
        {
            get { return _averages; }
            set
            {
                _averages = value;
                OnPropertyChanged("Averages");

            }
        }

        public WpfTextDecorator AveragesLabel
        {
            get { return _averagesLabel; }
            set
            {
                _averagesLabel = value;
                OnPropertyChanged("AveragesLabel");
            }
        }


        public WpfTextDecorator SmartTipLabel
        {
            get { return _smartTipLabel; }
            set
            {
                _smartTipLabel = value;
                OnPropertyChanged("SmartTipLabel");
            }
        }

        public ObservableCollection<SmartTipInfo> SmartTipAvailableList
        {
            get { return _smartTipAvailableList; }
            set
            {
                _smartTipAvailableList = value;
                OnPropertyChanged("SmartTipAvailableList");
            }
        }

        /// <summary>
        /// Must never be null when saving or checking for changes, because SaveOp and isEditDirty
        /// read its TipCode. The reset paths set it to the entry at index 0.
        /// </summary>
        public SmartTipInfo SmartTipSelected
        {
            get { return _smartTipSelected; }
            set
            {
                _smartTipSelected = value;
                OnPropertyChanged("SmartTipSelected");
            }
        }

        #endregion

        /// <summary>
        /// Bound to the name box's editability. NewOp enables it and EditOp disables it, and
        /// ResetAcquisitionDefaults clears the name only while it is enabled.
        /// </summary>
        public bool NameEditEnabled
        {
            get { return _nameEditEnabled; }
            set
            {
                _nameEditEnabled = value;
                OnPropertyChanged("NameEditEnabled");
            }
        }

        public int SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                _selectedTab = value;
                OnPropertyChanged("SelectedTab");
            }
        }

        /// <summary>
        /// Appends the fixed library entries to AvailableAndStandardIdentList. Callers rebuild that
        /// list first, so each entry is added once per rebuild.
        /// </summary>
        public void AddLicensedLibraries()
        {
            BuildUspList();
            BuildBelteviaList();
        }
        /// <summary>
        /// Adds a fixed entry with a constant Guid and version -1, with no further adapter
        /// arguments. GenerateReport does not reload the name and version of entries at version -1.
        /// </summary>
        private void BuildUspList()
        {
            Library lib = new Library();
            lib.Id = new Guid("9B1B0056-7996-4607-AD86-795383F92ADC");
            lib.Name = "USP";
            lib.Version = -1;
            AvailableAndStandardIdentList.Add(new LibraryAdapter(lib, null, null));
        }
        private void BuildBelteviaList()
        {
        }

        #region Import/Export
        /// <summary>
        /// Exports the selected procedures through the controller and shows a failure message when
        /// the controller returns false. With nothing selected, the outcome depends on the
        /// controller.
        /// </summary>
        private void Export(object param)
        {
            var exported = false;
            if (SelectedOperatingProcedures != null)
            {
                exported = OpController.Export(SelectedOperatingProcedures, !EngineeringMode);
            }
            if (!exported)
            {
                _messageWindows.CymenexMessageOkay(ViewModelStrings.EXPORT, ViewModelStrings.EXPORT_FAILED);
            }
        }
        /// <summary>
        /// Reads the procedures on a background task. When any were read, a progress dialog stays
        /// open while they are inserted, also on a background task. The list is reloaded when the
        /// final result has no error; otherwise the error text is shown.
        /// </summary>
        private async void Import(object param)
        {
            var operatingProcedures = new Tuple<List<OperatingProcedure>, ERR>(new List<OperatingProcedure>(), new ERR(false) { IsAnError = true });

            await Task.Factory.StartNew(() =>
            {
                operatingProcedures = OpController.Import(!EngineeringMode);
            });

            if (operatingProcedures.Item1.Count > 0)
            {
                var messageViewModel = new MessageWindowViewModel
                {
                    IsIndeterminate = true,
                    TitleDecorator = new WpfTextDecorator
                    {
                        Text = ViewModelStrings.OP_IMPORT,
                        FontWeight = FontWeights.Bold,
                        FontSize = 20
                    },
                    MessageDecorator = new WpfTextDecorator
                    {
                        Text = ViewModelStrings.OP_IMPORT_MESSAGE,
                        FontWeight = FontWeights.SemiBold,
                        FontSize = 14
                    },
                    AffirmativeVisibility = false,
                    ProgressVisible = true
                };
                // The progress dialog is shown without blocking, so the insert below can run while
                // it is open; it is closed once the insert task finishes.
                _dialogService.Show(this, messageViewModel);

                await Task.Factory.StartNew(() =>
                {
                    operatingProcedures = OpController.InsertOperatingProcedures(operatingProcedures);
                });

                messageViewModel.CloseDialog();
            }

            if (!operatingProcedures.Item2.IsAnError)
            {
                updateOpGuidItems();
            }
            else
            {
                _messageWindows.CymenexMessageOkay(ViewModelStrings.IMPORT,
                    $"{ViewModelStrings.IMPORT_FAILED}: {operatingProcedures.Item2.ErrorMessage}");
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the list from every procedure the controller returns, replacing the collection
        /// so the view rebinds, and then refreshes the button states. Reading OpController here
        /// also refreshes _opController.
        /// </summary>
        public void updateOpGuidItems()
        {
            if (OpController != null)
            {
                OpGuidItems = new ObservableCollection<OpAdapter>(OpController.GetAll());
                UpDateOPManagerButtonEnabled();
            }
        }

        private void UpDateOPManagerButtonEnabled()
        {
            OnNamedPropertyChanged("EditOpEnabled");
            OnNamedPropertyChanged("ArchiveEnabled");
        }

        /// <summary>
        /// Edit is enabled when at least one procedure is selected.
        /// </summary>
        public bool EditOpEnabled
        {
            get { return _selectedOperatingProcedures != null && _selectedOperatingProcedures.Any(); }
        }

        /// <summary>
        /// Archive is enabled only when at least one procedure is selected and every selected one
        /// is at signature level 0. A single signed procedure disables it for the whole selection.
        /// </summary>
        public bool ArchiveEnabled
        {
            get
            {
                if (_selectedOperatingProcedures != null && _selectedOperatingProcedures.Any())
                {
                    foreach (var op in _selectedOperatingProcedures)
                    {
                        if (op.SignatureLevel != 0)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Level-one signing is offered for a current procedure unless it is already at level 2.
        /// </summary>
        public bool CanSignLevelOne
        {
            get { return _currentOp != null ? _currentOp.SignatureLevel != 2 : false; }
        }
        /// <summary>
        /// Level-two signing is offered only once the current procedure has a signature level above
        /// 0.
        /// </summary>
        public bool CanSignLevelTwo
        {
            get { return _currentOp != null ? _currentOp.SignatureLevel > 0 : false; }
        }
        /// <summary>
        /// Fills in the display names and versions of referenced training sets and libraries on the
        /// adapter's procedure before the report is generated. A missing training set or library is
        /// renamed to the not-found text with version 1. Libraries stored with version -1 keep
        /// their stored name. These names are written into the adapter's procedure object.
        /// </summary>
        private void GenerateReport(object param)
        {
            if (param is OpAdapter operatingProcedure)
            {
                var signatures = OpController.GetAllSignatures(operatingProcedure.Op.Guid, operatingProcedure.Op.Version)
                    .Select(dbBaseSignature => new SignatureAdapter(dbBaseSignature.Level, dbBaseSignature.Created, dbBaseSignature.User,
                        dbBaseSignature.UserName, dbBaseSignature.Reason, dbBaseSignature.Comment))
                    .ToList();

                if (operatingProcedure.Op.Verification != null)
                {
                    if (OpController.TrainingReferenceExist(operatingProcedure.Op.Verification.TrainingSet))
                    {
                        var lib = Controllers.ComplianceController.Singleton().TrainingSetsController.Load(operatingProcedure.Op.Verification.TrainingSet);
                        operatingProcedure.Op.Verification.TrainingSetName = lib.Name;
                        operatingProcedure.Op.Verification.Version = lib.Version;
                    }
                    else
                    {
                        operatingProcedure.Op.Verification.TrainingSetName = OPStrings.ModelDNE;
                        operatingProcedure.Op.Verification.Version = 1;
                    }
                }
                if (operatingProcedure.Op.Identification != null)
                {
                    foreach (var libraryGuid in operatingProcedure.Op.Identification.Libraries)
                    {
                        if (OpController.LibReferenceExist(libraryGuid.Id))
                        {
                            if (libraryGuid.Version != -1)
                            {
                                var lib = Controllers.ComplianceController.Singleton().LibraryController
                                    .Load(libraryGuid.Id);
                                libraryGuid.Name = lib.Name;
                                libraryGuid.Version = lib.Version;
                            }
                        }
                        else
                        {
                            libraryGuid.Name = OPStrings.LibDNE;
                            libraryGuid.Version = 1;
                        }
                    }
                }
                OpController.GenerateReport(signatures, operatingProcedure.Op);
            }
        }
        /// <summary>
        /// Weak subscription, as for login, so the auto-logout event source does not keep this view
        /// model alive.
        /// </summary>
        private void AutoLogoutListener(ThreadedEvent<EventArgs> source)
        {
            WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source, "Event", AutoLogoutHandler);
        }

        /// <summary>
        /// On auto-logout, closes the last selection popup if one was opened; the editor and the
        /// list are left as they are.
        /// </summary>
        private void AutoLogoutHandler(object sender, EventArgs e)
        {
            _samplesWindow?.Close();
        }
    }
}
