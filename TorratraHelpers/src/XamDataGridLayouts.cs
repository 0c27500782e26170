using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;

namespace Torratra.Helpers
{
    /// <summary>
    /// The field layouts of the main window's grids. The grids do not generate fields, so each
    /// layout lists only the columns shown; a field's name is the bound property's name.
    /// </summary>
    public static class XamDataGridLayouts
    {
        /// <summary>
        /// Groups, the spectra of a group below it, and each spectrum's correlations below it.
        /// </summary>
        public static ObservableCollection<FieldLayout> GetAcquisitionDataGridLayouts()
        {
            FieldLayout groups = Layout("GroupFieldLayout", null,
                Field("GroupName", editable: true),
                Field("GroupFilePath"),
                Field("Count", "#,###0"),
                Field("Spectra"));

            Style white = CellStyle(Brushes.White, 0);
            FieldLayout spectra = Layout("SpectrumItemFieldLayout", RowStyle(),
                Field("Name", editable: true, style: CellStyle(Brushes.White, 30)),
                Field("IntTime", "###0.00", style: white),
                Field("MatchScore", "###0.00", style: white),
                Field("SerialNum", style: white),
                Field("AcquireDateTime", "G", style: white),
                Field("Path", style: white),
                Field("Comment", editable: true, style: white),
                Field("Correlations", style: white));

            Style green = CellStyle(Brushes.LightGreen, 0);
            FieldLayout correlations = Layout("CorrelationsFieldLayout", RowStyle(),
                Field("Name", style: CellStyle(Brushes.LightGreen, 48)),
                Field("MatchScore", "###0.00", style: green),
                Field("SourceLibrary", style: green),
                Field("Comment", style: green),
                Field("Path", style: green));

            return new ObservableCollection<FieldLayout> { groups, spectra, correlations };
        }

        /// <summary>
        /// The device's library groups: enabled and name.
        /// </summary>
        public static ObservableCollection<FieldLayout> GetDeviceLibraryDataGridLayouts()
        {
            return new ObservableCollection<FieldLayout>
            {
                Layout("GroupFieldLayout", null, Field("Enabled"), Field("GroupName"))
            };
        }

        /// <summary>
        /// The local library groups: name (editable) and number of spectra.
        /// </summary>
        public static ObservableCollection<FieldLayout> GetLocalLibraryDataGridLayouts()
        {
            return new ObservableCollection<FieldLayout>
            {
                Layout("GroupFieldLayout", null, Field("GroupName", editable: true), Field("Count", "#,###"))
            };
        }

        /// <summary>
        /// The spectra of the active library group, and their correlations.
        /// </summary>
        public static ObservableCollection<FieldLayout> GetLibraryContentsDataGridLayouts()
        {
            Style white = CellStyle(Brushes.White, 0);
            FieldLayout spectra = Layout("SpectrumItemFieldLayout", null,
                Field("Name", editable: true, style: white),
                Field("SerialNum", style: white),
                Field("SourceLibrary", style: white),
                Field("Path", style: white),
                Field("Comment", editable: true, style: white));
            FieldLayout correlations = Layout("CorrelationsFieldLayout", null,
                Field("Name", style: white),
                Field("MatchScore", "###0.00", style: white),
                Field("SourceLibrary", style: white),
                Field("Comment", style: white),
                Field("Path", style: white));
            return new ObservableCollection<FieldLayout> { spectra, correlations };
        }

        private static FieldLayout Layout(string key, Style rowStyle, params Field[] fields)
        {
            var layout = new FieldLayout { Key = key };
            layout.Settings.AutoGenerateFields = false;
            layout.Settings.DataRecordPresenterStyle = rowStyle;
            foreach (Field field in fields)
            {
                layout.Fields.Add(field);
            }
            return layout;
        }

        private static Field Field(string name, string format = null, bool editable = false, Style style = null)
        {
            return new Field
            {
                Name = name,
                Visibility = Visibility.Visible,
                Width = FieldLength.Auto,
                Format = format,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                AllowEdit = editable,
                CellValuePresenterStyle = style
            };
        }

        /// <summary>
        /// Cells with a background, the first column indented to show the nesting.
        /// </summary>
        private static Style CellStyle(Brush background, double indent)
        {
            var style = new Style(typeof(CellValuePresenter));
            style.Setters.Add(new Setter(Control.BackgroundProperty, background));
            style.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(indent, 0, 0, 0)));
            return style;
        }

        /// <summary>
        /// Child rows sit flush, with no gap between them.
        /// </summary>
        private static Style RowStyle()
        {
            var style = new Style(typeof(DataRecordPresenter));
            style.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0)));
            return style;
        }
    }
}
