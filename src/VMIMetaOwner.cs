/*
 * Owns a string-keyed Meta dictionary and checks it against other data, with a BeforeLoad
 * callback.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;

namespace IXRANEX
{
    public interface VMIMetaOwner
    {
        public Dictionary<string, string> Meta { get; }

        public bool CheckConsistency(Dictionary<string, string> dataToCompare, VMSerializationManager.BeforeLoad onBeforeLoad);
    }
}
