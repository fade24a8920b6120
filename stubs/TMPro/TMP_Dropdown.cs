// Stand-in for TextMeshPro's TMP_Dropdown (TMPro): a Selectable, which is all the project uses of it. Plain stand-in, not the product; no option list.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
    }
}
