/*
 * Gives a poolable object a hook that runs when it is returned to its pool.
 */
namespace IXRANEX
{
    public interface IVMPoolable
    {
        void OnReturnToPool();
    }
}
