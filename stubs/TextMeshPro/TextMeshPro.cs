// Stand-in for TextMesh Pro (namespace TMPro): a 3D text component that keeps the text set on it.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        public string text;
    }
}
