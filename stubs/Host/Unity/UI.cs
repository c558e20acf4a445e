// Stand-in for Unity's canvas UI: Canvas, CanvasGroup (alpha, interactable, raycast blocking),
// CanvasRenderer, RectTransform (size) and the uGUI components (UnityEngine.UI: Graphic with its
// colour, MaskableGraphic, CanvasScaler, LayoutGroup, ContentSizeFitter).
namespace UnityEngine
{
    public partial class Canvas : Behaviour { }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public partial class CanvasRenderer : Component { }

    public partial class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    }
}

namespace UnityEngine.UI
{
    public partial class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public partial class MaskableGraphic : Graphic { }
    public partial class CanvasScaler : MonoBehaviour { }
    public abstract partial class LayoutGroup : MonoBehaviour { }
    public partial class ContentSizeFitter : MonoBehaviour { }
}
