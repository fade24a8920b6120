// Stand-in for UnityEngine.EventSystems.BaseEventData and PointerEventData (Unity UI): the data the host hands to the UI handlers. Plain stand-in, not the product; there is no EventSystem, the host calls the handlers itself.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        /// <summary>Stand-in only: Unity builds event data from an EventSystem, which is not stood in; the host creates it directly.</summary>
        public BaseEventData()
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>Stand-in only: Unity builds event data from an EventSystem, which is not stood in; the host creates it directly.</summary>
        public PointerEventData()
        {
        }
    }
}
