// Stand-in for Unity's TextMesh (3D text component): keeps the text set on it. For LocalizedTextMesh, which writes
// its localized text into the TextMesh beside it.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text;
    }
}
