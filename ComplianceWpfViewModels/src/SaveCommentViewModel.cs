/*
 * Backs the window where a user enters a comment before a library, training set, operating
 * procedure or sample is saved. Each constructor stores one item, builds the labels, the read-only
 * name and version boxes and the comment box in InitUi, and subscribes to auto-logout. Saving is
 * enabled only while the comment box holds text. Save sets IsSave and closes the window; Cancel
 * and auto-logout close it with IsSave left false. ArchiveViewModel reads the comment through the
 * window's DataContext after it closes.
 */
using System;
using System.Windows;
using Controllers;
using Torratra.Common;
using Torratra.Compliance.Resources;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.Sample;
using Torratra.Helpers;
using WpfComponents;
using WpfComponents.BaseWpfDecorators;
using ComplianceWpf.WpfObjects;

namespace ComplianceWpf.ViewModels
{
  /// <summary>
  /// The view model for the Save Comment window
  /// </summary>
  public class SaveCommentViewModel : ViewModelBase
  {
    private string _windowTitle, _metaSectionTitle, _cantSaveMessage;
    private Library _currentLibrary;
    private OperatingProcedure _currentOperatingProcedure;
    private Sample _currentSample;
    private readonly SaveCommentWindow _commentWindow;
    /// <summary>
    /// IsSave stays false until Save runs, and Cancel and auto-logout leave it false.
    /// </summary>
    public bool IsSave;
    /// <summary>
    /// When true, the library and operating procedure version boxes show Version as it is. When
    /// false, they show Version + 1.
    /// </summary>
    private readonly bool _isNew;

    /// <summary>
    /// Each constructor sets exactly one of the three item fields, and InitUi chooses the window's
    /// titles and boxes from whichever one is set.
    /// </summary>
    public SaveCommentViewModel(Library lib, bool IsNew, SaveCommentWindow commentWindow)
    {
      _currentLibrary = lib;
      _commentWindow = commentWindow;
      _isNew = IsNew;
      InitUi();
      AutoLogoutListener(ComplianceController.Singleton().UsersController.AutoLogoutEvent);
    }
    public SaveCommentViewModel(OperatingProcedure op, bool IsNew, SaveCommentWindow commentWindow)
    {
      _currentOperatingProcedure = op;
      _commentWindow = commentWindow;
      _isNew = IsNew;
      InitUi();
      AutoLogoutListener(ComplianceController.Singleton().UsersController.AutoLogoutEvent);
    }
    public SaveCommentViewModel(Sample sample, bool IsNew, SaveCommentWindow commentWindow)
    {
      _currentSample = sample;
      _commentWindow = commentWindow;
      _isNew = IsNew;
      InitUi();
      AutoLogoutListener(ComplianceController.Singleton().UsersController.AutoLogoutEvent);
    }

    public string WindowTitle
    {
      get { return _windowTitle; }
      set
      {
        _windowTitle = value;
        OnPropertyChanged("WindowTitle");
      }
    }
    public string MetaSectionTitle
    {
      get { return _metaSectionTitle; }
      set
      {
        _metaSectionTitle = value;
        OnPropertyChanged("MetaSectionTitle");
      }
    }
    public string CantSaveMessage
    {
      get { return _cantSaveMessage; }
      set
      {
        _cantSaveMessage = value;
        OnPropertyChanged("CantSaveMessage");
      }
    }
    /// <summary>
    /// Reading this property also updates CantSaveMessage. An empty or null comment sets the
    /// NeedComment text and returns false; any text clears the message and returns true.
    /// </summary>
    public bool SaveEnabled
    {
      get
      {
        CantSaveMessage = string.IsNullOrEmpty(DescriptionBox.Text) ? ComplianceWpf.Resources.SampleInfoStrings.NeedComment : null;
        return CantSaveMessage == null;
      }
    }

    /// <summary>
    /// The Name lable
    /// </summary>
    public WpfTextDecorator NameLabel { get; private set; }
    /// <summary>
    /// Version lable
    /// </summary>
    public WpfTextDecorator VersionLabel { get; private set; }
    /// <summary>
    /// Description lable
    /// </summary>
    public WpfTextDecorator DescriptionLabel { get; private set; }
    /// <summary>
    /// The name of the item being saved
    /// </summary>
    public WpfTextDecorator NameBox { get; private set; }
    /// <summary>
    /// The version of the item being saved
    /// </summary>
    public WpfTextDecorator VersionBox { get; private set; }
    /// <summary>
    /// The text field for addition comment about version
    /// </summary>
    public WpfTextBoxDecorator DescriptionBox { get; private set; }
    /// <summary>
    /// The command for the save button
    /// </summary>
    public RelayCommand<object> SaveCommentCommand { get; set; }
    /// <summary>
    /// the command for the cancel button
    /// </summary>
    public RelayCommand<object> CancelCommand { get; set; }

    private void InitUi()
    {
      NameLabel = new WpfTextDecorator()
      {
        Text = ComplianceWpf.Resources.SampleInfoStrings.Name,
        FontWeight = FontWeights.SemiBold
      };
      VersionLabel = new WpfTextDecorator()
      {
        Text = ComplianceWpf.Resources.SampleInfoStrings.Version,
        FontWeight = FontWeights.SemiBold
      };
      DescriptionLabel = new WpfTextDecorator()
      {
        Text = ComplianceWpf.Resources.SampleInfoStrings.Description,
        FontWeight = FontWeights.SemiBold
      };

      // Items are checked in the order library, operating procedure, sample. If none is set,
      // NameBox and VersionBox stay null.
      if (_currentLibrary != null)
      {
        // A library with a non-empty TrainingSetModel is treated as a training set and gets the
        // training titles; otherwise it gets the library titles.
        if (string.IsNullOrEmpty(_currentLibrary.TrainingSetModel))
        {
          WindowTitle = ComplianceWpf.Resources.SampleInfoStrings.LibSaveCommentTitle;
          MetaSectionTitle =  ComplianceWpf.Resources.SampleInfoStrings.LibMetaData;
        }
        else
        {
          WindowTitle = ComplianceWpf.Resources.SampleInfoStrings.TrainingSaveCommentTitle;
          MetaSectionTitle = ComplianceWpf.Resources.SampleInfoStrings.TrainingMetaData;
        }

        NameBox = new WpfTextDecorator()
        {
          Text = _currentLibrary.Name,
          Enabled = false
        };
        VersionBox = new WpfTextDecorator()
        {
          Text = _isNew ?_currentLibrary.Version.ToString() : (_currentLibrary.Version + 1).ToString(),
          Enabled = false
        };
      }
      else if (_currentOperatingProcedure != null)
      {
        WindowTitle = ComplianceWpf.Resources.SampleInfoStrings.OpSaveCommentTitle;
        MetaSectionTitle = ComplianceWpf.Resources.SampleInfoStrings.OpMetaData;
        NameBox = new WpfTextDecorator()
        {
          Text = _currentOperatingProcedure.Name,
          Enabled = false
        };
        VersionBox = new WpfTextDecorator()
        {
          Text = _isNew ? _currentOperatingProcedure.Version.ToString() : (_currentOperatingProcedure.Version + 1).ToString(),
          Enabled = false
        };
      }
      else if (_currentSample != null)
      {
        WindowTitle = ComplianceWpf.Resources.SampleInfoStrings.SampleSaveCommentTitle;
        MetaSectionTitle = ComplianceWpf.Resources.SampleInfoStrings.SampleInfo;
        NameBox = new WpfTextDecorator()
        {
          Text = _currentSample.Name,
          Enabled = false
        };
        VersionBox = new WpfTextDecorator()
        {
          Text = (_currentSample.Version + 1).ToString(),
          Enabled = false
        };
      }

      DescriptionBox = new WpfTextBoxDecorator()
      {
        Text = string.Empty,
        TextChanged = (val) => {
          OnNamedPropertyChanged("SaveEnabled");
          return true;
        }
      };
      SaveCommentCommand = new RelayCommand<object>(Save);
      CancelCommand = new RelayCommand<object>(Cancel);
      IsSave = false;
      // SaveEnabled is raised once at the end so bindings read the initial disabled state for the
      // empty comment.
      OnNamedPropertyChanged("SaveEnabled");
    }

    private void Save(object param)
    {
      IsSave = true;
      _commentWindow.Close();
    }

    private void Cancel(object param)
    {
      _commentWindow.Close();
    }

    private void AutoLogoutListener(ThreadedEvent<EventArgs> source)
    {
      // The handler is attached weakly by the event name "Event", so this view model is not kept
      // alive by the auto-logout event.
      WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source,
          "Event", AutoLogoutHandler);
    }

    private void AutoLogoutHandler(object sender, EventArgs e)
    {
      // The window closes without setting IsSave, so an auto-logout is treated like a cancel.
      _commentWindow.Close();
    }
  }
}
