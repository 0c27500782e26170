/*
 * Backs a library viewer and editor view by exposing bold caption labels, value displays and
 * editable boxes as decorator objects for a view to bind to. It also holds mode and permission
 * flags that raise change notifications, and a set of relay commands. The constructor builds the
 * labels, then the value fields, then the commands, so every decorator and wired command exists
 * before a view reads them. Switching IsEditingMode picks the caption shown in ModeText, and
 * ModeText's setter raises the notification.
 */
using System.Windows;
using WpfComponents.BaseWpfDecorators;
using Torratra.Helpers;

namespace WpfComponents.UserControls.Libraries.ViewModel
{
    public class LibraryViewerVm : ViewModelBase
    {
        /// <summary>
        /// Backing field for ModeText, written in this class only through the ModeText setter, so
        /// every change is announced.
        /// </summary>
        private string _modeText;
        /// <summary>
        /// Holds the current mode; the IsEditingMode setter derives ModeText from it each time it
        /// is assigned.
        /// </summary>
        private bool _isEditMode;
        private bool _canAdd;
        private bool _canDelete;
        private bool _isDirty;

        /// <summary>
        /// The order matters only in that all three steps finish before the instance is returned,
        /// so bindings never see null decorators or null wired commands.
        /// </summary>
        public LibraryViewerVm()
        {
            InitLabels();
            InitInputs();
            InitRelayCommands();
        }

        #region Properties
        /// <summary>
        /// Plain auto-property; assigning it raises no change notification, so a view bound to it
        /// must read it after it is set.
        /// </summary>
        public ILibraryController Controller { get; set; }
        public string ModeText
        {
            get { return _modeText; }
            set { _modeText = value; OnPropertyChanged(nameof(ModeText)); }
        }
        public bool IsEditingMode
        {
            get { return _isEditMode; }
            // Assigning true sets ModeText to the EDIT_LIBRARY caption and false sets the
            // NEW_LIBRARY caption; the ModeText setter then raises the notification a bound
            // caption needs.
            set {
                _isEditMode = value;
                ModeText = _isEditMode? WpfStrings.LibraryStrings.EDIT_LIBRARY : WpfStrings.LibraryStrings.NEW_LIBRARY;
            }
        }
        /// <summary>
        /// Each of these setters raises its notification on every assignment, even when the new
        /// value equals the old one.
        /// </summary>
        public bool CanAdd { get { return _canAdd; } set { _canAdd = value; OnPropertyChanged(nameof(CanAdd)); } }
        public bool CanDelete { get { return _canDelete; } set { _canDelete = value; OnPropertyChanged(nameof(CanDelete)); } }
        public bool IsDirty { get { return _isDirty; } set {_isDirty = value; OnPropertyChanged(nameof(IsDirty)); } }
        #endregion
        #region Labels
        /// <summary>
        /// Caption decorators are created once in InitLabels, and their setters are private, so a
        /// view binds to fixed instances and any later change goes through their members rather
        /// than replacement.
        /// </summary>
        public WpfTextDecorator CurrentLibraryNameLabel { get; private set; }
        public WpfTextDecorator CurrentLibraryVersionLabel { get; private set; }
        public WpfTextDecorator CurrentLibraryCreatedLabel { get; private set; }
        public WpfTextDecorator CurrentLibrarySignatureLabel { get; private set; }
        public WpfTextDecorator CurrentLibraryLastModifiedLabel { get; private set; }
        public WpfTextDecorator CurrentLibraryCountLabel { get; private set; }
        public WpfTextDecorator CurrentLibraryDescriptionLabel { get; private set; }
        public WpfTextDecorator ReadonlyLabel { get; private set; }
        /// <summary>
        /// Every caption gets its text from WpfStrings.LibraryStrings and SemiBold weight, giving
        /// the captions a uniform look.
        /// </summary>
        private void InitLabels()
        {
            CurrentLibraryNameLabel = new WpfTextDecorator() {Text = WpfStrings.LibraryStrings.NAME, FontWeight = FontWeights.SemiBold };
            CurrentLibraryDescriptionLabel = new WpfTextDecorator() {Text = WpfStrings.LibraryStrings.DESCRIPTION, FontWeight = FontWeights.SemiBold };
            CurrentLibraryLastModifiedLabel = new WpfTextDecorator() { Text = WpfStrings.LibraryStrings.LAST_MODIFIED, FontWeight = FontWeights.SemiBold };
            CurrentLibraryCountLabel = new WpfTextDecorator() { Text = WpfStrings.LibraryStrings.COUNT, FontWeight = FontWeights.SemiBold };
            CurrentLibraryVersionLabel = new WpfTextDecorator() { Text = WpfStrings.LibraryStrings.VERSION, FontWeight = FontWeights.SemiBold };
            CurrentLibraryCreatedLabel = new WpfTextDecorator() { Text = WpfStrings.LibraryStrings.CREATED, FontWeight = FontWeights.SemiBold };
            CurrentLibrarySignatureLabel = new WpfTextDecorator() { Text = WpfStrings.LibraryStrings.SIGNATURE, FontWeight = FontWeights.SemiBold };
            // Starts collapsed, so the read-only caption stays hidden and takes no layout space
            // until code sets its Visibility.
            ReadonlyLabel = new WpfTextDecorator()
            {
                Text = WpfStrings.LibraryStrings.READONLY,
                Visibility = Visibility.Collapsed,
                FontWeight = FontWeights.SemiBold
            };
        }
        #endregion
        #region Inputs
        /// <summary>
        /// Name and description use the text-box decorator, while the other value fields use the
        /// same text decorator as the captions.
        /// </summary>
        public WpfTextBoxDecorator CurrentLibraryNameBox { get; private set; }
        public WpfTextDecorator CurrentLibraryVersionBox { get; private set; }
        public WpfTextDecorator CurrentLibraryCreatedBox { get; private set; }
        public WpfTextDecorator CurrentLibrarySignatureBox { get; private set; }
        public WpfTextDecorator CurrentLibraryLastModifiedBox { get; private set; }
        public WpfTextDecorator CurrentLibraryCountBox { get; private set; }
        public WpfTextBoxDecorator CurrentLibraryDescriptionBox { get; private set; }

        /// <summary>
        /// Creates every value field with default properties; their text stays unset until code
        /// fills them.
        /// </summary>
        private void InitInputs()
        {
            CurrentLibraryNameBox = new WpfTextBoxDecorator();
            CurrentLibraryVersionBox = new WpfTextDecorator();
            CurrentLibraryCreatedBox = new WpfTextDecorator();
            CurrentLibrarySignatureBox = new WpfTextDecorator();
            CurrentLibraryLastModifiedBox = new WpfTextDecorator();
            CurrentLibraryCountBox = new WpfTextDecorator();
            CurrentLibraryDescriptionBox = new WpfTextBoxDecorator();
        }
        #endregion
        public RelayCommand<object> WindowClosedCommand { get; set; }
        private void WindowClose(object obj)
        {
        }
        public RelayCommand<object> DeleteLibrarySampleCommand { get; set; }
        private void DeleteLibrarySample(object obj)
        {

        }
        public RelayCommand<object> SelectedSamplesChangedCommand { get; set; }
        private void SelectedSamplesChanged(object param)
        {

        }
        public RelayCommand<object> AddSelectedSamplesCommand { get; set; }
        /// <summary>
        /// Returns false for any argument; passed as the canExecute predicate of
        /// AddSelectedSamplesCommand, it makes that command report that it cannot execute.
        /// </summary>
        private bool CanAddSelectedSamples(object o) => false;
        private void AddSelectedSamples(object obj)
        {

        }
        public RelayCommand<object> ClearSelectedSamplesCommand { get; set; }
        public RelayCommand<object> UpdateSelectedLibraryCommand { get; set; }
        private void UpdateSelectedLibrary(object param)
        {

        }
        public RelayCommand<object> AddSampleFromDatabaseCommand { get; set; }
        private void AddSampleFromDatabase(object param)
        {

        }
        public RelayCommand<object> SaveCurrentLibraryCommand { get; set; }
        private void SaveCurrentLibrary(object param)
        {
            
        }

        #region LibraryInfoModelCommands
        /// <summary>
        /// These commands are not created in InitRelayCommands, so they stay null unless they are
        /// assigned through their public setters.
        /// </summary>
        public RelayCommand<object> CloseCommand { get; set; }
        public RelayCommand<object> ViewLibrarySignaturesCommand { get; set; }
        public RelayCommand<object> SignLibraryLevelOneCommand { get; set; }
        public RelayCommand<object> SignLibraryLevelTwoCommand { get; set; }
        public RelayCommand<object> WithdrawLibrarySignaturesCommand { get; set; }
        #endregion
        #region LibraryManagerCommands

        public RelayCommand<object> NewLibraryCommand { get; set; }
        public RelayCommand<object> EditViewLibraryCommand { get; set; }
        public RelayCommand<object> DeleteLibraryCommand { get; set; }
        public RelayCommand<object> SaveAsLibraryCommand { get; set; }
        private bool CanSaveAsLibrary(object o) => false;

        public RelayCommand<object> ImportLibraryDataCommand { get; set; }
        public RelayCommand<object> ExportLibraryCommand { get; set; }
        private bool CanExportLibrary(object o) => false;
        #endregion
        #region LibrarySampleEditorCommands
        private void UpdateSelectedSample(object param)
        {

        }
        public RelayCommand<object> UpdateSelectedSampleCommand { get; set; }
        #endregion

        /// <summary>
        /// Wires eight commands to their private handlers; only AddSelectedSamplesCommand also
        /// receives a canExecute predicate, while the others use the single-argument constructor.
        /// </summary>
        private void InitRelayCommands()
        {
            DeleteLibrarySampleCommand = new RelayCommand<object>(DeleteLibrarySample);
            SelectedSamplesChangedCommand = new RelayCommand<object>(SelectedSamplesChanged);
            AddSelectedSamplesCommand = new RelayCommand<object>(AddSelectedSamples, CanAddSelectedSamples);
            WindowClosedCommand = new RelayCommand<object>(WindowClose);
            AddSampleFromDatabaseCommand = new RelayCommand<object>(AddSampleFromDatabase);
            SaveCurrentLibraryCommand = new RelayCommand<object>(SaveCurrentLibrary);
            UpdateSelectedSampleCommand = new RelayCommand<object>(UpdateSelectedSample);
            UpdateSelectedLibraryCommand = new RelayCommand<object>(UpdateSelectedLibrary);
        }
    }
}
