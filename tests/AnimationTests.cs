/*
 * Checks the idle animations of the avatar and bits prefabs. Each test builds the main scene,
 * instantiates prefabs, steps frames of 1/60 s and compares the peaks of named child transforms
 * with expected ranges. Child finds a part by name, Spawn places an avatar on the x axis, Max
 * tracks a value's largest reading over frames and Signed turns Euler readings into signed angles.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class AnimationTests
{
    /// <summary>
    /// First throws when no transform has the name, so a renamed part fails the test here rather
    /// than at an assertion.
    /// </summary>
    static Transform Child(Component c, string name) => c.GetComponentsInChildren<Transform>().First(t => t.name == name);

    static AvatarInterface Spawn(Scene s, string name, float x) 
    {
        var avatar = UnityEngine.Object.Instantiate(s.AvatarPrefabs.Single(p => p.name == name)).GetComponent<AvatarInterface>();
        avatar.transform.position = new Vector3(x, 0, 0);
        return avatar;
    }

    /// <summary>Runs frames for the given seconds and gives the largest value seen.</summary>
    static float Max(Scene s, float seconds, Func<float> value)
    {
        float max = float.MinValue;
        // Each second gives 60 frames, so 4 seconds give 240. The value is read after each frame,
        // so zero seconds leave float.MinValue.
        for (int i = 0; i < seconds * 60; i++)
        {
            s.Run(1 / 60f);
            max = Math.Max(max, value());
        }
        return max;
    }

    /// <summary>
    /// Euler readings lie in 0 to 360, so 350 becomes -10 and a small negative swing isn't read as
    /// a large positive one. 180 stays 180.
    /// </summary>
    static float Signed(float degrees) => degrees > 180 ? degrees - 360 : degrees;

    [Fact]
    public void DogPantsFrogPuffsOwlStandsBlinksTurnsAndBreathes()
    {
        Scene s = Scene.BuildMain();
        AvatarInterface dog = Spawn(s, "DogAvatar", -2), frog = Spawn(s, "FrogAvatar", 0), owl = Spawn(s, "OwlAvatar", 2);
        Transform tongue = Child(dog, "Tongue"), bubble = Child(frog, "FrogBubble"), lid = Child(owl, "LidUpper");
        Transform upper = Child(owl, "UpperBody"), torso = Child(owl, "Torso"), neck = Child(owl, "Neck");
        float pant = 0, deflate = 1, lift = 0, blink = 0, breath = 0, tilt = 0;
        // Runs 2700 frames. Deflate starts at 1 and keeps the minimum, while the others start at 0
        // and keep the maximum.
        for (int i = 0; i < 45 * 60; i++)
        {
            s.Run(1 / 60f);
            pant = Math.Max(pant, tongue.localPosition.z);
            // The tongue moves along a diagonal: on every frame its z equals minus its y to 5
            // decimal places.
            Assert.Equal(-tongue.localPosition.y, tongue.localPosition.z, 5);
            deflate = Math.Min(deflate, bubble.localScale.y);
            lift = Math.Max(lift, upper.localPosition.y - 0.5f);
            blink = Math.Max(blink, lid.localEulerAngles.x);
            breath = Math.Max(breath, torso.localScale.x - 1);
            tilt = Math.Max(tilt, Math.Abs(Signed(neck.localEulerAngles.z)));
        }
        Assert.InRange(pant, 0.0005f, 0.001f);
        Assert.InRange(deflate, 0.001f, 0.1f);
        Assert.Equal(0.15f, lift, 3);
        Assert.Equal(50f, blink, 1);
        Assert.Equal(0.04f, breath, 3);
        Assert.InRange(tilt, 25f, 30.01f);

        var eyes = Child(owl, "Eyes").GetComponent<AvatarOwlEyes>();
        eyes.EyeDistance = 0.46f;
        // A distance of 0.46 puts each eye at half of it, ±0.23. A distance of 1 gives 0.2425
        // rather than 0.5.
        Assert.Equal((0.23f, -0.23f), (Child(owl, "EyeRight").localPosition.x, Child(owl, "EyeLeft").localPosition.x), new Tolerance());
        eyes.EyeDistance = 1f;
        Assert.Equal(0.2425f, Child(owl, "EyeRight").localPosition.x, 4);

        owl.SetNearestPOI(new Vector2(2, 0), new Vector2(40, 0), true);
        s.Run(1 / 60f);
        Assert.Equal(0.1f, Child(owl, "Iris").localPosition.x, 3);
    }

    [Fact]
    public void EarsWobbleBodiesFloatTailsSwingAndNecksLookAtThePointOfInterest()
    {
        Scene s = Scene.BuildMain();
        AvatarInterface bear = Spawn(s, "BearAvatar", -2), cat = Spawn(s, "CatAvatar", 0), frog = Spawn(s, "FrogAvatar", 2);
        Transform ear = Child(bear, "EarLeft"), model = Child(bear, "Model"), tail = Child(cat, "Tail"), tailTip = Child(cat, "TailTip");
        float wobble = Max(s, 55, () => Signed(ear.localEulerAngles.y));
        Assert.InRange(wobble, 40f, 50f);
        Assert.InRange(Max(s, 4, () => model.localPosition.y), 0.14f, 0.15f);
        Assert.InRange(Max(s, 10, () => Signed(tail.localEulerAngles.y)), 30f, 35f);
        // Checks that the middle and tip joints together turn forward as far as the base rotation
        // applied twice.
        Assert.True(tail.localRotation * tail.localRotation * Vector3.forward == Child(cat, "TailMiddle").localRotation * tailTip.localRotation * Vector3.forward);

        bear.SetNearestPOI(new Vector2(10, 0), new Vector2(), false);
        s.Run(1 / 60f);
        // The yaw is -2 * (10 - x / 2) for the bear standing at x = -2.
        Assert.InRange(Child(bear, "Head").localEulerAngles.y, 337.5f, 338.5f);
        Transform frogHead = Child(frog, "Head");
        // The point of interest lies at the frog's own x of 2 and 100 along y. One frame rolls its
        // head by 30 to 40 degrees about z.
        frog.SetNearestPOI(new Vector2(2, 100), new Vector2(), false);
        s.Run(1 / 60f);
        Assert.InRange(Signed(frogHead.localEulerAngles.z), 30f, 40f);
    }

    [Fact]
    public void BitsTiersRotateAndHoverAndTheirCanvasStaysInFront()
    {
        Scene s = Scene.BuildMain();
        var bits = new[] { 1, 100 }.Select(amount =>
        {
            var bit = UnityEngine.Object.Instantiate(s.BitsPrefab).GetComponent<TwitchBit>();
            bit.Init("viewer", "Viewer", amount);
            return bit.transform.GetChild(1);
        }).ToList();
        Transform spinner = bits[0], hover = bits[1];
        // A third bit is placed at (1, 2, 0) and rolled 45 degrees about z, then initialised
        // without an amount and dragged, so that its canvas can be checked.
        GameObject item = UnityEngine.Object.Instantiate(s.BitsPrefab);
        item.transform.position = new Vector3(1, 2, 0);
        item.transform.eulerAngles = new Vector3(0, 0, 45);
        item.GetComponent<TwitchBit>().Init("viewer", "Viewer");
        item.GetComponent<TwitchBit>().OnDrag();
        s.Run(0.5f);
        Assert.Equal(("Bits1(Clone)", "Bits100(Clone)"), (spinner.name, hover.name));
        // After 0.5 s, the first tier has turned 45 degrees about y and the hundred tier hovers at
        // 0.1 times sin(1).
        Assert.Equal(45f, spinner.eulerAngles.y, 1);
        Assert.Equal(0.1f * Mathf.Sin(1f), hover.localPosition.y, 4);
        Transform canvas = item.transform.GetChild(0);
        // The canvas sits 0.2 above the item and 0.5 in negative z from it, with zero world
        // rotation even though the item is rolled 45 degrees.
        Assert.True(new Vector3(1, 2.2f, -0.5f) == canvas.position && Vector3.zero == canvas.eulerAngles);
    }
}

/// <summary>
/// Treats two pairs as equal when each element lies within 1e-4. GetHashCode returns 0 for every
/// pair, so equal pairs always share a hash.
/// </summary>
class Tolerance : System.Collections.Generic.IEqualityComparer<(float, float)>
{
    public bool Equals((float, float) a, (float, float) b) => Math.Abs(a.Item1 - b.Item1) < 1e-4 && Math.Abs(a.Item2 - b.Item2) < 1e-4;
    public int GetHashCode((float, float) a) => 0;
}
