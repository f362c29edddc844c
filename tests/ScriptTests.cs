/*
 * Drives the scripts through Engine.Frame as the game loop would and checks what they leave
 * behind: codecs from MsgPack, Bridge's printed line, which keys each InputManager action answers
 * to, fire spawned by clicks on the ground, and TestKey's label. The constructor resets the shared
 * static scene, clock and Input before every test, and Printed captures console output for these
 * tests and for MessagePackTests.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's scene, clock, Input and the console are shared, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScriptTests
{
    public ScriptTests()
    {
        Engine.scene.Clear();
        Engine.time = 0;
        // One empty frame moves any keys held at the end of the last test into Input's previous
        // set, so this test's first frame compares against no keys.
        Engine.Frame(new KeyCode[0], null, 0);
    }

    internal static string Printed(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // Console.Out is restored even when the action throws, so later tests still write to the
        // real console.
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    [Fact]
    public void MsgPackHandsOutAFreshWorkingCodecEachCall()
    {
        MsgPack msgPack = new GameObject("codec").AddComponent<MsgPack>();
        MessagePack first = msgPack.getInstance();
        Assert.NotSame(first, msgPack.getInstance());
        // 300 comes back boxed as a long, so the expected value must be 300L; a boxed int would
        // not compare equal.
        Assert.Equal(300L, first.unpack(first.pack(300)));
    }

    [Fact]
    public void BridgePrintsItsLine()
    {
        Bridge bridge = new GameObject("bridge").AddComponent<Bridge>();
        Assert.Equal("test bridge", Printed(bridge.test).Trim());
    }

    [Theory]
    [InlineData("Enter", new[] { KeyCode.JoystickButton0, KeyCode.KeypadEnter, KeyCode.Return, KeyCode.Space, KeyCode.LineFeed })]
    [InlineData("Left", new[] { KeyCode.LeftArrow })]
    [InlineData("Right", new[] { KeyCode.RightArrow })]
    [InlineData("Up", new[] { KeyCode.UpArrow })]
    [InlineData("Down", new[] { KeyCode.DownArrow })]
    [InlineData("Menu", new[] { KeyCode.Menu, KeyCode.Home, KeyCode.LeftControl })]
    [InlineData("Back", new[] { KeyCode.Escape })]
    public void EachActionAnswersForItsOwnKeysOnly(string action, KeyCode[] keys)
    {
        // Builds names such as isKeyDownEnter from the state and the action, and calls that static
        // InputManager method.
        Func<string, bool> ask = state => (bool)typeof(InputManager).GetMethod("isKey" + state + action).Invoke(null, null);
        foreach (KeyCode key in Enum.GetValues<KeyCode>().Where(key => key != KeyCode.None))
        {
            bool mine = keys.Contains(key);
            // Press, hold, release: in the first frame an action's own key is down and held, in
            // the second only held, and after release only up; every other key leaves all three
            // false.
            Engine.Frame(new[] { key }, null, 0.1f);
            Assert.Equal((mine, false, mine), (ask("Down"), ask("Up"), ask("Press")));
            Engine.Frame(new[] { key }, null, 0.1f);
            Assert.Equal((false, false, mine), (ask("Down"), ask("Up"), ask("Press")));
            Engine.Frame(new KeyCode[0], null, 0.1f);
            Assert.Equal((false, mine, false), (ask("Down"), ask("Up"), ask("Press")));
        }
    }

    private static void FireScene()
    {
        Camera.main = new Camera { position = new Vector3(0, 10, 0) };
        GameObject player = new GameObject("player");
        Engine.scene.Add(player);
        player.AddComponent<FireParticles4>().ParticleA = new GameObject("ParticleA");
    }

    private static GameObject[] Fires() => Engine.scene.Where(gameObject => gameObject.name == "ParticleA").ToArray();

    [Fact]
    public void AClickOnTheGroundSpawnsFireThereForTwelveSeconds()
    {
        FireScene();
        Engine.Frame(new KeyCode[0], new Vector3(320, 0, 0), 0);
        GameObject fire = Assert.Single(Fires());
        // Click (320, 0) gives the ray direction (0, -240, 480); from height 10 it drops 10 while
        // moving 10 × 480 / 240 = 20 along z.
        Assert.Equal("(0.0, 0.0, 20.0)", fire.transform.position.ToString());
        Engine.Frame(new KeyCode[0], null, 11);
        Assert.Single(Fires());
        // After 11 s the fire remains; the next second reaches its deadline, and the end of that
        // frame removes it.
        Engine.Frame(new KeyCode[0], null, 1);
        Assert.Empty(Fires());
    }

    [Fact]
    public void NoClickAMissOrGroundBeyond200UnitsSpawnsNoFire()
    {
        FireScene();
        Engine.Frame(new KeyCode[0], null, 0);
        Engine.Frame(new KeyCode[0], new Vector3(320, 400, 0), 0);
        // (320, 400) aims upward and misses the plane; (320, 235) aims 5 down for every 480 ahead,
        // reaching the ground about 960 units away.
        Engine.Frame(new KeyCode[0], new Vector3(320, 235, 0), 0);
        Assert.Empty(Fires());
    }

    [Fact]
    public void TestKeyShowsTheHighestCodeThatWentDown()
    {
        GameObject tester = new GameObject("tester");
        Engine.scene.Add(tester);
        TestKey testKey = tester.AddComponent<TestKey>();
        testKey.text = new Text();
        Engine.Frame(new[] { KeyCode.Space, KeyCode.UpArrow, KeyCode.Return }, null, 0);
        // Space (32), UpArrow (257) and Return (13) all go down, so 257 shows; in the next frame
        // only Escape is newly down, giving 27.
        Assert.Equal("257", testKey.text.text);
        Engine.Frame(new[] { KeyCode.Space, KeyCode.UpArrow, KeyCode.Return, KeyCode.Escape }, null, 0);
        Assert.Equal("27", testKey.text.text);
    }
}
