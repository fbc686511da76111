using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One card of a hand. UpdateState starts a timed move or flip that Update plays out on the local
/// position; when it ends, the card goes on to the state that CardSetManager waits for.
/// </summary>
public class Cards : MonoBehaviour, IPointerClickHandler
{
    public int index;
    public bool isOpponent;
    public Player player;
    public bool show;
    public bool sorted;
    public float spaceBetweenCards = 100f;
    public CardState state = CardState.OutOfView;

    public UnityEvent<int> OnClick = new UnityEvent<int>();

    // One face per CardType, in the enum's order.
    public List<Sprite> faces = new List<Sprite>();
    public Sprite back;

    public float moveTime = 0.25f;
    public float raiseTime = 0.1f;
    public float flipTime = 0.2f;
    public float waitTime = 0.1f;
    public float selectedHeight = 20f;
    public float outOfViewHeight = 600f;
    public float leftX = -2000f;

    private Image image;
    private CardType type;
    private bool faceDown = true;

    private bool moving;
    private Vector3 from;
    private Vector3 to;
    private float startTime;
    private float length;
    private CardState next;
    private bool flip;
    private bool flipToFaceDown;

    private void Awake()
    {
        image = GetComponent<Image>();
    }

    public void SetCardType(CardType type)
    {
        this.type = type;
        UpdateSprite();
    }

    public CardType GetCardType()
    {
        return type;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnClick.Invoke(index);
    }

    public void UpdateState(CardState state)
    {
        this.state = state;
        // A state set from outside ends any move still running; Go starts the next one.
        moving = false;
        switch (state)
        {
            case CardState.Reset:
                // FlashHighestCards may have left the card hidden, and an opponent's hand was shown.
                gameObject.SetActive(true);
                show = false;
                transform.localScale = new Vector3(1, 1, 1);
                UpdateState(CardState.OutOfView);
                break;
            case CardState.OutOfView:
                faceDown = true;
                UpdateSprite();
                transform.localPosition = Slot(outOfViewHeight);
                break;
            case CardState.MoveFromTop:
                // An opponent's card is dealt face down; the player's face up.
                faceDown = isOpponent && !show;
                UpdateSprite();
                transform.localPosition = Slot(outOfViewHeight);
                Go(Slot(0f), moveTime, CardState.NotSelected);
                break;
            case CardState.Selected:
                Go(Slot(selectedHeight), raiseTime, CardState.Selected);
                break;
            case CardState.NotSelected:
                Go(Slot(0f), raiseTime, CardState.NotSelected);
                break;
            case CardState.FlipThenMoveToTop:
                Go(transform.localPosition, flipTime, CardState.WaitBeforeMoveToTop, true, true);
                break;
            case CardState.WaitBeforeMoveToTop:
                Go(transform.localPosition, waitTime, CardState.MoveToTop);
                break;
            case CardState.MoveToTop:
                Go(Slot(outOfViewHeight), moveTime, CardState.OutOfView);
                break;
            case CardState.MoveToNewPosition:
                Go(Slot(0f), moveTime, CardState.None);
                break;
            case CardState.FlipThenDone:
                Go(transform.localPosition, flipTime, CardState.Done, true, false);
                break;
            case CardState.MoveLeft:
                // A card hidden by FlashHighestCards still has to leave, or the hand never ends.
                gameObject.SetActive(true);
                Go(new Vector3(leftX, transform.localPosition.y, 0f), moveTime, CardState.OutOfView);
                break;
        }
    }

    /// <summary>
    /// The slot of the card's index, centred on a hand of five, raised by height.
    /// </summary>
    private Vector3 Slot(float height)
    {
        return new Vector3((index - 2) * spaceBetweenCards, height, 0f);
    }

    private void Go(Vector3 target, float seconds, CardState then, bool turn = false, bool toFaceDown = false)
    {
        moving = true;
        from = transform.localPosition;
        to = target;
        startTime = Time.time;
        length = seconds;
        next = then;
        flip = turn;
        flipToFaceDown = toFaceDown;
    }

    private void UpdateSprite()
    {
        image.sprite = faceDown ? back : faces[(int)type];
    }

    private void Update()
    {
        if (!moving)
            return;

        float t = (Time.time - startTime) / length;
        if (t > 1f)
            t = 1f;

        transform.localPosition = Vector3.Lerp(from, to, t);

        if (flip)
        {
            // The card narrows to an edge and widens again, turning over half-way.
            transform.localScale = new Vector3(Mathf.Abs(1f - 2f * t), 1f, 1f);
            if (t >= 0.5f && faceDown != flipToFaceDown)
            {
                faceDown = flipToFaceDown;
                UpdateSprite();
            }
        }

        if (t >= 1f)
        {
            moving = false;
            if (next != state)
                UpdateState(next);
        }
    }
}
