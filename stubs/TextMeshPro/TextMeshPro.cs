// Stand-in for TextMeshPro (namespace TMPro): TMP_Text holds the shown text; TextMeshPro is the 3D text component.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public override string DescribeForDump() => "text \"" + m_text.Replace("\n", "\\n") + "\"";
    }

    public class TextMeshPro : TMP_Text { }
}
