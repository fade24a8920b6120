/*
 * Keeps free and busy items in two serialized lists that append each new entry at the end, so
 * PeekFree and TryGetFree in BusySet see the longest-waiting free item first. Removal takes out
 * the first matching entry.
 */
using UnityEngine;

namespace IXRANEX
{
    [System.Serializable]
    public sealed class BusyQueue<T> : BusySet<T>
    {
        [UnityEngine.SerializeField]
        private System.Collections.Generic.List<T> free = new System.Collections.Generic.List<T>();
        
        [UnityEngine.SerializeField]
        private System.Collections.Generic.List<T> busy = new System.Collections.Generic.List<T>();

        protected override System.Collections.Generic.IEnumerable<T> Free => free;

        protected override System.Collections.Generic.IEnumerable<T> Busy => busy;

        protected override void AddToFree(T obj) => free.Add(obj);

        protected override void RemoveFromFree(T obj) => free.Remove(obj);

        protected override void AddToBusy(T obj) => busy.Add(obj);

        protected override void RemoveFromBusy(T obj) => busy.Remove(obj);
    }
}
