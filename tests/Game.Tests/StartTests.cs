using Xunit;

public class StartTests
{
    [Fact]
    public void StartsOnTheHomeScreenWithLeagueSelected()
    {
        Play.Start();
        string screen = Play.Show();
        foreach (var label in new[] { "FREIES MATCH", "ÜBEN", "STEUERUNG", "EINSTELLUNGEN", "SCHWIERIGKEIT", "MUSIK" })
            Assert.Contains("/" + label + "/Text: " + label, screen);
        Assert.Contains("LIGA & TRAINING [button] [selected]", screen);
        Assert.Empty(Play.Errors);
    }
}
