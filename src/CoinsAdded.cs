using TMPro;
using UnityEngine;

public class CoinsAdded : MonoBehaviour
{
    public NumberHandler plus;
    public NumberHandler minus;
    public GameObject coin;

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Both number displays get the value; only the one that fits its sign is shown, with zero
    /// counted as a gain.
    /// </summary>
    public void SetNumber(int number)
    {
        plus.SetInstant(number);
        minus.SetInstant(number);
        coin.SetActive(true);
        plus.gameObject.SetActive(number >= 0);
        minus.gameObject.SetActive(number < 0);
    }

    public void Reset()
    {
        plus.gameObject.SetActive(false);
        minus.gameObject.SetActive(false);
        coin.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
