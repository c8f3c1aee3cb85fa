using UnityEngine;
using UnityEngine.EventSystems;

namespace AchievementsTab
{
    /// <summary>
    /// Gives a button a pointer feel: a little larger while hovered, a little smaller while
    /// pressed, and its normal size again once the pointer leaves.
    /// </summary>
    public class ButtonFeel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        private const float HoverScale = 1.06f;
        private const float PressScale = 0.94f;
        private bool _hovered;

        public void OnPointerEnter(PointerEventData eventData) { _hovered = true; SetScale(HoverScale); }

        public void OnPointerExit(PointerEventData eventData) { _hovered = false; SetScale(1f); }

        public void OnPointerDown(PointerEventData eventData) { SetScale(PressScale); }

        // Releasing goes back to the hover size while the pointer is still over the button.
        public void OnPointerUp(PointerEventData eventData) { SetScale(_hovered ? HoverScale : 1f); }

        private void SetScale(float scale)
        {
            transform.localScale = new Vector3(scale, scale, 1f);
        }
    }
}
