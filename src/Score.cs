/// <summary>
/// Names hand combinations with explicit values that fall as listed, so casting to int orders them.
/// </summary>
public enum Score
{
    FiveOfAKind = 16,
    FourOfAKind = 8,
    FullHouse = 6,
    ThreeOfAKind = 4,
    TwoPair = 3,
    Pair = 2,
    None = 0
}
