// Stand-in for TextMesh Pro's TMPro.TextMeshProUGUI: a UI text holding its string (nothing is drawn).
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : MaskableGraphic
    {
        string m_text = "";

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public void SetText(string sourceText) => text = sourceText;
    }
}
