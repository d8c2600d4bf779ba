/*
 * Carries a requested window state as event data; the value is set once in the constructor and
 * only read afterward.
 */
using System;

namespace Valdaro
{
    public class WindowRequestedStateChangedEventArgs : EventArgs
    {
        private WindowRequestedState _state;
        public WindowRequestedStateChangedEventArgs(WindowRequestedState state)
        {
            _state = state;
        }
        /// <summary>
        /// Read-only: there is no setter.
        /// </summary>
        public WindowRequestedState State { get { return _state; } }
    }
}
