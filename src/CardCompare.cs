/*
 * Shows two flashing markers that compare the player's card type with the opponent's. Each list
 * holds one marker per CardType value. Set activates the chosen pair and starts flashing, and
 * Reset stops it and hides everything.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardCompare : MonoBehaviour
{
    public bool flash = false;
    private float lastFlashTime = 0f;

    public float timeBetweenFlashes = 0.2f;

    public List<GameObject> red;
    public List<GameObject> green;

    private int redIndex;
    private int greenIndex;

    public void Set(CardType you, CardType opponent)
    {
        red.ForEach(x => x.SetActive(false));
        // The enum value is used directly as the list index, so each list must have an entry for
        // every CardType value in enum order.
        redIndex = (int)you;
        red[redIndex].SetActive(true);

        green.ForEach(x => x.SetActive(false));
        greenIndex = (int)opponent;
        green[greenIndex].SetActive(true);

        flash = true;
    }

    public void Reset()
    {
        flash = false;
        red.ForEach(x => x.SetActive(false));
        green.ForEach(x => x.SetActive(false));
    }

    private void Update()
    {
        if(flash)
        {
            if(Time.time - lastFlashTime >= timeBetweenFlashes)
            {
                // Toggling both markers in the same frame keeps them blinking in step.
                red[redIndex].SetActive(!red[redIndex].activeInHierarchy);
                green[greenIndex].SetActive(!green[greenIndex].activeInHierarchy);
                lastFlashTime = Time.time;
            }
        }
    }
}
