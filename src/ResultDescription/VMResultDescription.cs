/*
 * Holds a description key that is set through Initialize, which returns the same instance for
 * chaining, and compares instances by that key.
 */
using System;

namespace IXRANEX.ResultDescription
{
    public class VMResultDescription : VMScriptableObject
    {
        public string DescripitonKey { get; protected set; }
         
        public VMResultDescription Initialize(string descripitonKey)
        {
            DescripitonKey = descripitonKey;
            return this;
        }

        /// <summary>
        /// If the content equals the otherDesc, them it's the same
        /// </summary>
        public bool Equals(VMResultDescription other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            
            // Two distinct instances with the same key count as equal; VMResultDescriptionSet uses
            // this to drop duplicates.
            return DescripitonKey.Equals(other.DescripitonKey);
        }
    }
}
