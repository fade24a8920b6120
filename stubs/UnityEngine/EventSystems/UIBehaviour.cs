// Stand-in for UnityEngine.EventSystems.UIBehaviour (Unity UI): the base of the UI components, declaring the overridable messages that the core calls by name. Plain stand-in, not the product.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }
    }
}
