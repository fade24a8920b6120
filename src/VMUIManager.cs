/*
 * Holds the UI defaults and the camera the UI is measured against. Both are reached through Get,
 * which finds the scene's manager once and caches it.
 */
using UnityEngine;

namespace IXRANEX
{
    public class VMUIManager : MonoBehaviour
    {
        // System's attribute: inside IXRANEX, [Serializable] names IXRANEX.SerializableAttribute, which Unity ignores.
        [System.Serializable]
        public class UIDefaults
        {
            public bool AutoScroll = true;
            public bool DebugTooltipActive;
            public float MaxTextWidth = 400f;
            public float MaxTextHeight = 600f;
            public float ScrollDuration = 5f;
            public float DisplayDelay = 0.5f;
            public float ReferenceRatio = 16f / 9f;
            public float CursorXOffset = 20f;
            public float CursorYOffset = 20f;
            public float PanelFadeInTime = 0.2f;
            public float PanelFadeOutTime = 0.2f;
        }

        private static VMUIManager Instance;

        [SerializeField] private Camera Camera;

        public UIDefaults VMDefaults = new UIDefaults();

        public Camera GetCamera => Camera;

        /// <summary>
        /// Camera aspect over the reference ratio: a 1920x1080 screen gives 1.778 / 1.778 = 1, and
        /// a 4:3 screen gives 1.333 / 1.778 = 0.75.
        /// </summary>
        public float ScreenAspectScale => Camera.aspect / VMDefaults.ReferenceRatio;

        public Vector3 ScreenAspectScaleVector3 => new Vector3(ScreenAspectScale, ScreenAspectScale, 1f);

        public static VMUIManager Get()
        {
            // Unity's == makes a destroyed cached manager count as null, so the scene is searched
            // again. With no manager found, null is returned and the next call searches again.
            if (Instance == null)
            {
                Instance = FindObjectOfType<VMUIManager>();
            }

            return Instance;
        }
    }
}
