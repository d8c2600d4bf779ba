/*
 * Provides an ObservableCollection marked serializable whose change handlers are kept in
 * NonSerialized fields, so subscribers are not written out with the items. CollectionChanged and
 * PropertyChanged are overridden to store handlers in those fields, and the On methods raise them
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace Valdaro.Utils
{
    [Serializable()]
    public class SerializableObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// After deserialization both handler fields are null, so the collection has no subscribers
        /// until handlers are added again.
        /// </summary>
        [NonSerialized()]
        private NotifyCollectionChangedEventHandler _collectionChanged;

        [NonSerialized()]
        private PropertyChangedEventHandler _propertyChanged;

        public SerializableObservableCollection() : base()
        {
        }

        public SerializableObservableCollection(List<T> list)
            : base(list)
        {
        }

        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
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
            if (_collectionChanged != null)
            {
                // Handlers run inside BlockReentrancy, so the collection stays marked busy for the
                // duration of the call.
                using (BlockReentrancy())
                {
                    _collectionChanged(this, e);
                }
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

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, e);
            }
        }
    }
}
