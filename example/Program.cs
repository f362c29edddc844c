// The start: does the engine's part for the scripts. It builds their scene, then runs one frame for
// each line of standard input: the KeyCode names of the keys held in that frame, "click X Y" for a left
// click at a screen point, and "wait S" to let S seconds pass before the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GameAction = (string name, System.Func<bool> down, System.Func<bool> held, System.Func<bool> up);

public static class Program
{
    /// <summary>
    /// Pairs each printed action name with InputManager's three queries for it; each frame's report
    /// lists, for each state, the names whose query returns true.
    /// </summary>
    private static readonly GameAction[] actions =
    {
        ("confirm", InputManager.isKeyDownEnter, InputManager.isKeyPressEnter, InputManager.isKeyUpEnter),
        ("left", InputManager.isKeyDownLeft, InputManager.isKeyPressLeft, InputManager.isKeyUpLeft),
        ("right", InputManager.isKeyDownRight, InputManager.isKeyPressRight, InputManager.isKeyUpRight),
        ("up", InputManager.isKeyDownUp, InputManager.isKeyPressUp, InputManager.isKeyUpUp),
        ("down", InputManager.isKeyDownDown, InputManager.isKeyPressDown, InputManager.isKeyUpDown),
        ("menu", InputManager.isKeyDownMenu, InputManager.isKeyPressMenu, InputManager.isKeyUpMenu),
        ("back", InputManager.isKeyDownBack, InputManager.isKeyPressBack, InputManager.isKeyUpBack),
    };

    /// <summary>
    /// The GameObject goes into Engine.scene, so each Engine.Frame calls the returned component's
    /// Start once and its Update every frame.
    /// </summary>
    private static T Spawn<T>(string name) where T : MonoBehaviour, new()
    {
        GameObject gameObject = new GameObject(name);
        Engine.scene.Add(gameObject);
        return gameObject.AddComponent<T>();
    }

    /// <summary>
    /// Parses with the invariant culture, so "1.5" reads as one and a half whatever the machine's
    /// locale; a word that fails gives false and is reported as unreadable.
    /// </summary>
    private static bool Number(string word, out float number) => float.TryParse(word, CultureInfo.InvariantCulture, out number);

    public static void Main()
    {
        // The camera sits 10 units above the ground plane y = 0, so a click below the screen's
        // centre casts a ray that can reach the ground.
        Camera.main = new Camera { position = new Vector3(0, 10, 0) };
        // The fire's art is missing: ParticleA is a blank placeholder.
        Spawn<FireParticles4>("player").ParticleA = new GameObject("ParticleA");
        TestKey testKey = Spawn<TestKey>("key tester");
        testKey.text = new Text();
        Bridge bridge = Spawn<Bridge>("bridge");
        MsgPack msgPack = Spawn<MsgPack>("codec");

        bridge.test();
        MessagePack codec = msgPack.getInstance();
        Hashtable map = new Hashtable { { "name", "fire" }, { "count", 3 } };
        // With true, pack gives the packed bytes as one comma-joined string instead of an array.
        Console.WriteLine("packed: " + codec.pack(map, true));
        Hashtable unpacked = (Hashtable)codec.unpack(codec.pack(map));
        // A Hashtable's key order is unspecified, so the keys are sorted to keep this line the
        // same from run to run.
        Console.WriteLine("unpacked: " + string.Join(", ", unpacked.Keys.Cast<string>().Order().Select(key => key + " = " + unpacked[key])));

        // Words are matched against the exact KeyCode names, so "Space" holds a key while "space"
        // or "32" is reported as unreadable.
        Dictionary<string, KeyCode> keyCodes = Enum.GetValues<KeyCode>().ToDictionary(key => key.ToString());
        string line;
        for (int frame = 1; (line = Console.ReadLine()) != null; frame++)
        {
            List<KeyCode> held = new List<KeyCode>();
            Vector3? click = null;
            float wait = 0;
            // A null separator splits on any whitespace; a blank line still runs a frame with no
            // keys, no click and no time passing.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++)
            {
                if (keyCodes.TryGetValue(words[i], out KeyCode key))
                    held.Add(key);
                else if (words[i] == "click" && i + 2 < words.Length && Number(words[i + 1], out float x) && Number(words[i + 2], out float y))
                {
                    click = new Vector3(x, y, 0);
                    i += 2;
                }
                else if (words[i] == "wait" && i + 1 < words.Length && Number(words[i + 1], out float seconds))
                {
                    // Several waits on one line add up: "wait 1 wait 0.5" lets 1.5 seconds pass
                    // before this one frame.
                    wait += seconds;
                    i++;
                }
                else
                    Console.Error.WriteLine($"frame {frame}: cannot read \"{words[i]}\"");
            }
            // Everything on the line applies to this single frame, whatever the word order; the
            // wait is added to Engine.time before any script runs.
            Engine.Frame(held, click, wait);

            string States(Func<GameAction, Func<bool>> state) =>
                string.Join(" ", actions.Where(action => state(action)()).Select(action => action.name).DefaultIfEmpty("-"));
            // The ParticleA placeholder was never added to the scene, so only copies placed by
            // Instantiate, which keep its name, are listed.
            IEnumerable<string> fires = Engine.scene.Where(gameObject => gameObject.name == "ParticleA").Select(fire => fire.transform.position.ToString());
            Console.WriteLine($"frame {frame} at {Engine.time:F1} s | label: {testKey.text.text} | down: {States(action => action.down)} | held: {States(action => action.held)} | up: {States(action => action.up)} | fires: {string.Join(" ", fires.DefaultIfEmpty("-"))}");
        }
    }
}
