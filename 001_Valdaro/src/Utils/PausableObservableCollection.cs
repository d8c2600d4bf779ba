/*
 * Wraps ObservableCollection so that collection-change notifications can be held back. While
 * Paused is true, each change only sets a pending flag. Setting Paused to false then sends one
 * Reset in place of all the held changes. Handlers live in a private delegate that
 * OnCollectionChanged and CheckCollectionChanged both read, while property-change notifications
 * pass straight through without pausing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Valdaro.Utils
{
    /// <summary>
    /// Implementation of ObservableCollection that supports pausing of notifications.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PausableObservableCollection<T> : ObservableCollection<T>
    {

        private bool _paused;
        /// <summary>
        /// True once at least one change was held back while paused; it is cleared only by
        /// CheckCollectionChanged.
        /// </summary>
        private bool _pendingChanges;
        /// <summary>
        /// Backing delegate for the overridden event, used instead of the base class's event
        /// storage so that notifications can be held back.
        /// </summary>
        NotifyCollectionChangedEventHandler _collectionChanged;
        PropertyChangedEventHandler _propertyChanged;

        public PausableObservableCollection() : base()
        {
        }

        public PausableObservableCollection(List<T> list) : base(list)
        {
        }

        /// <summary>
        /// Indicate if the notifications are suspended or not.
        /// </summary>
        /// <remarks>
        /// If false and there are pending notifications, they are immediatly resent.
        /// </remarks>
        public bool Paused
        {
            get
            {
                return _paused;
            }
            set
            {
                // Unpausing flushes pending changes. Example: pause, add three items, remove one,
                // then unpause; listeners get a single Reset and none of the four changes.
                _paused = value;
                if (!_paused)
                    CheckCollectionChanged();
            }
        }

        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            // Synchronized accessors lock on this instance, so concurrent subscribe and
            // unsubscribe calls do not race on the delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _collectionChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _collectionChanged -= value;
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Nothing is recorded when there are no handlers. A change made while paused with no
            // subscribers therefore gives no Reset on unpause, even if a handler subscribes before
            // then.
            if (_collectionChanged != null)
            {
                if (Paused)
                {
                    _pendingChanges = true;
                }
                else
                {
                    using (BlockReentrancy())
                    {
                        _collectionChanged(this, e);
                    }
                }
            }
        }

        /// <summary>
        /// With changes pending, this sends a single Reset, since the individual adds and removes
        /// were not kept.
        /// </summary>
        private void CheckCollectionChanged()
        {
            if (_pendingChanges)
            {
                if (_collectionChanged != null)
                {
                    using (BlockReentrancy())
                    {
                        _collectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    }
                }
                // Cleared even when no handler exists, so held changes are dropped rather than
                // carried to a later unpause.
                _pendingChanges = false;
            }
        }

        protected override event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._propertyChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._propertyChanged -= value;
            }
        }

        /// <summary>
        /// Property notifications such as Count are not paused, so listeners can see them while the
        /// matching collection changes are still held.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, e);
            }
        }
    }
}
