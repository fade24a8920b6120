// Stand-in for UnityEditor.EditorApplication (Unity editor): the update callback, called once per frame the host plays. Plain stand-in, not the product.
namespace UnityEditor
{
    public static class EditorApplication
    {
        public delegate void CallbackFunction();

        public static CallbackFunction update;

        static EditorApplication()
        {
            // Runs only while host frames run; Unity's editor calls update in edit mode too, not
            // only in play.
            UnityEngine.Host.FrameUpdate += () => update?.Invoke();
        }
    }
}
