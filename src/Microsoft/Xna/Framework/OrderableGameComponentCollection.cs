/*
 * Keeps game components in insertion order and also keeps two side lists: components that can
 * update, sorted by UpdateOrder, and drawable components, sorted by DrawOrder. Every insert or
 * remove through the Collection base goes through OnComponentAdded or OnComponentRemoved, which
 * update the side lists before raising the public events. While a component sits in a side list,
 * its order-changed event is subscribed, and a change removes and reinserts it so the list stays
 * sorted. Update and Draw walk only the side lists, so their call order comes from those lists
 * rather than from insertion order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Xna.Framework
{
    public class OrderableGameComponentCollection : Collection<IGameComponent>
    {
        public event EventHandler<GameComponentCollectionEventArgs> ComponentAdded;
        public event EventHandler<GameComponentCollectionEventArgs> ComponentRemoved;

        /// <summary>
        /// Raises a removal notification for every element before the base clears storage, so the
        /// side lists are emptied and order-changed handlers are detached while the items can still
        /// be read.
        /// </summary>
        protected override void ClearItems()
        {
            for (int i = 0; i < base.Count; i++)
            {
                this.OnComponentRemoved(new GameComponentCollectionEventArgs(base[i]));
            }
            base.ClearItems();
        }

        /// <summary>
        /// The side lists are updated before subscribers run, so a ComponentAdded handler already
        /// sees the component in the update and draw order.
        /// </summary>
        protected virtual void OnComponentAdded(GameComponentCollectionEventArgs eventArgs)
        {
            this._PrivateListAdd(eventArgs.GameComponent);
            if (this.ComponentAdded != null)
            {
                this.ComponentAdded(this, eventArgs);
            }
        }

        protected virtual void OnComponentRemoved(GameComponentCollectionEventArgs eventArgs)
        {
            this._PrivateListRemove(eventArgs.GameComponent);
            if (this.ComponentRemoved != null)
            {
                this.ComponentRemoved(this, eventArgs);
            }
        }

        /// <summary>
        /// The IndexOf guard stops a second insert and a second handler subscription. The scan
        /// stops at the first entry with a larger UpdateOrder, so equal orders keep arrival order:
        /// with orders [0,5,5,10] and a new 5, index ends at 3, after both existing 5s.
        /// </summary>
        private void _PrivateListAddUpdateable(IUpdateable updateable)
        {
            int index = this._updateableComponents.IndexOf(updateable);
            if (index < 0)
            {
                // Add the component where it belongs per UpdateOrder
                index = 0;
                while ((index < this._updateableComponents.Count) && (this._updateableComponents[index].UpdateOrder <= updateable.UpdateOrder))
                    index++;

                this._updateableComponents.Insert(index, updateable);
                updateable.UpdateOrderChanged += _updateable_UpdateOrderChanged;
            }
        }
        /// <summary>
        /// Unsubscribing first means no further order changes reach this collection; List.Remove
        /// simply returns false if the item is absent.
        /// </summary>
        private void _PrivateListRemoveUpdateable(IUpdateable updateable)
        {
            updateable.UpdateOrderChanged -= _updateable_UpdateOrderChanged;
            this._updateableComponents.Remove(updateable);
        }

        /// <summary>
        /// Same sorted insertion as for updateables but keyed on DrawOrder; for example, with
        /// orders [1,3] a new 2 goes to index 1.
        /// </summary>
        private void _PrivateListAddDrawable(IDrawable drawable)
        {
            int index = this._drawableComponents.IndexOf(drawable);
            if (index < 0)
            {
                // Add the component where it belongs per DrawOrder
                index = 0;
                while ((index < this._drawableComponents.Count) && (this._drawableComponents[index].DrawOrder <= drawable.DrawOrder))
                    index++;

                this._drawableComponents.Insert(index, drawable);
                drawable.DrawOrderChanged += _drawable_DrawOrderChanged;
            }
        }

        private void _PrivateListRemoveDrawable(IDrawable drawable)
        {
            drawable.DrawOrderChanged -= _drawable_DrawOrderChanged;
            this._drawableComponents.Remove(drawable);
        }

        /// <summary>
        /// A component may implement both interfaces and then lands in both lists; one that
        /// implements neither is kept only in the main collection.
        /// </summary>
        private void _PrivateListAdd(IGameComponent item)
        {
            IUpdateable updatable = item as IUpdateable;
            if (updatable != null)
            {
                this._PrivateListAddUpdateable(updatable);
            }

            // Add it to the draw list
            IDrawable drawable = item as IDrawable;
            if (drawable != null)
            {
                this._PrivateListAddDrawable(drawable);
            }
        }
        private void _PrivateListRemove(IGameComponent item)
        {
            IUpdateable updatable = item as IUpdateable;
            if (updatable != null)
            {
                this._PrivateListRemoveUpdateable(updatable);
            }

            // Remove it from the draw list
            IDrawable drawable = item as IDrawable;
            if (drawable != null)
            {
                this._PrivateListRemoveDrawable(drawable);
            }
       }

        /// <summary>
        /// Removing and reinserting re-sorts by the new UpdateOrder; the reinserted item goes after
        /// any others that now share its order.
        /// </summary>
        private void _updateable_UpdateOrderChanged(object sender, EventArgs e)
        {
            IUpdateable updatable = sender as IUpdateable;
            this._PrivateListRemoveUpdateable(updatable);
            this._PrivateListAddUpdateable(updatable);
        }

        private void _drawable_DrawOrderChanged(object sender, EventArgs e)
        {
            IDrawable drawable = sender as IDrawable;
            this._PrivateListRemoveDrawable(drawable);
            this._PrivateListAddDrawable(drawable);
        }


   
        /// <summary>
        /// Side lists ordered by UpdateOrder and DrawOrder; they hold only components that are
        /// currently in the collection and implement the matching interface.
        /// </summary>
        List<IUpdateable> _updateableComponents = new List<IUpdateable>();
        List<IDrawable> _drawableComponents = new List<IDrawable>();
        /// <summary>
        /// The duplicate check runs before the base insert, so a repeated component throws and
        /// leaves the collection unchanged. A null item is stored but raises no event and joins
        /// neither side list.
        /// </summary>
        protected override void InsertItem(int index, IGameComponent item)
        {
            if (this.IndexOf(item) != -1)
            {
                throw new ArgumentException("Cannot add the same component multiple times");
            }
            base.InsertItem(index, item);

            if (item != null)
            {
                this.OnComponentAdded(new GameComponentCollectionEventArgs(item));
            }

        }

        /// <summary>
        /// The component is read before the base removal, because afterwards the index no longer
        /// refers to it.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            IGameComponent component = base[index];
            base.RemoveItem(index);
            if (component != null)
            {
                this.OnComponentRemoved(new GameComponentCollectionEventArgs(component));
            }
        }
        /// <summary>
        /// Indexer assignment always throws; replacing a component has to be done as a remove
        /// followed by an insert.
        /// </summary>
        protected override void SetItem(int index, IGameComponent item)
        {
            throw new NotSupportedException("Cannot set items into OrderableGameComponentCollection");
        }
        /// <summary>
        /// Initialization follows insertion order in the main collection, not UpdateOrder.
        /// </summary>
        public virtual void Initialize()
        {
            for (int i = 0; i < base.Count; i++)
            {
                base[i].Initialize();
            }
        }

        /// <summary>
        /// Only enabled components are updated, in ascending UpdateOrder.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            for (int i = 0; i < this._updateableComponents.Count; i++)
            {
                if (_updateableComponents[i].Enabled)
                {
                    _updateableComponents[i].Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Only visible components are drawn, in ascending DrawOrder.
        /// </summary>
        public virtual void Draw(GameTime gameTime)
        {
            for (int i = 0; i < _drawableComponents.Count; i++)
            {
                if (_drawableComponents[i].Visible)
                {
                    _drawableComponents[i].Draw(gameTime);

                }
            }
        }

    }
}
