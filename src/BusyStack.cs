/*
 * Keeps free and busy items in linked lists that add each new entry at the front, so BusySet hands
 * out the most recently freed item first. Remove deletes the first matching node.
 */
using System.Collections.Generic;

namespace IXRANEX
{
    public sealed class BusyStack<T> : BusySet<T>
    {
        private LinkedList<T> free = new LinkedList<T>();
        private LinkedList<T> busy = new LinkedList<T>();

        protected override System.Collections.Generic.IEnumerable<T> Free => free;

        protected override System.Collections.Generic.IEnumerable<T> Busy => busy;

        protected override void AddToFree(T obj) => free.AddFirst(obj);
        protected override void RemoveFromFree(T obj) => free.Remove(obj);
        protected override void AddToBusy(T obj) => busy.AddFirst(obj);
        protected override void RemoveFromBusy(T obj) => busy.Remove(obj);
    }
}
