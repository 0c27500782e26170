using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ComplianceWpf.Resources;
using Controllers;
using Torratra.Common;
using Torratra.Compliance;
using Torratra.DataTypes;
using Torratra.DataTypes.Sample;
using Torratra.Helpers;
using Torratra.Records;
using SampleController = Controllers.SampleController;
using WpfComponents.BaseWpfControls;
using WpfComponents.BaseWpfDecorators;
using ComplianceWpf.WpfObjects;
using Torratra.Compliance.Resources;
using Torratra.Processing;
using WpfComponents.UserControls.Info;



namespace ComplianceWpf.ViewModels
{
    /// <summary>
    /// View model behind the sample tab of the info window: holds editable name, comment and lot ID
    /// boxes plus read-only version, modified date and GUID, and saves edits behind an audit
    /// comment.
    /// </summary>
    public class SampleDataViewModel : ViewModelBase
    {
        #region [PRIVATE FIELDS]

        private WpfTextDecorator _nameLabelDecorator;
        private WpfTextBoxDecorator _nameBoxDecorator;
        private WpfTextDecorator _detailsLabelDecorator;
        private WpfTextBoxDecorator _detailsBoxDecorator;

        private UserControl _userControl;
        /// <summary>
        /// Filled by SampleInfoViewModel only when the sample carries signatures on a Velvivel
        /// build, otherwise left null; passed as is to the report generators.
        /// </summary>
        internal List<SignatureAdapter> SampleSignatures;

        /// <summary>
        /// Event Source raised when the Sample has been saved
        /// </summary>
        public TypedEventSource SaveEvent = new TypedEventSource();

        #endregion [PRIVATE FIELDS]



        #region [PUBLIC CONSTRUCTOR]



        /// <summary>
        /// Init must run before UpdateSample, because UpdateSample writes into the decorators that
        /// Init creates.
        /// </summary>
        public SampleDataViewModel(SampleAdapter sampleAdapter)
        {
            SampleAdapter = sampleAdapter;

            // Setting the box texts in UpdateSample after Init may fire the TextChanged handlers,
            // which compare against the stored sample values, so the boxes start out not dirty.
            Init();
            UpdateSample();
        }

        #endregion



        #region [PUBLIC PROPERTIES]

        public RelayCommand<object> SaveSampleCommand { get; set; }
        public RelayCommand<object> GenerateReportCommand { get; set; }

        public UserControl UserControl
        {
            get { return _userControl; }
            set
            {
                _userControl = value;
                OnPropertyChanged("UserControl");
            }
        }

        public readonly SampleAdapter SampleAdapter;

        private Controllers.SampleController SampleController
        {
            // Returns null when the compliance controller is not valid or has no sample
            // controller, so callers must cope with a null value.
            get { return ComplianceController.SingletonValid() && ComplianceController.Singleton().SampleController != null ? ComplianceController.Singleton().SampleController : null; }
        }

        public string SampleInfo { get { return SampleInfoStrings.SampleInfo; } }
        public string SampleMetaData { get { return SampleInfoStrings.SampleMetaData; } }

        private string _sectionTitle;

        public WpfTextDecorator NameLabelDecorator
        {
            get
            {
                return _nameLabelDecorator;
            }
            set
            {
                _nameLabelDecorator = value;
                OnPropertyChanged("NameLabelDecorator");
            }
        }

        public WpfTextBoxDecorator NameBoxDecorator
        {
            get { return _nameBoxDecorator; }
            set
            {
                _nameBoxDecorator = value;
                OnPropertyChanged("NameBoxDecorator");
            }
        }

        public WpfTextDecorator DetailsLabelDecorator
        {
            get
            {
                return _detailsLabelDecorator;
            }
            set
            {
                _detailsLabelDecorator = value;
                OnPropertyChanged("DetailsLabelDecorator");
            }
        }

        public WpfTextBoxDecorator DetailsBoxDecorator
        {
            get { return _detailsBoxDecorator; }
            set
            {
                _detailsBoxDecorator = value;
                OnPropertyChanged("DetailsBoxDecorator");
            }
        }




        /// <summary>
        /// Read-only Label displaying the Sample's Version 
        /// </summary>
        public WpfTextDecorator SampleVersionLabel { get; set; }

        /// <summary>
        /// Read-only Box displaying the Sample's Version
        /// </summary>
        public WpfTextDecorator SampleVersionBox { get; set; }

        /// <summary>
        /// Read-only Label displaying the Sample's Modified Date
        /// </summary>
        public WpfTextDecorator SampleLastModifiedLabel { get; set; }

        /// <summary>
        /// Read-only Box displaying the Sample's Modified Date
        /// </summary>
        public WpfTextDecorator SampleLastModifiedBox { get; set; }

        /// <summary>
        /// Read-only Label displaying the Sample's GUID
        /// </summary>
        public WpfTextDecorator SampleGuidLabel { get; set; }

        /// <summary>
        /// Read-only Box displaying the Sample's GUID
        /// </summary>
        public WpfTextDecorator SampleGuidBox { get; set; }

        /// <summary>
        /// Read-only Label displaying any Lot ID for this sample
        /// </summary>
        public WpfTextDecorator SampleLotIdLabel { get; set; }

        /// <summary>
        /// Optional Box displaying the Sample Lot ID
        /// </summary>
        public WpfTextBoxDecorator SampleLotIdBox { get; set; }

        #endregion



        #region [PUBLIC FUNCTIONS]

        /// <summary>
        /// Query which of the edit boxes were modified
        /// </summary>
        /// <returns>True if changes were made to any data</returns>
        public bool SaveEnabled
        {
            get
            {
                // A lot ID change only enables Save while the sample is below signature level 1;
                // name and comment changes enable it at any level.
                return (DetailsBoxDecorator.IsDirty || NameBoxDecorator.IsDirty || (SampleLotIdBox.IsDirty && SampleAdapter.SignatureLevel < 1));
            }
        }

        /// <summary>
        /// Generates a report for this sample
        /// </summary>
        private void GenerateReport(object param)
        {
            var reportGen = new ReportGenerator();
            var recHand = new RecordHandler();

            // Example: sample "A", version 3, saved at 14:05:09 UTC on 2 March 2021 gives
            // "A_<Version>-3_<Sample>_21_03_02_14_05_09", using the localized words. The timestamp
            // keeps repeated exports apart.
            var filename =
               $"{SampleAdapter.Sample.Name}_{SampleInfoStrings.Version}-{SampleAdapter.Sample.Version}_{SampleInfoStrings.Sample}_{DateTime.UtcNow:yy_MM_dd_HH_mm_ss}";

            // The dialog stores the chosen path in the static RecordHandler.LastSaveFilePath,
            // which the report calls below read, so it must run first.
            if (recHand.SaveReportDialog(new ERR(false), filename).IsAnError)
            {
                return;
            }

            if (GlobalParams.IsVelvivel)
            {
                // Velvivel builds produce the sample report from the Sample itself; other builds
                // turn it into a SpectrumItem first.
                reportGen.PdfM3SampleReport(SampleAdapter.Sample, RecordHandler.LastSaveFilePath, SampleSignatures);
            }
            else
            {
                reportGen.PdfReport(SampleAdapter.Sample.ToSpectrumItem(), RecordHandler.LastSaveFilePath, SampleSignatures);
            }
        }///end GenerateReport()


        private void SaveSample(object param)
        {
            // The audit comment window must be confirmed before anything on the sample changes; if
            // it is cancelled, the sample and the dirty flags stay as they were.
            var window = new SaveCommentWindow(SampleAdapter.Sample, false)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            if (window.ShowCommentWindow())
            {
                SampleAdapter.Sample.SampleMetaData.Comment = DetailsBoxDecorator.Text;

                // Strips leading and trailing whitespace the same way NameTextChanged trims before
                // comparing, so an edit made only of padding does not show up as a new name.
                SampleAdapter.Sample.Name = string.Concat(NameBoxDecorator.Text.SkipWhile(char.IsWhiteSpace).Reverse().SkipWhile(char.IsWhiteSpace).Reverse());

                SampleAdapter.Sample.SampleMetaData.LotId = SampleLotIdBox.Text;

                // The modification time and the author are stamped from the current user at save
                // time, whichever boxes were changed.
                SampleAdapter.Sample.ComplianceMetaData.LastModified = new GlobalDateTime(true).UnixTime;

                SampleAdapter.Sample.ComplianceMetaData.Author = new User
                {
                    UserGuid = ComplianceController.Singleton().CurrentUser.UserId.ToString(),
                    UserName = ComplianceController.Singleton().CurrentUser.UserName,
                    FullName = ComplianceController.Singleton().CurrentUser.FullName,
                    GroupId = ComplianceController.Singleton().CurrentUser.GroupId
                };

                

                //The below call is to SampleController to Edit the Sample in db.
                if (GlobalParams.IsVelvivel)
                {
                    // SaveComment has to be set before EditSample so that the audit comment
                    // entered in the window goes with this edit.
                    SampleController.SaveComment = ((SaveCommentViewModel)window.DataContext).DescriptionBox.Text;




                    // The database is written only on Velvivel builds; on other builds only the
                    // in-memory sample is changed.
                    SampleController.EditSample(SampleAdapter.Sample);
                }


                // Listeners get the sample ID. The dirty flags are then cleared so Save is
                // disabled until the next edit.
                SaveEvent.RaiseInvoked(new TypedEventArgs<object>(SampleAdapter.SampleId));
                DetailsBoxDecorator.IsDirty = false;
                NameBoxDecorator.IsDirty = false;
                SampleLotIdBox.IsDirty = false;
                OnPropertyChanged("SaveEnabled");
            }
        }

        /// <summary>
        /// Shared Constructor steps
        /// </summary>
        private void Init()
        {
            // The control's DataContext is this view model, so the bindings use the decorator
            // properties created below.
            UserControl = new SampleDataUc() { DataContext = this };

            SaveSampleCommand = new RelayCommand<object>(SaveSample);
            GenerateReportCommand = new RelayCommand<object>(GenerateReport);

            NameLabelDecorator = new WpfTextDecorator { Text = SampleInfoStrings.SampleName, FontWeight = FontWeights.SemiBold };
            // Only the name box has a validation rule; the comment and lot ID boxes accept any
            // text.
            NameBoxDecorator = new WpfTextBoxDecorator { ValidateTextFunc = Rules.ValidateGenericName, TextChanged = NameTextChanged, ValidateTextMessage = ComplianceWpfStrings.InvalidEntry };
            DetailsLabelDecorator = new WpfTextDecorator { Text = SampleInfoStrings.Comments, FontWeight = FontWeights.SemiBold };
            DetailsBoxDecorator = new WpfTextBoxDecorator { TextChanged = DetailsTextChanged };

            SampleVersionLabel = new WpfTextDecorator { Text = SampleInfoStrings.Version, FontWeight = FontWeights.SemiBold };
            SampleVersionBox = new WpfTextDecorator { };

            SampleLastModifiedLabel = new WpfTextDecorator { Text = SampleInfoStrings.LastModified, FontWeight = FontWeights.SemiBold };
            SampleLastModifiedBox = new WpfTextDecorator { };

            SampleGuidLabel = new WpfTextDecorator { Text = SampleInfoStrings.Guid, FontWeight = FontWeights.SemiBold };
            SampleGuidBox = new WpfTextDecorator { };

            SampleLotIdLabel = new WpfTextDecorator { Text = SampleInfoStrings.LotId, FontWeight = FontWeights.SemiBold };
            SampleLotIdBox = new WpfTextBoxDecorator { TextChanged = LotIdTextChanged };
        }///end Init()


        /// <summary>
        /// Set the Dirty Flag for the Box.  Updates Save State
        /// </summary>
        private bool DetailsTextChanged(string val)
        {
            //If the box is empty OR the contained text equals the stored text; then DO NOT mark the box dirty
            DetailsBoxDecorator.IsDirty = !(val == SampleAdapter.Sample.SampleMetaData.Comment || (val.IsNullOrEmpty() && SampleAdapter.Sample.SampleMetaData.Comment.IsNullOrEmpty()));
            // Returns true so the decorator accepts the text; this handler only refreshes the Save
            // state.
            OnNamedPropertyChanged("SaveEnabled");
            return true;
        }

        /// <summary>
        /// Set the Dirty Flag for the Box.  Updates Save State
        /// </summary>
        private bool NameTextChanged(string val)
        {
            //If the box is empty OR the contained text equals the stored text; then DO NOT mark the box dirty
            NameBoxDecorator.IsDirty = !(val.TrimEnd().TrimStart() == SampleAdapter.Sample.Name || val.IsNullOrEmpty());
            OnNamedPropertyChanged("SaveEnabled");
            return true;
        }


        /// <summary>
        /// Set the Dirty Flag for the Box.  Updates Save State
        /// </summary>
        private bool LotIdTextChanged(string val)
        {
            //If the box is empty OR the contained text equals the stored text; then DO NOT mark the box dirty
            SampleLotIdBox.IsDirty = !(val == SampleAdapter.Sample.SampleMetaData.LotId || (val.IsNullOrEmpty() && SampleAdapter.Sample.SampleMetaData.LotId.IsNullOrEmpty()));

            OnNamedPropertyChanged("SaveEnabled");
            return true;
        }

        private void UpdateSample()
        {
            NameBoxDecorator.Text = SampleAdapter.Sample.Name;
            SampleVersionBox.Text = SampleAdapter.Sample.Version.ToString();
            SampleLastModifiedBox.Text = new GlobalDateTime(SampleAdapter.Sample.ComplianceMetaData.LastModified).ToString();
            SampleGuidBox.Text = SampleAdapter.Sample.SampleId.ToString();
            // A null lot ID is shown as an empty string.
            SampleLotIdBox.Text = SampleAdapter.Sample.SampleMetaData.LotId != null ? SampleAdapter.Sample.SampleMetaData.LotId.ToString() : string.Empty;
            DetailsBoxDecorator.Text = SampleAdapter.Sample.SampleMetaData.Comment;

            // Any signature level other than NoSignifier locks all three edit boxes.
            if (SampleAdapter.SignatureLevel != SignatureTypes.NoSignifier)
            {
                NameBoxDecorator.Enabled = false;
                DetailsBoxDecorator.Enabled = false;
                SampleLotIdBox.Enabled = false;
            }
            else
            {
                NameBoxDecorator.Enabled = true;
                DetailsBoxDecorator.Enabled = true;
                SampleLotIdBox.Enabled = true;
            }
        }
        #endregion
    }///end class SampleDataViewModel
}
