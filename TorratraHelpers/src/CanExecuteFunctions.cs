/*
 * Decides whether a grid selection allows a command. It accepts a single row that is not a
 * CorrelationItem, or several rows that are all SpectrumItem. Anything else gives false, including
 * a non-selection or an empty selection.
 */
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Torratra.DataTypes;

namespace Torratra.Helpers
{
    public class CanExecuteFunctions
    {
        public bool CanMultiSelectGridExecute(object o, bool zeroChildrenOkay)
        {
            var selectedItemHolder = o as DataPresenterBase.SelectedItemHolder;
            if (selectedItemHolder == null)
            {
                return false;
            }

            var cells = selectedItemHolder.Cells;
            if (cells == null || cells.Count < 1)
            {
                return false;
            }

            // With one cell, a SpectrumGroup with no members is refused unless zeroChildrenOkay is
            // set. Every other type of row is accepted.
            if (cells.Count == 1)
            {
                var parentObject = cells[0].Record.DataItem;

                if (parentObject is CorrelationItem)
                {
                    return false;
                }

                if (!zeroChildrenOkay && parentObject is SpectrumGroup && (parentObject as SpectrumGroup).Count < 1)
                {
                    return false;
                }

                return true;
            }

            // With several cells, one row of any type other than SpectrumItem makes the whole
            // selection fail.
            if (cells.Count > 1) // multiple selected
            {
                foreach (var parentObject in cells.Cast<Cell>().Select(t => t.Record.DataItem))
                {
                    if (parentObject is CorrelationItem)
                    {
                        return false;
                    }

                    if (parentObject is SpectrumGroup)
                    {
                        return false;
                    }

                    if (!(parentObject is SpectrumItem))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
