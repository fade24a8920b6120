namespace IXRANEX
{
    /// <summary>
    /// A VMScriptableObject whose final class is known to its base, as VMAssetInstance needs.
    /// </summary>
    public abstract class VMScriptableObjectWithFactory<TFinalClass> : VMScriptableObject
    {
    }
}
