/*
 * Shows the serialized tooltip object while the pointer is over this element and hides it when the
 * pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SimpleTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private GameObject mTooltipObject;

    public void OnPointerEnter(PointerEventData eventData)
    {
        mTooltipObject.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mTooltipObject.SetActive(false);
    }
}
