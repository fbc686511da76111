/*
 * Makes a press-style button that swaps an Image's override sprite between released, pressed and
 * disabled looks, and fires onPressed or onPressedNotInteractable on pointer down. Pointer
 * callbacks route into PointerDown and PointerUp. ForceDown presses the button from code without
 * firing events and sets downUntil, which blocks release and exit until that time, then a
 * coroutine releases it. The down flag lets SetInteractable keep the pressed look while held.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MenuButton : MonoBehaviour,
    IPointerDownHandler,
    IPointerExitHandler,
    IPointerUpHandler {
    public UnityEvent onPressed = new UnityEvent();
    public UnityEvent onPressedNotInteractable = new UnityEvent();
    public bool interactable = true;
    public Image img;
    public Sprite pressDownSprite;
    public Sprite notPressedSprite;
    public Sprite disabledSprite;
    public bool goUpAfterPress;
    public bool useDisabledSprite;
    bool down;
    float downUntil;
    void OnEnable() {
        down = false;
        img.overrideSprite = interactable ? notPressedSprite : GetDisabledSprite();
    }
    /// <summary>
    /// Without a dedicated disabled sprite, a non-interactable button shows the pressed sprite.
    /// </summary>
    public Sprite GetDisabledSprite() {
        if (!useDisabledSprite) {
            return pressDownSprite;
        }
        return disabledSprite;
    }
    public void SetInteractable(bool interactable) {
        this.interactable = interactable;
        // A held button keeps its pressed sprite, and the new state shows on release.
        if (down) {
            img.overrideSprite = pressDownSprite;
        } else {
            img.overrideSprite = interactable ? notPressedSprite : GetDisabledSprite();
        }
    }
    public void OnPointerDown(PointerEventData d) {
        PointerDown();
    }
    public void PointerDown(bool invoke = true) {
        img.overrideSprite = pressDownSprite;
        // The pressed sprite shows even when not interactable; only the chosen event differs.
        down = true;
        if (!interactable) {
            if (invoke) {
                onPressedNotInteractable.Invoke();
            }
        } else {
            if (invoke) {
                onPressed.Invoke();
            }
        }
    }
    public void ForceDown(float seconds) {
        if (!isActiveAndEnabled) {
            return;
        }
        // Example: at Time.time 10 with seconds 0.5, downUntil is 10.5, so pointer up or exit
        // before then is ignored.
        downUntil = Time.time + seconds;
        PointerDown(invoke: false);
        StartCoroutine(UpAfter(seconds));
    }
    public IEnumerator UpAfter(float seconds) {
        yield return new WaitForSeconds(seconds);
        PointerUp();
    }
    public void OnPointerExit(PointerEventData eventData) {
        // Only goUpAfterPress buttons reset on exit; others keep the pressed look.
        if (goUpAfterPress) {
            if (Time.time < downUntil) return;
            down = false;
            img.overrideSprite = interactable ? notPressedSprite : GetDisabledSprite();
        }
    }
    public void OnPointerUp(PointerEventData eventData) {
        PointerUp();
    }
    public void PointerUp() {
        // Without goUpAfterPress, release leaves the pressed look and down stays true.
        if (goUpAfterPress) {
            if (Time.time < downUntil) return;
            down = false;
            img.overrideSprite = interactable ? notPressedSprite : GetDisabledSprite();
        }
    }
}
