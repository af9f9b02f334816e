// Plays the host's part: builds the scene that a Unity scene would hold, runs it on the engine
// stand-in, feeds it keys from standard input and prints what it does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

// Each input line runs as one call to Scene.Run, and a report follows only if the whole line
// parsed. A FormatException from a bad word goes to standard error instead, and the next line is
// read.
var scene = new Scene();
// Reading ends at end of input or once a script has quit, since Run stops stepping when
// Application.isPlaying falls. For the input "up 5", "esc 10", "up 20", the reports show frame 5
// and then frame 6 ending in quit, and the last line is never read.
for (string line; Application.isPlaying && (line = Console.ReadLine()) != null;)
{
    try { scene.Run(line); }
    catch (FormatException e) { Console.Error.WriteLine(e.Message); continue; }
    Console.Write(scene.Report());
}

public class Scene
{
    /// <summary>
    /// This is layer number 8. Car puts every car on it, and Bot's detection masks are 1 &lt;&lt; 8
    /// = 256, so the wall (layer 0) is never seen by bot rays or overlap checks.
    /// </summary>
    public const int Cars = 8;
    /// <summary>
    /// Every object made through Make is kept here, so that Report can list those that now compare
    /// equal to null after being destroyed.
    /// </summary>
    readonly List<GameObject> made = new List<GameObject>();
    /// <summary>
    /// Each entry is labelled "&lt;label&gt; &lt;n&gt;" with n counted from 1, and the list is in
    /// creation order. Report and the tests find clips by these labels.
    /// </summary>
    public readonly List<(AudioSource source, string label)> sounds = new List<(AudioSource, string)>();
    /// <summary>
    /// BotCollider swaps each bot's MeshRenderer between these two, and Report prints the material
    /// name.
    /// </summary>
    public readonly Material normal = new Material("normal"), active = new Material("active");
    public readonly Transform ground;
    public readonly PlayerMover player;
    public readonly BotMover[] bots;
    public readonly CopLightCOntroller copLights;
    public readonly LightDistManipulator lamp;
    public readonly Camera topCamera;
    public readonly AudioPlayerandTransitioner music;
    public readonly Destroyer wall;
    /// <summary>
    /// This counts the engine steps actually run. A quit cuts the count short.
    /// </summary>
    public int frame;

    public Scene()
    {
        // The engine lists are static, so they must be emptied before any GameObject is made. Each
        // GameObject adds itself to them on construction. The fixed seed makes random bot targets
        // repeat from run to run.
        Engine.Reset(1);
        // The ground sits at the origin with scale 4. Every bot is handed this transform, and the
        // tests move it to shift where targets fall.
        ground = Make("ground", new Vector3(0, 0, 0)).transform;
        ground.localScale = new Vector3(4, 1, 4);

        GameObject car = Car("player", "player", new Vector3(0, 0.5f, 0));
        player = car.AddComponent<PlayerMover>();
        player.steerSpeed = 200;
        player.maxSpeed = 10;
        player.maxRevSpeed = 3;
        player.acceleration = 5;
        player.deceleration = 5;
        player.handBrake_dec = 10;
        player.rb = car.GetComponent<Rigidbody>();
        // The camera is a child placed 0.5 up and 0.3 ahead of the car, so it moves and turns with
        // the car.
        player.follower_Camera = Make("first person camera", new Vector3(0, 0.5f, 0.3f), car.transform).AddComponent<Camera>();
        car.AddComponent<PlayerEngineAudioController>().audioSources = EngineSounds(car, "player engine");
        car.AddComponent<ExitSim>();
        Swap_first_person swap = car.AddComponent<Swap_first_person>();
        // The top camera sits 30 units above the origin. Report names the view as "top" while this
        // camera's object is active.
        swap.top = topCamera = Make("top camera", new Vector3(0, 30, 0)).AddComponent<Camera>();
        swap.first_person = player.follower_Camera;

        // Index 2 is the cop. The lines below hang its lights on it, and the tests rely on this
        // order.
        bots = new[] { Bot("thief 1", "thieves", new Vector3(-10, 0.5f, -10)), Bot("thief 2", "thieves", new Vector3(10, 0.5f, -10)),
                       Bot("cop", "cops", new Vector3(0, 0.5f, 10)) };
        copLights = bots[2].gameObject.AddComponent<CopLightCOntroller>();
        // There are two lights, 0.4 to either side of the cop car and 1 up, both children of the
        // car. Report prints them in this order.
        copLights.lights = new[] { -0.4f, 0.4f }.Select(x => Make("cop light", new Vector3(x, 1, 0), bots[2].transform).AddComponent<Light>()).ToArray();
        copLights.light_incSpeed = 5;
        copLights.MaxIntensity = 3;
        copLights.MinIntensity = 0.5f;
        copLights.minDistance = 5;
        copLights.player_pos = car.transform;

        // The lamp needs a Light on its own object, since LightDistManipulator's light is read
        // back through GetComponent<Light> on that object.
        GameObject streetLight = Make("street lamp", new Vector3(5, 3, 5));
        streetLight.AddComponent<Light>();
        lamp = streetLight.AddComponent<LightDistManipulator>();
        lamp.player_pos = car.transform;
        lamp.MaxIntensity = 2;
        lamp.minDistance = 3;

        GameObject radio = Make("music", new Vector3(0, 0, 0));
        music = radio.AddComponent<AudioPlayerandTransitioner>();
        // These are three non-looping clips of 4 s each, labelled "music 1" to "music 3". At 0.02
        // s a frame, each clip lasts 200 frames.
        music.audioSources = Sounds(radio, "music", 4, 4, 4);
        music.audioSources[0].Play(); // Play On Awake

        GameObject block = Make("wall", new Vector3(18, 0.5f, 0));
        // With a radius of 1.5, a car (radius 1) touches the wall once their centres are closer
        // than 2.5.
        block.AddComponent<Collider>().radius = 1.5f;
        wall = block.AddComponent<Destroyer>();
    }

    /// <summary>
    /// The parent is set before localPosition, so the position given is taken relative to the
    /// parent. A null parent makes it a world position.
    /// </summary>
    GameObject Make(string name, Vector3 position, Transform parent = null)
    {
        GameObject created = new GameObject(name);
        created.transform.parent = parent;
        created.transform.localPosition = position;
        made.Add(created);
        return created;
    }

    /// <summary>
    /// Each car gets a radius-1 sphere, so two cars touch when their centres are under 2 apart.
    /// Each car also gets a Rigidbody that movers are handed through rb.
    /// </summary>
    GameObject Car(string name, string tag, Vector3 position)
    {
        GameObject car = Make(name, position);
        car.tag = tag;
        car.layer = Cars;
        car.AddComponent<Collider>().radius = 1;
        car.AddComponent<Rigidbody>();
        return car;
    }

    /// <summary>
    /// Each length adds one AudioSource to the same object and registers it. For example,
    /// Sounds(radio, "music", 4, 4, 4) gives "music 1", "music 2" and "music 3", each 4 s long.
    /// </summary>
    AudioSource[] Sounds(GameObject on, string label, params float[] lengths) => lengths.Select((length, i) =>
    {
        AudioSource source = on.AddComponent<AudioSource>();
        source.clipLength = length;
        sounds.Add((source, $"{label} {i + 1}"));
        return source;
    }).ToArray();

    // Engine clips: starting, speeding up, and a running sound that loops.
    AudioSource[] EngineSounds(GameObject on, string label)
    {
        // The lengths are 1, 1 and 2 s. Only the third clip loops.
        AudioSource[] clips = Sounds(on, label, 1, 1, 2);
        clips[2].loop = true;
        return clips;
    }

    /// <summary>
    /// The point is a child one unit ahead of the car's centre and x to the side, turned heading
    /// degrees about y.
    /// </summary>
    Transform Point(GameObject car, float x, float heading)
    {
        Transform point = Make(car.name + " ray point", new Vector3(x, 0, 1), car.transform).transform;
        point.Rotate(new Vector3(0, heading, 0));
        return point;
    }

    /// <summary>
    /// Five ray points fan out from -60° to 60° at the front centre. Two emergency points sit 0.5
    /// to either side, facing straight ahead. Both sets test only the Cars layer. The engine clips
    /// sit on a child object named "&lt;name&gt; engine", and the bump clip is labelled
    /// "&lt;name&gt; bump 1".
    /// </summary>
    BotMover Bot(string name, string tag, Vector3 position)
    {
        GameObject car = Car(name, tag, position);
        car.AddComponent<MeshRenderer>().material = normal;
        BotMover mover = car.AddComponent<BotMover>();
        mover.steerSpeed = 100;
        mover.maxSpeed = 6;
        mover.acceleration = 2;
        mover.deceleration = 4;
        mover.handBrake_dec = 10;
        mover.ground = ground;
        mover.rb = car.GetComponent<Rigidbody>();
        mover.land_fraction = 0.8f;
        mover.target_minDistance = 0.2f;
        mover.viewRadius = 10;
        mover.avoider = car.AddComponent<BotAvoider>();
        mover.toDetect = mover.toEmergencyDetect = 1 << Cars;
        mover.raycasting_points = new[] { -60, -30, 0, 30, 60 }.Select(heading => Point(car, 0, heading)).ToArray();
        mover.Emergency_ray_points = new[] { -0.5f, 0.5f }.Select(x => Point(car, x, 0)).ToArray();
        BotCollider bumper = car.AddComponent<BotCollider>();
        bumper.normal = normal;
        bumper.active = active;
        bumper.collisionSound = Sounds(car, name + " bump", 0.5f)[0];
        car.AddComponent<HelperGizmos>().avoider = mover.avoider;
        GameObject engine = Make(name + " engine", new Vector3(0, 0, 0), car.transform);
        engine.AddComponent<BotEngineAudioController>().audioSources = EngineSounds(engine, name + " engine");
        return mover;
    }

    // Keys held (up, down, left, right, space), keys pressed once (f, esc) and a frame count.
    public void Run(string line)
    {
        // Held axes last only for this line, so a key not named again is released on the next
        // call. keysDown is not cleared here; Step empties it after the first frame, so "f 5"
        // presses f once.
        Input.axes.Clear();
        int frames = 1;
        foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            switch (word)
            {
                case "up": Input.axes["Vertical"] = 1; break;
                case "down": Input.axes["Vertical"] = -1; break;
                case "left": Input.axes["Horizontal"] = -1; break;
                case "right": Input.axes["Horizontal"] = 1; break;
                case "space": Input.axes["Jump"] = 1; break;
                case "f": Input.keysDown.Add(KeyCode.F); break;
                case "esc": Input.keysDown.Add(KeyCode.Escape); break;
                default:
                    // A number sets the frame count, and the last one wins: "up 3 5" runs 5
                    // frames. Zero, negatives and unknown words throw before any frame runs.
                    if (!int.TryParse(word, out frames) || frames < 1) throw new FormatException($"not a key or a frame count: {word}");
                    break;
            }
        }
        // This stops early once a script quits. frame still counts the step in which the quit
        // happened.
        for (int i = 0; i < frames && Application.isPlaying; i++, frame++) Engine.Step();
    }

    public string Report()
    {
        StringBuilder text = new StringBuilder($"frame {frame}\n");
        // The heading is the y Euler angle, read back in [0, 360). For example, a small left turn
        // prints as about 340.
        void Line(Component car, float speed, string more) =>
            text.Append($"{car.name} at {car.transform.position} heading {car.transform.eulerAngles.y:F1} speed {speed:F2}{more}\n");
        // Once the player car is destroyed, player compares equal to null, and its line is left
        // out.
        if (player != null) Line(player, player.current_speed, "");
        foreach (BotMover bot in bots.Where(bot => bot != null))
            Line(bot, bot.current_speed, " material " + bot.GetComponent<MeshRenderer>().material.name);
        text.Append($"cop lights {string.Join(" ", copLights.lights.Select(l => l.intensity.ToString("F2")))}, street lamp {lamp.GetComponent<Light>().intensity:F2}\n");
        text.Append($"camera {(topCamera.gameObject.activeSelf ? "top" : "first person")}\n");
        // Sounds on destroyed objects are skipped. The rest are listed in creation order.
        text.Append($"sounds {string.Join(", ", sounds.Where(s => s.source != null && s.source.isPlaying).Select(s => s.label))}\n");
        // These are only the lines drawn in the last step, because Step clears them before asking
        // for gizmos.
        foreach ((Vector3 from, Vector3 to, Color color) in Gizmos.lines) text.Append($"gizmo {from} to {to} {color}\n");
        // A child of a destroyed object also compares equal to null. So destroying the player
        // lists "player, first person camera".
        text.Append($"destroyed {string.Join(", ", made.Where(o => o == null).Select(o => o.name))}\n");
        // This marks that the run ended by quitting rather than by running out of input.
        if (!Application.isPlaying) text.Append("quit\n");
        return text.ToString();
    }
}
