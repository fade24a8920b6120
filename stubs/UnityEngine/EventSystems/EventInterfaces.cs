// Stand-in for the UnityEngine.EventSystems pointer enter and exit handler interfaces (Unity UI): the handlers that the host calls. Plain stand-in, not the product.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
