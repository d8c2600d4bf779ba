using System;
using System.Linq;
using System.Windows;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Valdaro.DTO;
using Valdaro.Interfaces;

namespace Valdaro.CuesNew
{
    /// <summary>
    ///  Observable collection of <c>Cuelist</c> objects belonging to a catalog.
    /// </summary>
    public class CuelistCollection : ObservableCollection<ICuelist>
    {
        // Private backing field for the Catalog property.
        ICuelistCatalog _catalog;

        // Private member holds event handler to be added/removed from CueListPropertyItems.
        private PropertyChangedEventHandler _handler;

        /// <summary>
        /// Class constructor requires new collection be assigned to a catalog, which is parent object.
        /// </summary>
        internal CuelistCollection(ICuelistCatalog catalog)
        {
            this.Catalog = catalog;
            // A single delegate instance is kept so every unsubscribe removes exactly what the
            // matching subscribe added.
            _handler = new PropertyChangedEventHandler(CuelistCollection_PropertyChanged);
        }

        /// <summary>
        /// Public read-only object reference to the collections's parent catalog.
        /// </summary>
        public ICuelistCatalog Catalog
        {
            get { return _catalog; }
            private set { _catalog = value; }
        }


        /******* Overrides of ObservableCollection<> methods ********/

        //Private handler for raising event when the name of a list in the collection is updated.
        private void CuelistCollection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Cuelist sendr = sender as Cuelist;
            // Only a rename triggers a refresh. Reset makes bound views re-read the whole
            // collection, since no item was added or removed.
            if (e.PropertyName.Equals("Name") && (sendr != null))
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }


        // Clears property change handlers before clearing the collection.
        protected override void ClearItems()
        {
            // The base clear raises a Reset that lists no removed items, so handlers must be
            // detached while the items are still reachable.
            foreach (Cuelist x in this.Items)
            {
                x.PropertyChanged -= _handler;
            }
            base.ClearItems();
        }


        /// <summary>
        /// Overriden insert to add property change handler.
        /// </summary>
        protected override void InsertItem(int index, ICuelist item)
        {
            // The item is inserted first, so the handler is attached only after the base insert
            // succeeds.
            base.InsertItem(index, item);
            (item as Cuelist).PropertyChanged += _handler;
        }


        /// <summary>
        /// Overriden Remove method, which handles removal of the handler to prevent memory leaks.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            (this[index] as Cuelist).PropertyChanged -= _handler;
            // Detach before the base call, because afterwards this[index] no longer refers to the
            // removed item.
            base.RemoveItem(index);
        }

        // Overridden set to remove and then add property change handlers.
        protected override void SetItem(int index, ICuelist item)
        {
            (this[index] as Cuelist).PropertyChanged -= _handler;
            // The old item loses its handler before it is replaced, so it never triggers refreshes
            // on this collection again.
            base.SetItem(index, item);
            (item as Cuelist).PropertyChanged += _handler;
        }
    }
}
