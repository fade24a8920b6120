/*
 * Contract for a collection that tracks members as free or busy. It offers counts and peeks per
 * state, moving items between states, adding straight into either state, removal, and TryGetFree
 * with an optional predicate.
 */
using System.Collections.Generic;

namespace IXRANEX
{
    public interface IBusySet<T>
    {
        bool HasFree { get; }
        bool HasBusy { get; }
        bool HasAny { get; }
        bool Contains(T obj);
        int FreeCount { get; }
        int BusyCount { get; }
        int AllCount { get; }
        IReadOnlyCollection<T> All { get; }
        
        T PeekFree();
        
        T PeekBusy();

        void SetBusy(T obj);

        void SetFree(T obj);

        bool TryGetFree(out T obj, System.Func<T, bool> condition = null);

        void AddNewFree(T obj);

        void AddNewBusy(T obj);

        void RemoveFree(T obj);

        void RemoveBusy(T obj);
        
        void Remove(T obj);
    }
}
