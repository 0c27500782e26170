/*
 * Defines four chain item states with explicit values, Clear 0 through Error 3.
 */
using System.Windows;
using System.Windows.Controls;
using Torratra.Common;

namespace WpfComponents.UserControls.OperatingProcedures
{
    public enum ChainItemState
    {
        Clear = 0,
        Check = 1,
        Warning = 2,
        Error = 3,
    }
}
