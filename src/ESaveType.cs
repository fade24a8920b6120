/*
 * Names the kinds of save: normal, auto, time and quick saves.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace IXRANEX
{
    public enum ESaveType
    {
        NormalSave,
        AutoSave,
        TimeSave,
        QuickSave
    }
}
