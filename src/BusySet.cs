/*
 * Tracks items split into free and busy sides, keeping the full member list here and leaving free
 * and busy storage to subclasses. The order a subclass keeps decides which item PeekFree, PeekBusy
 * and TryGetFree return. Items enter through AddNewFree or AddNewBusy and move between sides with
 * SetBusy and SetFree. They leave through the Remove methods, which update both the full list and
 * the sides.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;

namespace IXRANEX
{
    [System.Serializable]
    public abstract class BusySet<T> : IBusySet<T>
    {
        [UnityEngine.SerializeField]
        private List<T> all = new List<T>();

        protected abstract System.Collections.Generic.IEnumerable<T> Free { get; }
        protected abstract System.Collections.Generic.IEnumerable<T> Busy { get; }

        protected abstract void AddToFree(T obj);
        protected abstract void RemoveFromFree(T obj);
        protected abstract void AddToBusy(T obj);
        protected abstract void RemoveFromBusy(T obj);

        public bool HasFree => IsAny(Free);
        public bool HasBusy => IsAny(Busy);
        public bool HasAny => IsAny(all);

        public int FreeCount => GetCount(Free);
        public int BusyCount => GetCount(Busy);
        public int AllCount => all.Count;

        /// <summary>
        /// The shown subclasses expose List or LinkedList, both read-only collections, so the first
        /// branch answers from Count without enumerating.
        /// </summary>
        private bool IsAny(IEnumerable<T> enumerable)
        {
            if (enumerable is IReadOnlyCollection<T> readOnlyCollOfT)
                return readOnlyCollOfT.Count > 0;

            if (enumerable is ICollection<T> collOfT)
                return collOfT.Any();

            return enumerable.Any();
        }

        private int GetCount(IEnumerable<T> enumerable)
        {
            if (enumerable is IReadOnlyCollection<T> readOnlyCollOfT)
                return readOnlyCollOfT.Count;

            if (enumerable is ICollection<T> collOfT)
                return collOfT.Count;

            return enumerable.Count();
        }

        /// <summary>
        /// Wraps the list in a fresh read-only view on each call; the view reflects later changes
        /// rather than holding a snapshot.
        /// </summary>
        public IReadOnlyCollection<T> All
            => new ReadOnlyCollection<T>(all);

        public T PeekFree() => Free.FirstOrDefault();
        public T PeekBusy() => Busy.FirstOrDefault();

        public void SetBusy(T obj)
        {
            RemoveFromFree(obj);
            AddToBusy(obj);
        }
        public void SetFree(T obj)
        {
            RemoveFromBusy(obj);
            AddToFree(obj);
        }
        /// <summary>
        /// Returns the first free item, in the subclass's order, that meets condition, or the first
        /// free item at all when condition is null.
        /// </summary>
        public bool TryGetFree(out T obj, System.Func<T, bool> condition = null)
        {
            if (System.Object.ReferenceEquals(condition, null) == false)
            {
                obj = Free.FirstOrDefault(o => condition(o));
                return obj != null;
            }
            else
            {
                obj = Free.FirstOrDefault();
                return obj != null;
            }
        }

        /// <summary>
        /// There is no duplicate check: adding the same item twice puts two entries in the full
        /// list and on the side, and each removal call takes out only one.
        /// </summary>
        public void AddNewFree(T obj)
        {
            this.all.Add(obj);
            AddToFree(obj);
        }
        public void AddNewBusy(T obj)
        {
            this.all.Add(obj);
            AddToBusy(obj);
        }

        public void RemoveFree(T obj)
        {
            RemoveFromFree(obj);
            this.all.Remove(obj);
        }
        public void RemoveBusy(T obj)
        {
            RemoveFromBusy(obj);
            this.all.Remove(obj);
        }
        /// <summary>
        /// Clears the item from the full list and both sides, for callers that do not know which
        /// side holds it.
        /// </summary>
        public void Remove(T obj)
        {
            this.all.Remove(obj);
            RemoveFromBusy(obj);
            RemoveFromFree(obj);
        }

        public bool Contains(T obj)
        {
            return all.Contains(obj);
        }
    }
}
