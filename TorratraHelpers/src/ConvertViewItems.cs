using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Torratra.DataTypes;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.Sample;
using Torratra.Common;

namespace Torratra.Helpers
{
    /// <summary>
    /// Turns a grid selection into the spectra it contains.
    /// </summary>
    public static class ConvertViewItems
    {
        private const string Logger = "Torratra.Helpers.ConvertViewItems";
        /// <summary>
        /// Converts a selected group of spectra in an Infragistics grid to a list.
        /// </summary>
        /// <param name="param">The object to try and convert (CellClicked event from Infragistics)</param>
        /// <returns>List of SpectrumItem objects</returns>
        public static List<SpectrumItem> SelectedSpectrumItemsConverter(object param)
        {
            // The list is returned even when the input is wrong or an exception is thrown, so
            // callers get an empty list instead of null.
            var items = new List<SpectrumItem>();
            try
            {
                var holder = param as DataPresenterBase.SelectedItemHolder;
                if (holder != null)
                {
                    var cells = holder.Cells;
                    if (cells != null)
                    {
                        if (cells.Count > 0)
                        {
                            foreach (Cell cell in cells)
                            {
                                // Rows that are not spectra, such as groups or correlations, are
                                // skipped without error.
                                var item = cell.Record.DataItem as SpectrumItem;
                                if (item != null)
                                {
                                    items.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so a partly filled list can be returned.
                SystemLogger.Exception(Logger, "SelectedSpectrumItemsConverter", ex);
            }

            return items;
        }

        /// <summary>
        /// The library samples of a grid selection, each once.
        /// </summary>
        public static List<LibrarySample> SelectedLibrarySampleConverter(object param)
        {
            return SelectedDataItems<LibrarySample>(param, "SelectedLibrarySampleConverter");
        }

        /// <summary>
        /// The libraries of a grid selection, each once.
        /// </summary>
        public static IEnumerable<LibraryAdapter> SelectedLibraryConverter(object param)
        {
            return SelectedDataItems<LibraryAdapter>(param, "SelectedLibraryConverter");
        }

        /// <summary>
        /// The operating procedures of a grid selection, each once.
        /// </summary>
        public static List<OpAdapter> SelectedOpAdaptersConverter(object param)
        {
            return SelectedDataItems<OpAdapter>(param, "SelectedOpAdaptersConverter");
        }

        /// <summary>
        /// The samples of a grid selection, each once.
        /// </summary>
        public static List<SampleAdapter> SelectedSampleAdaptersConverter(object param)
        {
            return SelectedDataItems<SampleAdapter>(param, "SelectedSampleAdaptersConverter");
        }

        /// <summary>
        /// The sample results of a grid selection, each once.
        /// </summary>
        public static IEnumerable<SampleResult> SelectedSampleResultsConverter(object param)
        {
            return SelectedDataItems<SampleResult>(param, "SelectedSampleResultsConverter");
        }

        /// <summary>
        /// The items of type T behind the selected cells, in selection order and each once; rows of
        /// other types are skipped, and anything but a grid selection gives an empty list.
        /// </summary>
        private static List<T> SelectedDataItems<T>(object param, string caller) where T : class
        {
            var items = new List<T>();
            try
            {
                var holder = param as DataPresenterBase.SelectedItemHolder;
                if (holder?.Cells != null)
                {
                    items.AddRange(holder.Cells.Select(cell => cell.Record.DataItem as T).Where(item => item != null).Distinct());
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(Logger, caller, ex);
            }

            return items;
        }
    }
}
