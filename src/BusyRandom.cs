/*
 * Keeps free and busy items in lists that insert each new entry at a random position, so the first
 * free item BusySet returns is random. When built with a state, the draws come from that private
 * sequence; otherwise they come from Unity's shared generator.
 */
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace IXRANEX
{
    public sealed class BusyRandom<T> : BusySet<T>
    {
        private List<T> free = new List<T>();
        private List<T> busy = new List<T>();
        private Random.State randomState;
        private bool usingCustomSeed;

        protected override System.Collections.Generic.IEnumerable<T> Free => free;

        protected override System.Collections.Generic.IEnumerable<T> Busy => busy;

        public BusyRandom()
        {
            randomState = Random.state;
        }
        public BusyRandom(Random.State randomState)
        {
            this.randomState = randomState;
            usingCustomSeed = true;
        }

        protected override void AddToFree(T obj)
        {
            // Swaps this instance's state into the global generator for one draw, saves the
            // advanced state and restores the caller's state. This keeps the seeded sequence
            // reproducible and leaves other random users unaffected.
            if (usingCustomSeed)
            {
                var oldState = Random.state;
                Random.state = randomState;
                // The int Range excludes its maximum, so Count + 1 allows every slot including the
                // end: with two items the index is 0, 1 or 2.
                free.Insert(Random.Range(0, free.Count + 1), obj);
                randomState = Random.state;
                Random.state = oldState;
            }
            else
            {
                free.Insert(Random.Range(0, free.Count + 1), obj);
            }
        }
        protected override void RemoveFromFree(T obj) => free.Remove(obj);
        protected override void AddToBusy(T obj)
        {
            if (usingCustomSeed)
            {
                var oldState = Random.state;
                Random.state = randomState;
                busy.Insert(Random.Range(0, busy.Count + 1), obj);
                randomState = Random.state;
                Random.state = oldState;
            }
            else
            {
                busy.Insert(Random.Range(0, busy.Count + 1), obj);
            }
        }
        protected override void RemoveFromBusy(T obj) => busy.Remove(obj);
    }
}
