// Stands in for the field layouts, settings and enums of the Infragistics WPF data presenter (not
// served here). Only AutoGenerateFields, SelectionTypeRecord, CellClickAction, DataItemUpdateTrigger,
// the record style and the fields' names, visibility, format, alignment, editability and cell style
// change what the grid does; the other settings are kept as given.
using System.Collections.ObjectModel;
using System.Windows;

namespace Infragistics.Windows.Controls
{
    /// <summary>How many items the user may select.</summary>
    public enum SelectionType
    {
        /// <summary>Default.</summary>
        Default,
        /// <summary>None.</summary>
        None,
        /// <summary>One.</summary>
        Single,
        /// <summary>Several.</summary>
        Extended
    }
}

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>Where the group-by area sits.</summary>
    public enum GroupByAreaLocation { None, AboveDataArea, BelowDataArea }

    /// <summary>Which items count as selected data items.</summary>
    public enum SelectedDataItemsScope { RecordsOnly, RecordsOrCells }

    /// <summary>How cell containers are generated.</summary>
    public enum CellContainerGenerationMode { Virtualize, PreLoad }

    /// <summary>When an edited value is written to the data item.</summary>
    public enum DataItemUpdateTrigger { OnCellValueChange, OnRecordEditEnd, OnExplicitAction }

    /// <summary>What a click on a cell does.</summary>
    public enum CellClickAction { Default, EnterEditModeIfAllowed, SelectCell, SelectRecord }

    /// <summary>When child records are expanded.</summary>
    public enum ExpandableFieldRecordExpansionMode { Default, ExpandAlways, UserControlled, ShowExpansionIndicatorIfSiblingsExist }

    /// <summary>How fields are fitted to the width.</summary>
    public enum AutoFitMode { Default, Always, Never, OnlyWithVisibleDefaultFieldLayout, OnlyWithVisibleStarFields }

    /// <summary>When the expansion indicator shows.</summary>
    public enum ExpansionIndicatorDisplayMode { Default, Always, Never, CheckOnExpand, CheckOnDisplay }

    /// <summary>What the header prefix area shows.</summary>
    public enum HeaderPrefixAreaDisplayMode { Default, None, FieldChooserButton }

    /// <summary>Where field labels sit.</summary>
    public enum LabelLocation { Default, Hidden, InCells, SeparateHeader }

    /// <summary>Where the record selector sits.</summary>
    public enum RecordSelectorLocation { Default, None, LeftOfCellArea, BelowCellArea }

    /// <summary>When sorting is applied.</summary>
    public enum SortEvaluationMode { Default, Auto, Manual }

    /// <summary>What a click on a label does.</summary>
    public enum LabelClickAction { Default, Nothing, SortByOneFieldOnly, SelectField }

    /// <summary>Whether the user may move fields.</summary>
    public enum AllowFieldMoving { Default, No, Yes }

    /// <summary>How cells are arranged.</summary>
    public enum AutoArrangeCells { Default, Never, LeftToRight, TopToBottom }

    /// <summary>
    /// The width of a field.
    /// </summary>
    public struct FieldLength
    {
        /// <summary>Sized to the content (every field here is).</summary>
        public static FieldLength Auto
        {
            get { return new FieldLength(); }
        }
    }

    /// <summary>
    /// Settings of fields, on the grid or on one layout.
    /// </summary>
    public class FieldSettings
    {
        public DataItemUpdateTrigger? DataItemUpdateTrigger { get; set; }
        public CellClickAction? CellClickAction { get; set; }
        public ExpandableFieldRecordExpansionMode? ExpandableFieldRecordExpansionMode { get; set; }
        public LabelClickAction? LabelClickAction { get; set; }
    }

    /// <summary>
    /// Settings of field layouts, on the grid or on one layout.
    /// </summary>
    public class FieldLayoutSettings
    {
        public AutoFitMode? AutoFitMode { get; set; }

        /// <summary>Whether a layout without fields shows every public property of the item.</summary>
        public bool? AutoGenerateFields { get; set; }

        public ExpansionIndicatorDisplayMode? ExpansionIndicatorDisplayMode { get; set; }
        public HeaderPrefixAreaDisplayMode? HeaderPrefixAreaDisplayMode { get; set; }
        public AllowFieldMoving? AllowFieldMoving { get; set; }
        public AutoArrangeCells? AutoArrangeCells { get; set; }
        public Infragistics.Windows.Controls.SelectionType? SelectionTypeRecord { get; set; }
        public LabelLocation? LabelLocation { get; set; }
        public RecordSelectorLocation? RecordSelectorLocation { get; set; }
        public SortEvaluationMode? SortEvaluationMode { get; set; }

        /// <summary>Style of the rows of the layout.</summary>
        public Style DataRecordPresenterStyle { get; set; }
    }

    /// <summary>
    /// One column: a property of the data item, by name.
    /// </summary>
    public class Field
    {
        /// <summary>Name of the item's property shown in the column.</summary>
        public string Name { get; set; }

        public Visibility Visibility { get; set; } = Visibility.Visible;

        public FieldLength Width { get; set; }

        /// <summary>Whether the user may edit the cells (null: when the property can be written).</summary>
        public bool? AllowEdit { get; set; }

        public Style CellValuePresenterStyle { get; set; }

        /// <summary>.NET format string for the values.</summary>
        public string Format { get; set; }

        public HorizontalAlignment HorizontalContentAlignment { get; set; } = HorizontalAlignment.Left;
    }

    /// <summary>The fields of a layout.</summary>
    public class FieldCollection : ObservableCollection<Field>
    {
    }

    /// <summary>
    /// The fields shown for one kind of data item. The grid picks for each item the layout whose
    /// field names best match the item's properties.
    /// </summary>
    public class FieldLayout
    {
        public string Key { get; set; }

        public FieldLayoutSettings Settings { get; } = new FieldLayoutSettings();

        public FieldSettings FieldSettings { get; } = new FieldSettings();

        public FieldCollection Fields { get; } = new FieldCollection();
    }

    /// <summary>The layouts of a grid.</summary>
    public class FieldLayoutCollection : ObservableCollection<FieldLayout>
    {
    }
}
