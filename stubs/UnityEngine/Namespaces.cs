// Stand-in for UnityEngine.Assertions and UnityEngine.Serialization (Unity engine): the project imports these namespaces and calls nothing in them. Plain stand-in, not the product.
using System;

namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
