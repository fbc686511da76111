using UnityEngine;
using UnityEngine.EventSystems;

public class EventSystemHandler
{
    /// <summary>
    /// Gives the object keyboard focus, e.g. an input field. Does nothing without an EventSystem.
    /// </summary>
    public static void SetSelectedButton(GameObject button)
    {
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(button);
        }
    }
}
