// Stand-in for TextMeshPro (TMPro): TMP_Text with its text, font, size, alignment, wrapping, colour
// and rect; the world-space TextMeshPro (which brings its MeshRenderer, as the engine's
// RequireComponent does), the canvas TextMeshProUGUI, TMP_SubMeshUI and TMP_FontAsset.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, Left = 513, Center = 514, Right = 516 }

    public partial class TMP_FontAsset : Object { }

    public partial class TMP_Text : MaskableGraphic
    {
        private RectTransform _rect;
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;

        /// <summary>The text's rect, bound to its game object.</summary>
        public RectTransform rectTransform
        {
            get
            {
                if (_rect == null) { _rect = new RectTransform(); _rect.Rebind(gameObject); }
                return _rect;
            }
        }
    }

    public partial class TextMeshPro : TMP_Text
    {
        private void Awake()
        {
            if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>();
        }
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TMP_SubMeshUI : MaskableGraphic { }
}
