/*
 * Keeps a list of result descriptions in which no two share a key. Join merges another set through
 * Add, so duplicates across sets are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRANEX.ResultDescription
{
    public class VMResultDescriptionSet
    {
        private List<VMResultDescription> _Set = new List<VMResultDescription>();
        /// <summary>
        /// Returns a copy, so callers cannot change the internal list.
        /// </summary>
        public List<VMResultDescription> Set => _Set.ToList();
        
        public bool Add(VMResultDescription newElem)
        {
            // Checks by reference first, then by key; returns false when either check finds a
            // match.
            if (_Set.Contains(newElem)) return false;
            if (_Set.Find(elem => elem.Equals(newElem)) != null) return false;
            _Set.Add(newElem);
            return true;
        }

        public void Join(VMResultDescriptionSet otherCollection)
        {
            foreach (VMResultDescription desc in otherCollection._Set)
            {
                Add(desc);
            }
        }
    }
}
