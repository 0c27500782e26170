/*
 * Shows the audit trail of events and exports it as a semicolon-separated text file or an Excel
 * workbook. It can also archive the trail to a PDF, with an option to clear the stored events. The
 * view model builds its own EventViewerWindow with itself as the data context and keeps that
 * window's grid for the Excel export. GetEvents is the single reload path: it reads all events
 * from the EventController, adds user full names and sorts newest first. Loading, text export and
 * archiving all go through it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Controllers;
using Infragistics.Documents.Excel;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.ExcelExporter;
using Microsoft.Win32;
using Torratra.Common;
using Torratra.Compliance;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.DataTypes;
using Torratra.Helpers;
using WpfComponents;
using ComplianceWpf.WpfObjects;
using Torratra.DataTypes.VirtualObjects;
using Torratra.Records;
using Torratra.Records.Resources;

namespace ComplianceWpf.ViewModels
{
  public class EventViewModel : ViewModelBase
  {
    private const string _logger = "ComplianceWpf.ViewModels.EventViewModel";

    private XamDataGrid _eventGrid;
    private EventController _eventController;
    private ObservableCollection<Events> _events;
    private MessageWindows _messageWindow;
    public EventViewerWindow EventViewerUc;

    private bool _isAdmin;

    public EventSource LeaveAuditTrailEvent = new EventSource();

    public EventViewModel(EventController eventController, MessageWindows messageWindow)
    {
      _eventController = eventController;
      _messageWindow = messageWindow;
      EventViewerUc = new EventViewerWindow(){DataContext = this};
      _eventGrid = EventViewerUc.EventGrid;

      ExportEventsCommand = new RelayCommand<object>(ExportEvents);
      ArchiveEventsCommand = new RelayCommand<object>(ArchiveEvents);
    }
    
    public ObservableCollection<Events> Events
    {
      get { return _events; }
      set
      {
        _events = value;
        OnPropertyChanged("Events");
      }
    }

    public bool IsAdmin
    {
      get { return _isAdmin; }
      set
      {
        _isAdmin = value;
        OnPropertyChanged("IsAdmin");
      }
    }

    /// <summary>
    /// The result is always true. A failed read from the controller leaves Events empty instead of
    /// reporting an error.
    /// </summary>
    public bool LoadEvents()
    {
      GetEvents();
      return true;
    }

    private void ExportEvents(object param)
    {
      try
      {
        var fileSaveDialog = new SaveFileDialog
        {
          Filter = @"CSV File (.txt)|*.txt|XLXS2007 File (.xlsx)|*.xlsx",
          Title = ReportStrings.ExportAuditTrail,
          FileName = string.Format("{0}{1}", ReportStrings.AuditTrailCsvFileName, DateTime.UtcNow.ToString("yy_MM_dd_HH_mm_ss")),
          OverwritePrompt = true
        };

        // The dialog starts in the folder of the last saved file, and the chosen path is stored
        // back into the same static property for later exports and reports.
        fileSaveDialog.InitialDirectory = Path.GetDirectoryName(RecordHandler.LastSaveFilePath);

        if (fileSaveDialog.ShowDialog() == true)
        {
          var path = fileSaveDialog.FileName;
          RecordHandler.LastSaveFilePath = fileSaveDialog.FileName;

          // FilterIndex is one-based and follows the order of the Filter string: 1 is the text
          // file and 2 is the Excel workbook.
          if (fileSaveDialog.FilterIndex == 1)
          {
            // When Events is null or empty, no file is written at all. Otherwise the list is
            // reloaded first, so the file holds the stored events at export time.
            if (Events != null && Events.Any())
            {
              GetEvents();
              // Fields are separated by semicolons with no quoting, and each line ends in CRLF.
              // Created is written with its default ToString format.
              var eventsString = new StringBuilder("Type;Action;Created;UserId;DeviceSerialNum;Details\r\n");
              foreach (var e in Events)
              {
                eventsString.Append(string.Format("{0};{1};{2};{3};{4};{5}\r\n",
                  e.Type.AsString(),
                  e.Action.AsString(),
                  e.Created,
                  e.UserId,
                  e.DeviceSerialNum,
                  e.Details));
              }
              File.WriteAllText(path, eventsString.ToString());
            }
          }
          else if (fileSaveDialog.FilterIndex == 2)
          {
            // The Excel export reads from the bound grid rather than from Events, and it does not
            // reload first.
            var exporter = new DataPresenterExcelExporter();
            exporter.Export(_eventGrid, path, WorkbookFormat.Excel2007, new ExportOptions());
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure, from the dialog, the reload or the file write, is shown to the user and
        // logged rather than rethrown.
        _messageWindow.CymenexMessageOkay("Error Exporting Audit Trail", ex.Message, "");
        SystemLogger.Exception(_logger, "Error exporting audit trail", ex);
      }
    }

    private void ArchiveEvents(object param)
    {
      // The clear question is asked before the save dialog. Its answer is used only when the
      // dialog result is not an error.
      bool shouldClear = _messageWindow.CymenexMessageYesNo(ReportStrings.ClearEvents, ReportStrings.ClearEventsQuestion, "");
      var gen = new ReportGenerator();
      var recordHandler = new RecordHandler();
      string reportName = string.Format("{0}{1}", ReportStrings.AuditTrailReportFileName, DateTime.UtcNow.ToString("yy_MM_dd_HH_mm_ss"));
      if (!recordHandler.SaveReportDialog(new ERR(false), reportName).IsAnError)
      {
        GetEvents();
        var eventLists = new List<List<string>>();
        foreach (var e in _events)
        {
          eventLists.Add(EventToStringList(e));
        }
        // The PDF is written to RecordHandler.LastSaveFilePath using the freshly reloaded events.
        gen.PDFAuditTrailArchive(RecordHandler.LastSaveFilePath, eventLists);
        if (shouldClear)
        {
          // Events are cleared only after the PDF call returns, then reloaded so the grid shows
          // what remains.
          _eventController.ClearEvents();
          GetEvents();
        }
      }
    }

    private List<string> EventToStringList(Events events)
    {
      // Each PDF row has seven columns in this order: type, action, Created in the
      // GlobalParams.DateTimeString format, user id, full name, device serial and details.
      var ret = new List<string>
      {
        {events.EventTypeString},
        {events.EventActionString},
        {events.Created.ToString(GlobalParams.DateTimeString)},
        {events.UserId},
        {events.FullName},
        {events.DeviceSerialNum},
        {events.Details}
      };

      return ret;
    }

    private void GetEvents()
    {
      List<DbEvents> getEvents = new List<DbEvents>();
      if (_eventController.GetAll())
      {
        getEvents = _eventController.DbEvents;
      }

      // Full names are cached per user id for this reload only, so each known user is looked up
      // once. Ids with no matching user are not cached and are looked up again for every event.
      var userIdFullNames = new Dictionary<string, string>();

      Events = new ObservableCollection<Events>(
        getEvents.Select(dbEvents =>
        {
          var newEvent = new Events(dbEvents);

          try
          {
            // Events with an empty user id get no name. A null id reaches ContainsKey, which
            // throws; the catch logs it and keeps the event without a name.
            if (!string.Equals(dbEvents.UserId, string.Empty))
            {
              if (userIdFullNames.ContainsKey(dbEvents.UserId))
              {
                newEvent.FullName = userIdFullNames[dbEvents.UserId];
              }
              else
              {
                var user = ComplianceController.Singleton().UsersController.GetUser(dbEvents.UserId);
                if (user != null)
                {
                  newEvent.FullName = user.FullName;
                  userIdFullNames.Add(dbEvents.UserId, newEvent.FullName);
                }
              }
            }
          }
          catch (Exception e)
          {
            SystemLogger.Exception(_logger, "Error finding Full Name", e);
          }

          return newEvent;
        })
        );

      // OrderBy followed by Reverse puts the newest events first. Events with equal Created times
      // end up in the reverse of their read order.
      Events = new ObservableCollection<Events>(Events.OrderBy(x => x.Created).Reverse());
    }

    public bool LeaveAuditTrail()
    {
      LeaveAuditTrailEvent.RaiseInvoked();
      return true;
    }

    public RelayCommand<object> ExportEventsCommand { get; set; }
    public RelayCommand<object> ArchiveEventsCommand { get; set; }
  }
}
