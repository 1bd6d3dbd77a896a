/*
 * Event arguments carrying one item, with a Handled flag that starts false and that handlers may
 * set.
 */
using System;

namespace Com.SellaTo.Pmvp.Utils
{
    public class HandledEventArgs<T> : EventArgs
    {
        public bool Handled { get; set; }
        public T Item { get; private set; }

        public HandledEventArgs(T item)
        {
            Handled = false;
            Item = item;
        }
    }
}
