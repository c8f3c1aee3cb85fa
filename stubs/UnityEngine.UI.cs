// Stand-in for Unity's UI assembly (UnityEngine.UI with UnityEngine.EventSystems), written from
// what the mod calls. Settings are held as set; nothing is drawn, and layout is only the list's
// height.
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Filled }
        public enum FillMethod { Horizontal }
        public enum OriginHorizontal { Left, Right }

        private float _fillAmount = 1f;
        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod;
        public int fillOrigin;
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData) { onClick.Invoke(); }

        protected internal override Component Copy()
        {
            Button b = (Button)base.Copy();
            b.onClick = (ButtonClickedEvent)onClick.Copy();
            return b;
        }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public class GraphicRaycaster : MonoBehaviour { }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Elastic, Clamped }
        public bool horizontal = true, vertical = true;
        public MovementType movementType;
        public float scrollSensitivity;
        public RectTransform viewport, content;
    }

    public class Mask : MonoBehaviour
    {
        public bool showMaskGraphic = true;
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding;
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth, childControlHeight, childForceExpandWidth, childForceExpandHeight;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class LayoutElement : MonoBehaviour
    {
        public float minWidth, minHeight, preferredWidth, preferredHeight, flexibleWidth;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode verticalFit;
    }

    public static class LayoutRebuilder
    {
        // Lays out the root alone: a vertical group stacks its active children, and a
        // ContentSizeFitter gives the root the height they take.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            VerticalLayoutGroup group = layoutRoot.GetComponent<VerticalLayoutGroup>();
            ContentSizeFitter fitter = layoutRoot.GetComponent<ContentSizeFitter>();
            if (group == null || fitter == null || fitter.verticalFit != ContentSizeFitter.FitMode.PreferredSize) return;
            // Unlike Unity, this ignores childControlHeight, childForceExpandHeight and any layout
            // component other than LayoutElement. A child without a LayoutElement counts at its
            // current rect height.
            float[] heights = layoutRoot.children.Where(c => c.gameObject.activeSelf)
                .Select(c => c.GetComponent<LayoutElement>() is LayoutElement e ? System.Math.Max(e.minHeight, e.preferredHeight) : ((RectTransform)c).rect.height).ToArray();
            layoutRoot.sizeDelta.y = group.padding.top + group.padding.bottom + heights.Sum() + group.spacing * System.Math.Max(0, heights.Length - 1);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class PointerEventData { }

    /// <summary>How the host sends a pointer event to the handlers on one GameObject.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T>(T handler, PointerEventData eventData);

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, e) => h.OnPointerEnter(e);
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, e) => h.OnPointerExit(e);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown(e);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, e) => h.OnPointerUp(e);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick(e);

        public static bool Execute<T>(GameObject target, PointerEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (!target.activeInHierarchy) return false;
            T[] handlers = target.components.OfType<T>().ToArray();
            // Unity catches and logs an exception thrown by one handler and goes on to the next.
            // Here a throwing handler stops the rest and the exception reaches the caller.
            foreach (T h in handlers) functor(h, eventData);
            return handlers.Length > 0;
        }
    }
}
