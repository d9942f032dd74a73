/*
 * Covers main-scene UI and scene objects that need no connection. It checks login tab switching,
 * the log path label, toast growth, limit, lifetime and dismissal, items being kept on screen,
 * avatar prefab types, tints and anchor points, and the hello scene's Host and Server buttons.
 * Each case builds its scene, advances time with Run or Engine.Frame, then reads components,
 * colours or GUI text.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class SceneTests
{
    [Fact]
    public void TabsSetLabelPlaceholderAndColours()
    {
        Scene s = Scene.BuildMain();
        Scene.Click(s.DirectTab);
        Assert.Equal(("IP:Port", "203.0.113.27:7777"), (s.ChannelLabel.text, s.Placeholder.text));
        // The selected tab is white and the other gray, and both labels and colours swap back when
        // the channel tab is picked.
        Assert.Equal((Color.white, Color.gray), (s.DirectTab.GetComponent<Image>().color, s.TwitchTab.GetComponent<Image>().color));
        Scene.Click(s.TwitchTab);
        Assert.Equal(("Channel", "Enter Channel Name"), (s.ChannelLabel.text, s.Placeholder.text));
        Assert.Equal((Color.gray, Color.white), (s.DirectTab.GetComponent<Image>().color, s.TwitchTab.GetComponent<Image>().color));
    }

    [Fact]
    public void LogPathLabelIsBuiltFromAppDataCompanyAndProduct()
    {
        Scene s = Scene.BuildMain();
        // One frame lets the GUI draw. The path is AppData, up one level into LocalLow, then
        // company, product and Player.log.
        s.Run(1 / 60f);
        string expected = System.IO.Path.Combine(Environment.GetEnvironmentVariable("AppData"), "..", "LocalLow", Application.companyName, Application.productName, "Player.log");
        Assert.Equal(new[] { "You can find the log file here:", expected }, Engine.GuiLabels);
    }

    /// <summary>
    /// The toast's first child's preferred height is what animates its size.
    /// </summary>
    static float Height(Toast t) => t.transform.GetChild(0).GetComponent<LayoutElement>().preferredHeight;

    [Fact]
    public void ToastsGrowAtMostSixStayAndLeaveAfterFifteenSecondsOrAClick()
    {
        Scene s = Scene.BuildMain();
        Toaster.Toast("first");
        Toast first = s.Toasts.Single();
        // A new toast starts 10 high, is between 30 and 40 at 0.25 s, and reaches 60 by 0.75 s
        // along with its inner element.
        Assert.Equal(("first", 10f), (Scene.ToastText(first), Height(first)));
        s.Run(0.25f);
        Assert.InRange(Height(first), 30f, 40f);
        s.Run(0.5f);
        Assert.Equal((60f, 60f), (Height(first), first.transform.GetChild(1).GetChild(0).GetComponent<LayoutElement>().preferredHeight));

        // Six more make seven toasts. After a second only six remain, and the oldest is destroyed,
        // which Unity's bool conversion reports as false.
        for (int i = 2; i <= 7; i++) Toaster.Toast("toast " + i);
        s.Run(1f);
        Assert.False(first);
        Assert.Equal(6, s.Toasts.Count);

        Toast clicked = s.Toasts[0];
        // A clicked toast shrinks below 60 within 0.25 s and is destroyed by 0.75 s.
        clicked.OnPointerDown(new PointerEventData());
        s.Run(0.25f);
        Assert.True(clicked && Height(clicked) < 60f);
        s.Run(0.5f);
        Assert.False(clicked);

        s.Controller.TestToast();
        Assert.Equal("Testing the toaster!", Scene.ToastText(s.Toasts.Last()));
        // The test toast is still up after 14 s as the only one left, and it is gone by 16 s.
        s.Run(14f);
        Assert.Single(s.Toasts);
        s.Run(2f);
        Assert.Empty(s.Toasts);

        s.Controller.Test();
        // Test is expected to log the configured direct address as its last log line.
        Assert.Equal("192.168.0.27:7777", Engine.Log.Last());
    }

    [Fact]
    public void ItemsOffScreenGoBackToTheMiddleAndBorderTriggersPushThemIn()
    {
        Scene s = Scene.BuildMain();
        GameObject below = UnityEngine.Object.Instantiate(s.BitsPrefab);
        below.transform.position = new Vector3(1, -8, 0);
        GameObject atBorder = UnityEngine.Object.Instantiate(s.BitsPrefab);
        atBorder.transform.position = new Vector3(5.2f, 0, 0);
        s.Run(1 / 60f);
        // The item at x = 5.2 is pushed in to 5.0 within a frame.
        Assert.Equal(5.0f, atBorder.transform.position.x, 3);
        s.Run(0.9f);
        // The item below the screen keeps its place at 0.92 s but is back at the origin by 4.12 s.
        Assert.Equal(new Vector3(1, -8, 0), below.transform.position);
        s.Run(3.2f);
        Assert.Equal(Vector3.zero, below.transform.position);
    }

    static AvatarInterface Spawn(Scene s, string name) =>
        UnityEngine.Object.Instantiate(s.AvatarPrefabs.Single(p => p.name == name)).GetComponent<AvatarInterface>();

    [Fact]
    public void AvatarPrefabsHaveTheirTypeScaleMaterialsAndAnchors()
    {
        Scene s = Scene.BuildMain();
        var expected = new (string prefab, string type, float scale, int tinted)[]
        {
            ("BearAvatar", "BEAR", 1f, 1), ("CatAvatar", "CAT", 1f, 1), ("CustomAvatar", null, 0.5f, 2),
            ("DogAvatar", "DOG", 1f, 3), ("FrogAvatar", "FROG", 1f, 2), ("OwlAvatar", "OWL", 0.15f, 13),
        };
        foreach (var (prefab, type, scale, tinted) in expected)
        {
            AvatarInterface avatar = Spawn(s, prefab);
            avatar.SetColor(new Color(0, 0, 1));
            s.Run(0.5f);
            var renderers = avatar.GetComponentsInChildren<Renderer>();
            // Counts every material whose colour is no longer white after a blue tint, so the
            // tinted column is the number of materials each prefab colours.
            int changed = renderers.Sum(r => r.materials.Count(m => !m.color.Equals(Color.white)));
            Assert.Equal((type, scale, tinted, true), (avatar.avatarType, avatar.defaultScale, changed, avatar.isAvatarReady));
        }
        AvatarInterface bear = Spawn(s, "BearAvatar"), custom = Spawn(s, "CustomAvatar"), owl = Spawn(s, "OwlAvatar"), cat = Spawn(s, "CatAvatar");
        foreach (AvatarInterface a in new[] { bear, owl, cat }) a.SetColor(new Color(0, 0, 1));
        s.Run(0.5f);
        // The bear colours its body's first material and the cat its second.
        Assert.Equal(new[] { new Color(0, 0, 1), Color.white }, Child(bear, "Body").GetComponent<Renderer>().materials.Select(m => m.color));
        Assert.Equal(new[] { Color.white, new Color(0, 0, 1) }, Child(cat, "Body").GetComponent<Renderer>().materials.Select(m => m.color));
        Color Tint(string part) => Child(owl, part).GetComponent<Renderer>().material.color;
        Assert.Equal(new Color(0, 0, 1), Tint("Torso"));
        // The owl's torso takes the exact colour, while the front and buttocks share a shifted
        // one, and both eyeballs match.
        Assert.Equal(Tint("TorsoFront"), Tint("TorsoButtocks"));
        Assert.NotEqual(Tint("Torso"), Tint("TorsoFront"));
        Assert.Equal(Tint("EyeballLeft"), Tint("EyeballRight"));

        // The bear's menu anchor is its nameHolder, and STREAMER badges share the follower badge
        // holder.
        Assert.Equal(Child(bear, "nameHolder").position, bear.GetMenuPosition());
        Assert.Equal(bear.GetFollowerBadgeHolder(), bear.GetBadgeHolder(StreamOverlayBadgeType.STREAMER));
        Assert.Equal(Child(owl, "bitBadgeHolder"), owl.GetBadgeHolder(StreamOverlayBadgeType.BITS));
        custom.transform.position = new Vector3(2, 1, 0);
        // The custom avatar uses its own position for the menu and poo spawn, and its own
        // transform for the speech bubble.
        Assert.Equal((custom.transform.position, custom.transform.position), (custom.GetMenuPosition(), custom.GetPooSpawn()));
        Assert.Equal(custom.transform, custom.GetSpeachBubbleHolder());
    }

    static Transform Child(Component c, string name) => c.GetComponentsInChildren<Transform>().First(t => t.name == name);

    [Theory]
    [InlineData("Host")]
    [InlineData("Server")]
    public void HelloSceneButtonsStartTheirModeThenShowTransportAndMode(string mode)
    {
        Scene.BuildHello();
        Engine.Frame(1 / 60f);
        // Before a click the hello scene shows the three mode buttons in this order.
        Assert.Equal(new[] { "Host", "Client", "Server" }, Engine.GuiButtons);
        Engine.Click(mode);
        Engine.Frame(1 / 60f);
        Engine.Frame(1 / 60f);
        // Two frames after a click the buttons are gone and only the transport and mode labels
        // remain.
        Assert.Equal(new[] { "Transport: UNetTransport", "Mode: " + mode }, Engine.GuiLabels);
        Assert.Empty(Engine.GuiButtons);
    }
}
