// Stand-in for UnityEngine.AsyncOperation (Unity engine): done when the host's frame completes it. Plain stand-in, not the product.
namespace UnityEngine
{
    public class AsyncOperation
    {
        /// <summary>
        /// Internal here, though Unity's isDone is public; there is no progress or completed event.
        /// </summary>
        internal bool isDone { get; private set; }

        internal void Complete()
        {
            isDone = true;
        }
    }
}
