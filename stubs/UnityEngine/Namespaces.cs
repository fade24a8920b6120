// Stand-in for the UnityEngine.Assertions and UnityEngine.Serialization namespaces (Unity engine), which src/ imports without using anything in them: one empty type in each, so that the usings compile. Plain stand-in, not the product.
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
    }
}
