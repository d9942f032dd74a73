/*
 * Checks how networked players and items look and behave once the main scene is connected directly
 * to the overlay server. It covers avatar model, colour, scale, collider and name label for
 * spawned viewers, label placement and overlap handling, local movement physics, bits items with
 * size tiers and fading text, and poo items that change type on Init. Spawns and synced variables
 * come from OverlayServer, and each case advances time with Run before reading results.
 */
using System.Linq;
using MLAPI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests
{
    /// <summary>The main scene connected directly to the overlay server, which spawns the local player.</summary>
    static Scene Connected(out NetworkPlayer local)
    {
        Scene s = Scene.BuildMain();
        Scene.Click(s.DirectTab);
        s.ChannelInput.text = "127.0.0.1:7777";
        Scene.Click(s.ConnectButton);
        // Two frames let the direct connect finish and the local player spawn.
        s.Run(2 / 60f);
        // The local player is found through the connected-clients table by the manager's local
        // client id.
        local = s.Manager.ConnectedClients[s.Manager.LocalClientId].PlayerObject.GetComponent<NetworkPlayer>();
        return s;
    }

    /// <summary>
    /// Searches all descendants, including the component's own transform, and First throws when no
    /// match exists.
    /// </summary>
    static Transform Child(Component c, string name) => c.GetComponentsInChildren<Transform>().First(t => t.name == name);
    /// <summary>
    /// Reads the first material's colour through Renderer.material, which in Unity gives the
    /// renderer its own material instance.
    /// </summary>
    static Color Tint(Component c, string part) => Child(c, part).GetComponent<Renderer>().material.color;
    /// <summary>
    /// Returns null when no label exists, which the removal check relies on.
    /// </summary>
    static Transform Label(Scene s, string viewer) => s.NameCanvas.Cast<Transform>().FirstOrDefault(t => t.name == "NameContainer " + viewer);

    [Fact]
    public void SpawnedPlayersGetTheirAvatarColourNameScaleAndCollider()
    {
        using Scene s = Connected(out _);
        // The second spawn's avatar type is expected to fall back to the dummy avatar.
        NetworkPlayer cat = s.Overlay.SpawnAvatar("cathy", "CAT", "#ff0000"), odd = s.Overlay.SpawnAvatar("odd", "UNICORN", "#00ff00");
        OverlayServer.Sync(cat, "scale", 2f);
        OverlayServer.Sync(odd, "colliderCenter", new Vector3(0, 1, 0));
        OverlayServer.Sync(odd, "colliderSize", new Vector3(1, 2, 1));
        OverlayServer.Sync(odd, "scale", 2f);
        s.Run(0.5f);
        Assert.Equal(("CatAvatar(Clone)", "DummyAvatar(Clone)"), (cat.avatar.name, odd.avatar.name));
        // The cat's tint lands on the second material of its body.
        Assert.Equal(new Color(1, 0, 0), Child(cat.avatar, "Body").GetComponent<Renderer>().materials[1].color);
        Assert.Equal("cathy", Label(s, "cathy").GetComponentInChildren<Text>().text);
        // Scale goes to both the avatar and the separate collider holder. The holder keeps the
        // cat's collider shape, and the avatar's own BoxCollider is disabled.
        Assert.True(cat.avatar.localScale == Vector3.one * 2 && cat.boxCollider.transform.localScale == Vector3.one * 2);
        Assert.Equal(("ColliderHolder", new Vector3(0, 0.5f, 0), Vector3.one), (cat.boxCollider.name, cat.boxCollider.center, cat.boxCollider.size));
        Assert.False(cat.avatar.GetComponent<BoxCollider>().enabled);
        // For the dummy, the synced collider drives the model: size (1, 2, 1) times scale 2 gives
        // local scale (2, 4, 2), and centre (0, 1, 0) times 2 gives local position (0, 2, 0).
        Assert.Equal((new Vector3(2, 4, 2), new Vector3(0, 2, 0)), (odd.avatar.localScale, odd.avatar.localPosition));
        Assert.Equal((new Vector3(0, 1, 0), new Vector3(1, 2, 1)), (odd.boxCollider.center, odd.boxCollider.size));

        // Spawning again for the same viewer with another type reuses the existing player and
        // swaps its avatar.
        s.Overlay.SpawnAvatar("cathy", "DOG", "#0000ff");
        cat.SetName("cat");
        // The torso takes the new colour at once, but the neck stays white until a frame has
        // passed.
        Assert.Equal(new Color(0, 0, 1), Tint(cat, "Torso"));
        Assert.Equal(Color.white, Tint(cat, "Neck"));
        s.Run(1 / 60f);
        Assert.NotEqual(Color.white, Tint(cat, "Neck"));
        s.Run(0.5f);
        Assert.Equal(("DogAvatar(Clone)", "cat"), (cat.avatar.name, Label(s, "cat").GetComponentInChildren<Text>().text));
        // After half a second the neck matches the head, and only one avatar remains under the
        // player.
        Assert.Equal(Tint(cat, "Neck"), Tint(cat, "Head"));
        Assert.Single(cat.GetComponentsInChildren<AvatarInterface>());

        // The owl's hue steps by 0.01 times each material's index (2 is skipped), wrapping above 1.
        NetworkPlayer owl = s.Overlay.SpawnAvatar("olly", "OWL", "#ff001f");
        s.Run(0.5f);
        float Hue(string part) { Color.RGBToHSV(Tint(owl, part), out float h, out _, out _); return h; }
        // The base hue here is about 0.980, so TorsoButtocks expects about 0.990, and Head about
        // 1.020 wrapped to 0.020.
        Color.RGBToHSV(new Color(1, 0, 31 / 255f), out float hue, out _, out _);
        Assert.Equal((hue + 0.01f, hue + 0.04f - 1), (Hue("TorsoButtocks"), Hue("Head")), new Tolerance());

        // An avatar with no collider still takes the synced scale.
        Object.Destroy(s.AvatarPrefabs[0].GetComponent<BoxCollider>());
        // Unity defers Destroy to the end of the frame, so one frame runs before the next spawn.
        s.Run(1 / 60f);
        NetworkPlayer bare = s.Overlay.SpawnAvatar("bare", "BEAR", "#ffffff");
        s.Run(0.5f);
        OverlayServer.Sync(bare, "scale", 3f);
        // With no collider the synced scale still reaches the avatar, boxCollider stays null, and
        // nothing logs a NullReferenceException.
        Assert.Equal((Vector3.one * 3, null), (bare.avatar.localScale, bare.boxCollider));
        Assert.DoesNotContain(Engine.Log, l => l.Contains("NullReferenceException"));
    }

    [Fact]
    public void NameLabelsFollowTheirPlayerSnapBackWhenNothingOverlapsAndGoWithIt()
    {
        using Scene s = Connected(out _);
        NetworkPlayer anna = s.Overlay.SpawnAvatar("anna", "BEAR", "#ffffff"), ben = s.Overlay.SpawnAvatar("ben", "BEAR", "#ffffff");
        s.Run(0.5f);
        anna.transform.position = new Vector3(3, 0, 0);
        s.Run(1 / 60f);
        Transform label = Label(s, "anna");
        // World x = 3 maps to a label x of 300, 100 label units per world unit.
        Assert.Equal(300f, label.localPosition.x, 3);
        var box = label.GetComponent<BoxCollider2D>();
        // The label's trigger box is 120 by 30 with its offset raised by 15.
        Assert.Equal((120f, 30f, 15f), (box.size.x, box.size.y, box.offset.y));

        // Half a unit apart, the two label triggers overlap.
        ben.transform.position = new Vector3(3.5f, 0, 0);
        s.Run(1 / 60f);
        // Both labels are pushed off; ben's trigger still overlaps anna's, so hers stays off.
        float y = label.localPosition.y;
        label.localPosition += new Vector3(0, 500, 0);
        Label(s, "ben").localPosition -= new Vector3(0, 500, 0);
        s.Run(1 / 60f);
        Assert.Equal(y + 500, label.localPosition.y, 3);
        // Once the second player moves away nothing overlaps, and within two frames the label
        // snaps back to its resting height.
        ben.transform.position = Vector3.zero;
        s.Run(2 / 60f);
        Assert.Equal(y, label.localPosition.y, 3);

        // Destroying the player removes both its label and its trigger object from the name
        // canvas.
        Object.Destroy(anna.gameObject);
        s.Run(1 / 60f);
        Assert.Null(Label(s, "anna"));
        Assert.DoesNotContain(s.NameCanvas.Cast<Transform>(), t => t.name == "Trigger anna");
    }

    [Fact]
    public void TheLocalPlayerWalksTiltsEasesBackAndJumpsOnlyWhenGroundedAndFree()
    {
        using Scene s = Connected(out NetworkPlayer local);
        NetworkPlayer other = s.Overlay.SpawnAvatar("otto", "BEAR", "#ffffff");
        s.Run(0.5f);
        Rigidbody body = local.GetComponent<Rigidbody>(), otherBody = other.GetComponent<Rigidbody>();
        // Only the local player is simulated; the remote player is kinematic and has no gravity.
        Assert.Equal((true, false, false, true), (body.useGravity, body.isKinematic, otherBody.useGravity, otherBody.isKinematic));

        Engine.Press(KeyCode.LeftArrow);
        s.Run(1 / 60f);
        // One frame of left input gives x velocity -20/60 ≈ -0.333 and a yaw of 200/60 ≈ 3.33
        // degrees, a turn rate of 200 degrees per second.
        Assert.Equal((-20f / 60, 200f / 60), (body.velocity.x, local.transform.localEulerAngles.y), new Tolerance());
        s.Run(0.5f);
        // The yaw stops at 50 degrees.
        Assert.Equal(50f, local.transform.localEulerAngles.y, 3);
        Engine.Release(KeyCode.LeftArrow);
        s.Run(0.1f);
        // On release the tilt eases back, to between 20 and 40 degrees after 0.1 s and to zero
        // after 0.6 s.
        Assert.InRange(local.transform.localEulerAngles.y, 20f, 40f);
        s.Run(0.5f);
        Assert.Equal(0f, local.transform.localEulerAngles.y);
        Engine.Press(KeyCode.D);
        s.Run(0.5f);
        Engine.Release(KeyCode.D);
        // D tilts the other way to -50, which localEulerAngles reports as 310.
        Assert.Equal(310f, local.transform.localEulerAngles.y, 3);
        Assert.Equal(Vector3.zero, otherBody.velocity);

        body.velocity = Vector3.zero;
        Engine.Press(KeyCode.UpArrow);
        s.Run(2 / 60f);
        Engine.Release(KeyCode.UpArrow);
        // Up gives a vertical velocity of 8.
        Assert.Equal(8f, body.velocity.y);
        // Lifted three units the player is off the ground. There y is expected to stay at 8, and A
        // moves x by 0.8 times the grounded step: -0.8 × 20 / 60 ≈ -0.267.
        local.transform.position += Vector3.up * 3;
        Engine.Press(KeyCode.W);
        Engine.Press(KeyCode.A);
        s.Run(1 / 60f);
        Engine.Release(KeyCode.W);
        Engine.Release(KeyCode.A);
        Assert.Equal((-0.8f * 20 / 60, 8f), (body.velocity.x, body.velocity.y), new Tolerance());

        local.transform.position -= Vector3.up * 3;
        var wall = new GameObject("Wall", typeof(BoxCollider));
        // A wall one unit to the left and half a unit up blocks the move, leaving velocity at
        // zero.
        wall.transform.position = local.transform.position + new Vector3(-1, 0.5f, 0);
        body.velocity = Vector3.zero;
        Engine.Press(KeyCode.LeftArrow);
        s.Run(1 / 60f);
        Assert.Equal(Vector3.zero, body.velocity);
    }

    [Fact]
    public void BitsShowTierSizeAndTextThatFadesAndASyncedNameShowsOnTheItem()
    {
        using Scene s = Connected(out _);
        // The size formula gives about 0.100 for 1 bit, 0.07 + 0.3 × √(1/99). Both 100 bits at
        // cost 10 and 1000 at cost 100 give about 0.165, 0.07 + 0.3 × √(1/9.9).
        var tiers = new[] { (1, "Bits1(Clone)", 1f), (100, "Bits100(Clone)", 10f), (1000, "Bits1000(Clone)", 100f) };
        foreach (var (amount, tier, cost) in tiers)
        {
            GameObject bits = s.Overlay.SpawnBits("bob", amount);
            Assert.Equal(tier, bits.transform.GetChild(1).name);
            Assert.Equal(0.07f + 0.3f * Mathf.Sqrt(amount / (99f * cost)), bits.transform.localScale.x, 5);
        }
        // A much larger amount is expected to land at exactly 0.5.
        Assert.Equal(0.5f, s.Overlay.SpawnBits("whale", 100000).transform.localScale.x);
        GameObject item = s.Overlay.SpawnBits("bob", 5);
        Text text = item.GetComponentsInChildren<Text>(true).Single();
        Assert.Equal(("5 Bits\nbob", true, 1f), (text.text, text.transform.parent.gameObject.activeSelf, text.color.a));
        s.Run(2.5f);
        // At 2.5 s the text is about half faded, and by 3.1 s its panel is hidden.
        Assert.InRange(text.color.a, 0.4f, 0.6f);
        s.Run(0.6f);
        Assert.False(text.transform.parent.gameObject.activeSelf);
        // Dragging shows the panel again, and it hides once more within 1.1 s.
        item.GetComponent<TwitchBit>().OnDrag();
        Assert.True(text.transform.parent.gameObject.activeSelf);
        s.Run(1.1f);
        Assert.False(text.transform.parent.gameObject.activeSelf);

        // A synced display name replaces the viewer line under the amount.
        OverlayServer.Sync(item.GetComponent<NetworkItem>(), "displayName", "alice");
        Assert.Equal("5 Bits\nalice", text.text);
    }

    [Fact]
    public void PooArrivesAsTheFirstTypeAndInitTakesAnotherTypesModelMaterialRotationScaleAndCollider()
    {
        using Scene s = Connected(out _);
        var poo = s.Overlay.SpawnPoo("alice").GetComponent<StreamPoo>();
        Transform model = poo.transform.Cast<Transform>().Single(t => t.name == "Model");
        var box = poo.GetComponent<BoxCollider>();
        Text text = poo.gameObject.GetComponentsInChildren<Text>(true).Single();
        // A spawned poo starts as the Poo model at scale 0.5 with collider centre (0, 0.25, 0),
        // showing the spawning viewer's name.
        Assert.Equal(("Poo", "Poo", 0.5f, new Vector3(0, 0.25f, 0), "alice"), (model.GetComponent<MeshFilter>().mesh.name, model.GetComponent<MeshRenderer>().material.name, model.localScale.x, box.center, text.text));

        // Init with 3 switches to GoldenPoo, turns the model 90 degrees and scales it to 0.8. The
        // collider follows at size 0.8 and centre 0.4, half the scale, just as 0.25 was half of
        // 0.5.
        poo.Init("viewer", "Viewer", 3);
        Assert.Equal(("GoldenPoo", "GoldenPoo", "Viewer"), (model.GetComponent<MeshFilter>().mesh.name, model.GetComponent<MeshRenderer>().material.name, text.text));
        Assert.True(model.localEulerAngles == new Vector3(0, 90, 0) && model.localScale == Vector3.one * 0.8f);
        Assert.Equal((new Vector3(0, 0.4f, 0), Vector3.one * 0.8f), (box.center, box.size));
    }
}
