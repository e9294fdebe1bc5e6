/*
 * When this UI element is clicked, activates the assigned calendar info object; nothing here hides
 * it again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShowCalendarInfo : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] GameObject calendarInfo;

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("Clicked on Calendar!");
        if (calendarInfo != null)
        {
            Debug.Log("CalendarInfo is not null!");
            calendarInfo.SetActive(true);
        }
    }
}
