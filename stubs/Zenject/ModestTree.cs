// Stand-in for ModestTree (Zenject's utility library): the IsEmpty extension. Plain stand-in, not the product.
using System.Collections;

namespace ModestTree
{
    public static class LinqExtensions
    {
        public static bool IsEmpty(this IEnumerable enumerable) => !enumerable.GetEnumerator().MoveNext();
    }
}
