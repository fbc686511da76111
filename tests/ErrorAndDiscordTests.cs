using Discord;
using Xunit;

public class ErrorAndDiscordTests : GameTest
{
    [Fact]
    public void E1_ErrorBackFadesToTheMenu()
    {
        Load("Error");
        Run(0.1f);
        Click("backButton");
        Assert.Equal("backClip", Get<ErrorController>().audioSource.oneShots[0].name);
        Run(0.5f);
        Assert.NotNull(Find("ErrorController"));
        RunUntil(() => Find("MenuController") != null, 2, "the menu");
    }

    /// <summary>
    /// D1 and D2 offline: the stand-in prints the presence of the menu and of the single-player
    /// table, and a join request is answered yes in the menu and no during a game.
    /// </summary>
    [Fact]
    public void D1_D2_PresenceAndJoinRequestsOffline()
    {
        Load("Menu");
        Run(0.1f);
        Assert.Contains("activity state \"In Menu\"", Log);
        ActivityManager.RaiseJoinRequest(7, "Bob");
        Run(0.1f);
        Assert.Contains("join request of user 7 answered Yes", Log);

        Load("Main");
        Run(1.5f);
        Assert.Contains("activity state \"Playing against Luigi - 9 coins\"", Log);
        ActivityManager.RaiseJoinRequest(8, "Cy");
        Run(0.1f);
        Assert.Contains("join request of user 8 answered No", Log);
    }
}
