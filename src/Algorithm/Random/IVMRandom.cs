/*
 * Contract for integer generators: set a range, then draw numbers from it.
 */
namespace IXRANEX.Algorithm.Random
{
    public interface IVMRandom
    {
        void ChangeRange(int min, int max);
        
        int NextRandom();
    }
}
