using System;
using System.Collections.Generic;
using Infragistics.Windows.DataPresenter;
using Torratra.DataTypes;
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
    }
}
