/*
 * Lists archived samples, libraries, training sets and operating procedures, and lets the user
 * revert any one of them after entering a comment. Each list is read from the matching controller
 * on the shared ComplianceController singleton when the view model is built. A list is read again
 * only after a confirmed revert of that kind. Every revert deserializes the archived JSON, sets
 * its version to the highest stored one, and asks for a comment in a SaveCommentWindow. It then
 * hands that comment to the controller, calls Revert and raises the controller's refresh event. An
 * auto-logout event closes the archive viewer window.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Controllers;
using Torratra.Common;
using Torratra.Compliance.Resources;
using Torratra.DataTypes;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.Sample;
using Torratra.DataTypes.VirtualObjects;
using Torratra.Helpers;
using WpfComponents;
using ComplianceWpf.WpfObjects;

namespace ComplianceWpf.ViewModels
{
  internal class ArchiveViewModel : ViewModelBase
  {
    /// <summary>
    /// These are backing fields for the four bound lists. Each setter replaces the whole collection
    /// and raises PropertyChanged, so the view rebinds to a new list instead of tracking item
    /// changes.
    /// </summary>
    private ObservableCollection<DbArchiveSample> _archiveSamples;
    private ObservableCollection<DbArchiveLibrary> _archiveLibrary;
    private ObservableCollection<DbArchiveTraining> _archiveTrainingSets;
    private ObservableCollection<DbArchivedOp> _archiveOps;
    private readonly MessageWindows _messageWindows;
    private readonly ArchiveViewerWindow _archiveViewerWindow;

    public ArchiveViewModel(MessageWindows messageWindows, ArchiveViewerWindow archiveViewerWindow)
    {
      // Each list is a snapshot of GetAllArchived taken at construction. Archive changes made
      // elsewhere are not seen until a revert here reloads that one list.
      ArchiveSamples = new ObservableCollection<DbArchiveSample>(ComplianceController.Singleton().SampleController
          .GetAllArchived());
      ArchiveLibraries = new ObservableCollection<DbArchiveLibrary>(ComplianceController.Singleton().LibraryController
          .GetAllArchived());
      ArchiveTrainingSets = new ObservableCollection<DbArchiveTraining>(ComplianceController.Singleton().TrainingSetsController
          .GetAllArchived());
      ArchiveOperatingProcedures = new ObservableCollection<DbArchivedOp>(ComplianceController.Singleton().OpController
          .GetAllArchived());
      _messageWindows = messageWindows;
      _archiveViewerWindow = archiveViewerWindow;
      // Every command receives the selected row as an untyped parameter. The handlers cast it and
      // do nothing when it is null or of another type.
      RevertSampleCommand = new RelayCommand<object>(RevertSample);
      RevertLibraryCommand = new RelayCommand<object>(RevertLibrary);
      RevertTrainingSetCommand = new RelayCommand<object>(RevertTrainingSet);
      RevertOpCommand = new RelayCommand<object>(RevertOp);
      // The subscription is weak, so the users controller's auto-logout event does not keep this
      // view model alive.
      AutoLogoutListener(ComplianceController.Singleton().UsersController.AutoLogoutEvent);
    }

    public RelayCommand<object> RevertSampleCommand { get; set; }
    public RelayCommand<object> RevertLibraryCommand { get; set; }
    public RelayCommand<object> RevertTrainingSetCommand { get; set; }
    public RelayCommand<object> RevertOpCommand { get; set; }

    public ObservableCollection<DbArchiveSample> ArchiveSamples
    {
      get { return _archiveSamples; }
      set
      {
        _archiveSamples = value;
        OnPropertyChanged("ArchiveSamples");
      }
    }
    public ObservableCollection<DbArchiveLibrary> ArchiveLibraries
    {
      get { return _archiveLibrary; }
      set
      {
        _archiveLibrary = value;
        OnPropertyChanged("ArchiveLibraries");
      }
    }
    public ObservableCollection<DbArchiveTraining> ArchiveTrainingSets
    {
      get { return _archiveTrainingSets; }
      set
      {
        _archiveTrainingSets = value;
        OnPropertyChanged("ArchiveTrainingSets");
      }
    }
    public ObservableCollection<DbArchivedOp> ArchiveOperatingProcedures
    {
      get { return _archiveOps; }
      set
      {
        _archiveOps = value;
        OnPropertyChanged("ArchiveOperatingProcedures");
      }
    }

    private void RevertSample(object obj)
    {
      var archivedSample = obj as DbArchiveSample;
      if (archivedSample != null)
      {
        // The archived JSON is rebuilt into a Sample only for the comment window. Revert itself is
        // given the archived row, not this object.
        var sample = JsonTools.Deserialize<Sample>(archivedSample.Json);
        // The comment window displays Version + 1 for an item that is not new, so a highest stored
        // version of 3 is shown as 4.
        sample.Version = ComplianceController.Singleton().SampleController.GetHighestVersion(sample.SampleId);
        // Passing false marks the item as not new, and the window is centred on the application's
        // main window.
        var saveCommentWindow = new SaveCommentWindow(sample, false)
        {
          Owner = Application.Current.MainWindow,
          WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        // When ShowCommentWindow returns false, nothing is reverted, reloaded or refreshed.
        if (saveCommentWindow.ShowCommentWindow())
        {
          // The comment is read from the window's view model and stored on the controller before
          // Revert is called.
          var viewModel = (SaveCommentViewModel)saveCommentWindow.DataContext;
          ComplianceController.Singleton().SampleController.SaveComment = viewModel.DescriptionBox.Text;
          // A false result is reported with the resource strings for a signed item that cannot be
          // reverted. The list is still reloaded afterwards.
          if (!ComplianceController.Singleton().SampleController.Revert(archivedSample))
          {
            _messageWindows.CymenexMessageOkay(ComplianceWpfStrings.InvalidRevert, ComplianceWpfStrings.CantRevertSigned, "");
          }
          ArchiveSamples = new ObservableCollection<DbArchiveSample>(ComplianceController.Singleton().SampleController
              .GetAllArchived());
          // The sample refresh event carries the reverted sample's id, while the other three
          // handlers raise their refresh events without arguments.
          ComplianceController.Singleton().SampleController.RefreshEvent.Raise(new TypedEventArgs<object>(archivedSample.SampleId));
        }        
      }
    }

    private void RevertLibrary(object obj)
    {
      var archivedLibrary = obj as DbArchiveLibrary;
      if (archivedLibrary != null)
      {
        var library = JsonTools.Deserialize<Library>(archivedLibrary.Json);
        library.Version = ComplianceController.Singleton().LibraryController.GetHighestVersion(library.Id);
        var saveCommentWindow = new SaveCommentWindow(library, false)
        {
          Owner = Application.Current.MainWindow,
          WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        if (saveCommentWindow.ShowCommentWindow())
        {
          var viewModel = (SaveCommentViewModel)saveCommentWindow.DataContext;
          ComplianceController.Singleton().LibraryController.CurrentComment = viewModel.DescriptionBox.Text;
          if (!ComplianceController.Singleton().LibraryController.Revert(archivedLibrary))
          {
            _messageWindows.CymenexMessageOkay(ComplianceWpfStrings.InvalidRevert, ComplianceWpfStrings.CantRevertSigned, "");
          }
          ArchiveLibraries = new ObservableCollection<DbArchiveLibrary>(ComplianceController.Singleton().LibraryController
          .GetAllArchived());
          ComplianceController.Singleton().LibraryController.RefreshEvent.Raise();
        } 
      }
    }
    private void RevertTrainingSet(object obj)
    {
      var archivedTrainSets = obj as DbArchiveTraining;
      if (archivedTrainSets != null)
      {
        // Training sets are deserialized as Library objects. The comment window then shows
        // training set titles when TrainingSetModel is set.
        var trainSet = JsonTools.Deserialize<Library>(archivedTrainSets.Json);
        trainSet.Version = ComplianceController.Singleton().TrainingSetsController.GetHighestVersion(trainSet.Id);

        var saveCommentWindow = new SaveCommentWindow(trainSet, false)
        {
          Owner = Application.Current.MainWindow,
          WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        if (saveCommentWindow.ShowCommentWindow())
        {
          var viewModel = (SaveCommentViewModel)saveCommentWindow.DataContext;
          ComplianceController.Singleton().TrainingSetsController.CurrentComment = viewModel.DescriptionBox.Text;

          if (!ComplianceController.Singleton().TrainingSetsController.Revert(archivedTrainSets))
          {
            _messageWindows.CymenexMessageOkay(ComplianceWpfStrings.InvalidRevert, ComplianceWpfStrings.CantRevertSigned, "");
          }
          ArchiveTrainingSets = new ObservableCollection<DbArchiveTraining>(ComplianceController.Singleton().TrainingSetsController
          .GetAllArchived());
          ComplianceController.Singleton().TrainingSetsController.RefreshEvent.Raise();
        }
      }
    }
    private void RevertOp(object obj)
    {
      var archivedOp = obj as DbArchivedOp;
      if (archivedOp != null)
      {
        var op = JsonTools.Deserialize<OperatingProcedure>(archivedOp.Json);
        // Operating procedures look up their highest version by Guid instead of by an Id.
        op.Version = ComplianceController.Singleton().OpController.GetHighestVersion(op.Guid);

        var saveCommentWindow = new SaveCommentWindow(op, false)
        {
          Owner = Application.Current.MainWindow,
          WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        if (saveCommentWindow.ShowCommentWindow())
        {
          var viewModel = (SaveCommentViewModel)saveCommentWindow.DataContext;
          ComplianceController.Singleton().OpController.CurrentComment = viewModel.DescriptionBox.Text;
          if (!ComplianceController.Singleton().OpController.Revert(archivedOp))
          {
            _messageWindows.CymenexMessageOkay(ComplianceWpfStrings.InvalidRevert, ComplianceWpfStrings.CantRevertSigned, "");
          }
          ArchiveOperatingProcedures = new ObservableCollection<DbArchivedOp>(ComplianceController.Singleton().OpController
          .GetAllArchived());
          ComplianceController.Singleton().OpController.RefreshEvent.Raise();
        }
      }
    }

    private void AutoLogoutListener(ThreadedEvent<EventArgs> source)
    {
      // WeakEventManager finds the event by the name "Event" on the ThreadedEvent type, so
      // renaming that event breaks the subscription at run time.
      WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source,
          "Event", AutoLogoutHandler);
    }

    private void AutoLogoutHandler(object sender, EventArgs e)
    {
      _archiveViewerWindow.Close();
    }
  }
}
