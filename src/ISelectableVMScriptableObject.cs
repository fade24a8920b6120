/*
 * Lets an implementer expose a VMScriptableObject through the SelectableVMScriptableObject
 * property.
 */
namespace IXRANEX
{
    public interface ISelectableVMScriptableObject
    {
        VMScriptableObject SelectableVMScriptableObject { get; }
        
    }
}
