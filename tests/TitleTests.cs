using System.Linq;
using Xunit;
using static TestTable;

public class TitleTests
{
    static System.Collections.IDictionary lines() =>
        (System.Collections.IDictionary)typeof(ViewMainMenu).GetField("myLines", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(Logic.I.MainMenuView);

    [Fact]
    public void SeatsAtTheTitle()
    {
        start();
        Assert.Contains("Play: off", run("wait 1"));
        // Opening a wheel marks the seat busy, draws a line to Play and keeps Play off.
        var terminal = Logic.I.MainMenuView.Terminal[3];
        terminal.LoginMenu.Center.GetComponent<TouchScript.Gestures.TapGesture>().Tap();
        Assert.True(M.myPotentialPlayers[3].QBusy);
        Assert.Single(lines());
        Assert.Contains("seat 3 wheel: Human, AI", run("wait 1"));
        Assert.Contains("Play: on", run("seat 3 human"));
        Assert.Empty(lines());
        Assert.True(M.myPotentialPlayers[3].QPlaying);
        noErrors();
    }
}
