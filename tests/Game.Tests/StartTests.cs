/*
 * Tests game startup offline and against a started server, checking the frame dump after reaching
 * the map and the user's uid afterwards.
 */
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void OfflineStartLoadsToTheMenuAndPlayOpensTheMap()
    {
        // When Isolate returns true the test returns before any assertion, so xUnit reports it as
        // passed.
        if (Isolate()) return;
        StartToMap();

        Assert.Contains("Pillow_1 ", UnityEngine.FrameLoop.Dump());
    }

    [Fact]
    public void OnlineStartSyncsThePlayerWithTheServer()
    {
        if (Isolate()) return;
        StartServer();
        StartToMenu();

        Assert.False(string.IsNullOrEmpty(UserData.instance.uid));
        Assert.NotEqual("0", UserData.instance.uid);
    }
}
