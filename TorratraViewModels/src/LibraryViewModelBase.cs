using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ComplianceWpf.ViewModels;
using ComplianceWpf.WpfObjects;
using Controllers;
using Infragistics.Windows.DataPresenter;
using MvvmDialogs;
using Torratra.Common;
using Torratra.Compliance;
using Torratra.DataTypes;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.Sample;
using Torratra.Helpers;
using WpfComponents;
using WpfComponents.BaseWpfControls;
using WpfComponents.BaseWpfDecorators;
using WpfComponents.SubWindows;
using WpfComponents.UserControls.Libraries;
using WpfComponents.WpfStrings;

namespace Torratra.ViewModels
{
    /// <summary>
    /// The select and edit screens of libraries and training sets: the derived class gives the
    /// controller, the messages and the screen changes.
    /// </summary>
    public abstract class LibraryViewModelBase : ViewModelBase
    {
        private const string _logger = "Torratra.ViewModels.LibraryViewModelBase";
        private readonly IDialogService _dialogService;
        private ObservableCollection<LibraryAdapter> _dataGridLibraries;
        private LibraryAdapter _currentLibrary;
        protected List<LibrarySample> _currentSamples = new List<LibrarySample>();
        protected LibrarySample _currentSample;
        private GenericPopupWindow _samplesWindow;
        private List<SampleAdapter> _samplesToAdd = new List<SampleAdapter>();
        private bool _canAdd;

        /// <summary>
        /// Used by the IoC container; leaves every member unset.
        /// </summary>
        protected LibraryViewModelBase()
        {
        }

        protected LibraryViewModelBase(MessageWindows messageWindows, IDialogService dialogService)
        {
            MessageWindows = messageWindows;
            _dialogService = dialogService;
            Libraries = new ObservableCollection<LibraryAdapter>();
            DataGridLibraries = new ObservableCollection<LibraryAdapter>();

            NewLibraryCommand = new RelayCommand<object>(NewLibrary);
            EditViewLibraryCommand = new RelayCommand<object>(EditViewLibrary);
            DeleteLibraryCommand = new RelayCommand<object>(DeleteLibrary);
            ImportLibraryDataCommand = new RelayCommand<object>(ImportLibraryData);
            ExportLibraryCommand = new RelayCommand<object>(ExportLibrary);
            DeleteLibrarySampleCommand = new RelayCommand<object>(DeleteLibrarySample);
            SaveCurrentLibraryCommand = new RelayCommand<object>(SaveCurrentLibrary);
            CloseCommand = new RelayCommand<object>(Close);
            AddSampleFromDatabaseCommand = new RelayCommand<object>(AddSampleFromDatabase);
            AddSelectedSamplesCommand = new RelayCommand<object>(AddSelectedSamples);
            SelectedSamplesChangedCommand = new RelayCommand<object>(SelectedSamplesChanged);
            WindowClosedCommand = new RelayCommand<object>(WindowClosed);
            SignLibraryLevelOneCommand = new RelayCommand<object>(SignLibraryLevelOne);
            SignLibraryLevelTwoCommand = new RelayCommand<object>(SignLibraryLevelTwo);
            WithdrawLibrarySignaturesCommand = new RelayCommand<object>(WithdrawLibrarySignatures);
            ViewLibrarySignaturesCommand = new RelayCommand<object>(ViewLibrarySignatures);
        }

        #region Properties
        protected abstract ILibraryController Controller { get; }

        public MessageWindows MessageWindows { get; }

        public ObservableCollection<LibraryAdapter> Libraries { get; }

        public ObservableCollection<LibraryAdapter> DataGridLibraries
        {
            get { return _dataGridLibraries; }
            set
            {
                _dataGridLibraries = value;
                OnPropertyChanged(nameof(DataGridLibraries));
            }
        }

        /// <summary>
        /// The library chosen on the select screen, and the one the edit screen shows.
        /// </summary>
        public LibraryAdapter CurrentLibrary
        {
            get { return _currentLibrary; }
            set
            {
                _currentLibrary = value;
                OnPropertyChanged(nameof(CurrentLibrary));
                OnNamedPropertyChanged(nameof(EditViewLibraryEnabled));
                OnNamedPropertyChanged(nameof(SignaturesEnabled));
                OnNamedPropertyChanged(nameof(IsReadOnly));
            }
        }

        public XamDataGrid LibrarySampleDataGrid { get; set; }
        public DataChartsUc LibrarySampleDataChart { get; set; }
        public UserControl ManagerUc { get; set; }
        public UserControl ViewerUc { get; set; }

        /// <summary>
        /// Set when samples are removed or a model is stored, and cleared on save; leaving the edit
        /// screen then asks first.
        /// </summary>
        public bool IsDirty { get; set; }

        public bool BaselineData { get; set; }

        /// <summary>
        /// The fewest samples the derived class accepts before saving.
        /// </summary>
        public int MinLibraryCount { get; set; }

        /// <summary>
        /// With the engineering configuration present, import and export are not protected.
        /// </summary>
        public bool EngineeringMode { get; set; }

        public bool EditViewLibraryEnabled => CurrentLibrary != null;

        public bool DeleteSelectedEnabled => _currentSamples.Any() && !IsReadOnly;

        /// <summary>
        /// Only a stored library is signed, or has signatures to withdraw or view.
        /// </summary>
        public bool SignaturesEnabled => CurrentLibrary != null && Controller.LibraryExists(CurrentLibrary.Library.Id);

        /// <summary>
        /// A signed library opens read-only, as a signed procedure does: nothing in it is changed
        /// or saved until its signatures are withdrawn.
        /// </summary>
        public bool IsReadOnly => SignaturesEnabled && Controller.GetAllSignatures(CurrentLibrary.Library.Id).Any();

        /// <summary>
        /// The audit actions the controller handles for a new library and for its next version.
        /// </summary>
        protected virtual EventAction CreatedAction => EventAction.OBJECT_CREATED;

        protected virtual EventAction UpdatedAction => EventAction.OBJECT_UPDATED;

        /// <summary>
        /// The stored samples offered by the sample list window.
        /// </summary>
        public List<SampleAdapter> SamplesAvailableList { get; private set; }

        /// <summary>
        /// True while samples are picked in the sample list window.
        /// </summary>
        public bool CanAdd
        {
            get { return _canAdd; }
            set
            {
                _canAdd = value;
                OnPropertyChanged(nameof(CanAdd));
            }
        }

        public RelayCommand<object> NewLibraryCommand { get; }
        public RelayCommand<object> EditViewLibraryCommand { get; }
        public RelayCommand<object> DeleteLibraryCommand { get; }
        public RelayCommand<object> ImportLibraryDataCommand { get; }
        public RelayCommand<object> ExportLibraryCommand { get; }
        public RelayCommand<object> DeleteLibrarySampleCommand { get; }
        public RelayCommand<object> SaveCurrentLibraryCommand { get; }
        public RelayCommand<object> CloseCommand { get; }
        public RelayCommand<object> AddSampleFromDatabaseCommand { get; }
        public RelayCommand<object> AddSelectedSamplesCommand { get; }
        public RelayCommand<object> SelectedSamplesChangedCommand { get; }
        public RelayCommand<object> WindowClosedCommand { get; }
        public RelayCommand<object> SignLibraryLevelOneCommand { get; }
        public RelayCommand<object> SignLibraryLevelTwoCommand { get; }
        public RelayCommand<object> WithdrawLibrarySignaturesCommand { get; }
        public RelayCommand<object> ViewLibrarySignaturesCommand { get; }
        #endregion

        #region Data
        /// <summary>
        /// Loads the stored libraries into Libraries and DataGridLibraries.
        /// </summary>
        public abstract void InitiateData();

        public abstract void SetActiveToFirst();

        public abstract void SetActiveToId(Guid id);

        public void ClearData()
        {
            Libraries.Clear();
            DataGridLibraries = new ObservableCollection<LibraryAdapter>();
            _currentSamples.Clear();
            _currentSample = null;
            OnNamedPropertyChanged(nameof(DeleteSelectedEnabled));
        }

        /// <summary>
        /// Reloads the stored libraries when the source is raised (a revert in the archive viewer).
        /// Weak subscription, so the controller's event does not keep this view model alive.
        /// </summary>
        public void RefreshItemsListener(ThreadedEvent<EventArgs> source)
        {
            WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source, "Event", RefreshItemsHandler);
        }

        private void RefreshItemsHandler(object sender, EventArgs args)
        {
            InitiateData();
        }

        /// <summary>
        /// Draws the selected samples of the current library.
        /// </summary>
        public bool UpdateChart()
        {
            LibrarySampleDataChart.ViewModel.ClearAllSeries();
            LibrarySampleDataChart.ViewModel.AddSeries(_currentSamples);
            return true;
        }

        /// <summary>
        /// Saves the current library as a new one or as the next version of a stored one. The name
        /// must be valid and not taken by another library; otherwise FailedSaveMessage shows and
        /// nothing is saved. A signed library is not saved.
        /// </summary>
        public bool SaveCurrentLib()
        {
            if (CurrentLibrary == null || IsReadOnly)
            {
                return false;
            }

            var library = CurrentLibrary.Library;
            if (!Rules.ValidateGenericName(library.Name)
                || Libraries.Any(l => l.Library.Id != library.Id && l.Name == library.Name))
            {
                FailedSaveMessage();
                return false;
            }

            if (!PreSaveSteps())
            {
                return false;
            }

            var saved = Controller.LibraryExists(library.Id)
                ? Controller.Update(library, UpdatedAction)
                : Controller.Create(library, CreatedAction);
            if (saved)
            {
                IsDirty = false;
                InitiateData();
            }
            return saved;
        }

        /// <summary>
        /// True when the edit screen may be left: nothing changed, or the user discards the
        /// changes, which reloads the stored libraries.
        /// </summary>
        public bool Close()
        {
            if (!IsDirty)
            {
                return true;
            }

            if (!DiscardChanges())
            {
                return false;
            }

            IsDirty = false;
            CurrentLibrary = null;
            InitiateData();
            return true;
        }
        #endregion

        #region Commands
        internal virtual void NewLibrary(object param)
        {
            CurrentLibrary = new LibraryAdapter(new Library(), null, null);
            IsDirty = false;
            _currentSamples.Clear();
            UpdateChart();
            OnNamedPropertyChanged(nameof(DeleteSelectedEnabled));
        }

        protected virtual void EditViewLibrary(object param)
        {
            IsDirty = false;
            _currentSamples.Clear();
            UpdateChart();
            OnNamedPropertyChanged(nameof(DeleteSelectedEnabled));
        }

        protected abstract void Close(object param);

        protected abstract void SaveCurrentLibrary(object param);

        private void DeleteLibrary(object param)
        {
            var selected = ConvertViewItems.SelectedLibraryConverter(param).ToList();
            if (selected.Any() && QuestionDelete(selected))
            {
                foreach (var library in selected)
                {
                    Controller.Delete(library.Library);
                }
                InitiateData();
            }
        }

        private void ExportLibrary(object param)
        {
            var selected = ConvertViewItems.SelectedLibraryConverter(param).ToList();
            if (!selected.Any() || !Controller.Export(selected, !EngineeringMode))
            {
                MessageWindows.CymenexMessageOkay(ViewModelStrings.EXPORT, ViewModelStrings.EXPORT_FAILED);
            }
        }

        /// <summary>
        /// Reads the chosen files on a worker thread, then stores them with a progress message
        /// open.
        /// </summary>
        private async void ImportLibraryData(object param)
        {
            var libraries = await Task.Run(() => Controller.Import(!EngineeringMode));

            if (libraries.Item1.Count > 0)
            {
                var messageViewModel = new MessageWindowViewModel
                {
                    IsIndeterminate = true,
                    TitleDecorator = new WpfTextDecorator { Text = ViewModelStrings.IMPORT },
                    MessageDecorator = new WpfTextDecorator { Text = ViewModelStrings.Import_PleaseWait },
                    AffirmativeVisibility = false,
                    ProgressVisible = true
                };
                _dialogService.Show(this, messageViewModel);
                libraries = await Task.Run(() => Controller.InsertLibraries(libraries));
                messageViewModel.CloseDialog();
            }

            if (libraries.Item2.IsAnError)
            {
                MessageWindows.CymenexMessageOkay(ViewModelStrings.IMPORT,
                    $"{ViewModelStrings.IMPORT_FAILED}: {libraries.Item2.ErrorMessage}");
            }
            InitiateData();
        }

        private void DeleteLibrarySample(object param)
        {
            if (CurrentLibrary == null || !_currentSamples.Any() || !DeleteSampleQuestion())
            {
                return;
            }

            foreach (var sample in _currentSamples)
            {
                IsDirty |= Controller.RemoveSample(CurrentLibrary.Library, sample.SampleId);
            }
            _currentSamples.Clear();
            UpdateChart();
            // The library holds a new sample list, so the grid reads it again.
            OnNamedPropertyChanged(nameof(CurrentLibrary));
            OnNamedPropertyChanged(nameof(DeleteSelectedEnabled));
        }

        /// <summary>
        /// Opens the list of stored samples; the picked ones are added to the current library.
        /// </summary>
        private void AddSampleFromDatabase(object param)
        {
            if (CurrentLibrary == null)
            {
                return;
            }

            SamplesAvailableList = ComplianceController.Singleton().SampleController.GetAll();
            _samplesToAdd.Clear();
            CanAdd = false;

            _samplesWindow = new GenericPopupWindow(this)
            {
                Owner = Application.Current.MainWindow,
                Width = 540,
                Height = 500,
                MinWidth = 540,
                MinHeight = 500,
                Title = ViewModelStrings.DATABASE_SAMPLES,
                IsMinButtonEnabled = false,
                IsCloseButtonEnabled = true,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = this,
                Resources = Application.Current.Resources
            };
            var control = new SamplesListUc { DataContext = this };
            ComplianceController.Singleton().ResetTimerListener(control.Event);
            _samplesWindow.Content = control;

            _samplesWindow.ShowDialog();
        }

        private void SelectedSamplesChanged(object param)
        {
            if (param != null)
            {
                _samplesToAdd = ConvertViewItems.SelectedSampleAdaptersConverter(param);
                CanAdd = _samplesToAdd.Any();
            }
        }

        /// <summary>
        /// Samples the library holds already are skipped.
        /// </summary>
        private void AddSelectedSamples(object param)
        {
            foreach (var sample in _samplesToAdd)
            {
                IsDirty |= Controller.AddSample(CurrentLibrary.Library, sample.Sample) != null;
            }
            // A new sample list, so the grid reads it again.
            CurrentLibrary.Library.Samples = CurrentLibrary.Library.Samples.ToList();
            OnNamedPropertyChanged(nameof(CurrentLibrary));
            _samplesWindow.Close();
        }

        private void WindowClosed(object param)
        {
            _samplesWindow.Close();
        }

        private void SignLibraryLevelOne(object param)
        {
            SignLibrary(ESignatureLevel.Level1);
        }

        private void SignLibraryLevelTwo(object param)
        {
            SignLibrary(ESignatureLevel.Level2);
        }

        /// <summary>
        /// Signs the stored version of the current library; the list is read again afterwards.
        /// </summary>
        private void SignLibrary(int level)
        {
            if (!SignaturesEnabled)
            {
                return;
            }

            var window = new SignatureWindow(level)
            {
                Height = 330,
                Width = 220,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            if (window.ShowSignatureWindow())
            {
                var vm = (SignatureViewModel)window.DataContext;
                Controller.ApplySignature(vm.UserNameDecorator.Text, vm.Reason, vm.CommentTextBoxDecorator.Text,
                    CurrentLibrary.Library.Id, vm.PasswordDecorator.PasswordBox.SecurePassword, level, MessageWindows);
                InitiateData();
                OnNamedPropertyChanged(nameof(IsReadOnly));
            }
        }

        private void WithdrawLibrarySignatures(object param)
        {
            if (!SignaturesEnabled)
            {
                return;
            }

            var window = new SignatureWindow(ESignatureLevel.None)
            {
                Height = 330,
                Width = 220,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            if (window.ShowSignatureWindow())
            {
                var vm = (SignatureViewModel)window.DataContext;
                Controller.WithdrawSignatures(vm.UserNameDecorator.Text, vm.Reason, vm.CommentTextBoxDecorator.Text,
                    CurrentLibrary.Library.Id, vm.PasswordDecorator.PasswordBox.SecurePassword, MessageWindows);
                InitiateData();
                OnNamedPropertyChanged(nameof(IsReadOnly));
            }
        }

        private void ViewLibrarySignatures(object param)
        {
            if (!SignaturesEnabled)
            {
                return;
            }

            var viewer = new SignatureViewerWindow(
                Controller.GetAllSignatures(CurrentLibrary.Library.Id)
                    .Select(signature => new SignatureAdapter(signature.Level, signature.Created, signature.User,
                        signature.UserName, signature.Reason, signature.Comment))
                    .ToList());
            viewer.ShowDialog();
        }
        #endregion

        #region Questions
        protected virtual bool PreSaveSteps()
        {
            return true;
        }

        protected virtual void FailedSaveMessage()
        {
            MessageWindows.CymenexMessageOkay(ViewModelStrings.SAVE_FAILURE, ViewModelStrings.INVALID_NAME);
        }

        protected virtual bool DiscardChanges()
        {
            return MessageWindows.CymenexMessageOkayCancel(ViewModelStrings.LIBRARIES, WpfDialogStrings.DiscardChanges);
        }

        /// <summary>
        /// Signed libraries are not deleted.
        /// </summary>
        protected virtual bool QuestionDelete(List<LibraryAdapter> libraryAdapters)
        {
            if (libraryAdapters.All(x => x.LevelOneIdStrings.Count == 0 && x.LevelTwoIdStrings.Count == 0))
            {
                return MessageWindows.CymenexMessageOkayCancel(ViewModelStrings.LIBRARIES, WpfDialogStrings.CanAffectOp);
            }

            MessageWindows.CymenexMessageOkay(ViewModelStrings.LIBRARIES, ViewModelStrings.LIBRARY_CANNOTDELETE_SIGNATURESPRESENT);
            return false;
        }

        protected virtual bool DeleteSampleQuestion()
        {
            return MessageWindows.CymenexMessageOkayCancel(ViewModelStrings.SAMPLE_DELETE, ViewModelStrings.SAMPLE_DELETE_QUESTION);
        }
        #endregion
    }
}
