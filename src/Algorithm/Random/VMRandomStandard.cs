/*
 * Draws each number independently with UnityEngine.Random.Range over the stored range, with min
 * inclusive and max exclusive, so repeats are possible.
 */
using UnityEngine;

namespace IXRANEX.Algorithm.Random
{
    public class VMRandomStandard : IVMRandom
    {
        private int Min;
        private int Max;
        
        public void ChangeRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int NextRandom()
        {
            return UnityEngine.Random.Range(Min, Max);
        }
    }        
}
