/*
 * Asset that stores the build's version and revision number as strings, reached through a lazily
 * found static Instance. The revision is also offered as an int, parsed once and cached until
 * SetBuildData replaces the values.
 */
using System;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

namespace IXRANEX.BuildData
{
    [CreateAssetMenu(fileName = "VMBuildData", menuName = "IXRANEX/BuildData", order = 1)]
    public class VMBuildData : SerializedScriptableObject
    {
        [NonSerialized] private int _RevisionNumberIntegerCache = -1;
        
        [SerializeField] private string _Version;
        [SerializeField] private string _RevisionNumber;

        private static VMBuildData _Instance;
        public static VMBuildData Instance
        {
            get
            {
                // Searches loaded objects of this type and keeps the first one found; if none is
                // found, Instance stays null and the search repeats on the next access.
                if (_Instance == null)
                {
                    _Instance = Resources.FindObjectsOfTypeAll<VMBuildData>().FirstOrDefault();
                }
                
                return _Instance;
            }
        }

        public string Version
        {
            get
            {
                return _Version;
            }
        }

        public string RevisionNumber
        {
            get
            {
                return _RevisionNumber;
            }
        }

        public int RevisionNumberInteger
        {
            get
            {
                // -1 marks an unparsed value. int.Parse throws on text that is not an integer, and
                // a negative parsed revision is parsed again on every read.
                if (_RevisionNumberIntegerCache <= -1)
                {
                    _RevisionNumberIntegerCache = int.Parse(_RevisionNumber);
                }

                return _RevisionNumberIntegerCache;
            }
        }

        public void SetBuildData(string version, string revisionNumber)
        {
            _Version = version;
            _RevisionNumber = revisionNumber;
            _RevisionNumberIntegerCache = -1;
        }

        private void RefreshBuildData()
        {
          
        }
    }
}
