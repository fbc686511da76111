/// <summary>
/// Named states and kinds for the game's audio, card, coin, fade, button, error-handling and
/// manager code. Most are step lists for state machines that switch on them. Each member takes its
/// underlying value from its position.
/// </summary>
public enum AudioSourceTypeEnum
{
    SFX,
    Music
}

public enum CardSetManagerState
{
    None,
    MoveAllCardsFromTop,
    MoveOutOfViewCardsFromTop,
    Select,
    DrawSelectedCardsNew,
    AfterDrawSelectedCardsWait,
    NewRound,
    WaitingForOpponentDrawHold,
    OrderCardsAndCalculareScore,
    ShowCards,
    FlashHighestCards,
    Done,
    Deal,
    MoveCardsLeft
}

public enum CardState
{
    MoveFromTop,
    Flip,
    FlipThenMoveToTop,
    WaitBeforeMoveToTop,
    MoveToTop,
    Selected,
    None,
    OutOfView,
    NotSelected,
    MoveToNewPosition,
    FlipThenDone,
    Reset,
    Done,
    MoveLeft
}

/// <summary>
/// OpponentAI casts the integers 0 to 5 to this type when grouping a hand, so these six members
/// must keep this count and order.
/// </summary>
public enum CardType
{
    Cloud,
    Mushroom,
    Fireflower,
    Luigi,
    Mario,
    Star
}

public enum CoinCountUpState
{
    None,
    CountUp,
    Done,
    HideAll
}

public enum CoinState
{
    None,
    MoveToTarget,
    MoveToTargetThenHideAndCountUp,
    MoveFromDefaultPosToCoinThenHideAndCountUp,
    BeAtNormalPosition,
    MoveFromCointPosToDefaultPos,
    Hidden,
    MoveFromDefaultPosToCoinThenHideAndCountUpWithoutSFX
}

public enum DrawHoldButtonState
{
    Draw,
    Hold
}

public enum ErrorControllerState
{
    None,
    WaitingForFadeCompletion,
    TransitionToMenu
}

public enum FadeHandlerState
{
    Done,
    FadeToWhite,
    FadeFromWhite,
    WaitWhite,
    WaitBlack,
    FadeToBlack,
    FadeFromBlack
}

public enum GameManagerState
{
    None,
    NewRound,
    ShuffleCards,
    Deal,
    ShowResults,
    ShowWinLoose,
    WaitingForDoneSignal,
    ManageCoins,
    WaitingForOpponents,
    WaitAfterCoins,
    WaitingForWaitingForDrawSignal,
    DealDone,
    GameOver,
    GameOverCardsMovedLeft,
    BeforeNewRound,
    TransitioningToMenu,
    ShowWinner,
    ShowWinnerRemoveUI
}
