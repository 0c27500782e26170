/*
 * Declares a RequestClose event for implementers to raise when requesting closure.
 */
using System;

namespace WpfComponents
{
    internal interface IiCloseable
    {
        event EventHandler<EventArgs> RequestClose;
    }
}
