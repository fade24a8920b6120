/*
 * Provides serializable root objects, either one looked up by Type or all of them at once.
 */
using System;

namespace IXRANEX
{
    public interface ISerializableRootsProvider
    {
        public VMSerializableScriptableObject GetRoot(Type type);
        public VMSerializableScriptableObject[] GetRoots();
    }
}
