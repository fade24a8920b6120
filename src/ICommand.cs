/*
 * Contract for a runnable, cancellable command that raises Completed, Failed, Canceled and
 * Disposed events carrying a T.
 */
namespace IXRANEX
{
    public interface ICommand<T>
    {
        public event System.Action<T> Completed;

        public event System.Action<T> Failed;

        public event System.Action<T> Canceled;

        public event System.Action<T> Disposed;
        
        public void Run();

        public void Cancel();
    }
}
