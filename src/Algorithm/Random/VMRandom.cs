/*
 * Builds an IVMRandom of the requested type and sets its range before returning it.
 */
using System;

namespace IXRANEX.Algorithm.Random
{
    public static class VMRandom
    {
        public static IVMRandom CreateRandom<RandomType>(int min, int max) where RandomType : IVMRandom, new()
        {
            RandomType rand = new();
            rand.ChangeRange(min, max);
            return rand;
        }
    }
}
