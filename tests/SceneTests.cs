/*
 * These xUnit tests drive the example scene frame by frame through Scene.Run, then check car
 * motion, bot targeting and avoidance, contacts, sounds, lights, cameras, quitting and gizmos.
 * xUnit makes a new SceneTests for each test, so the field initializer builds a fresh Scene whose
 * constructor resets and reseeds the static engine state. That shared static state is why the
 * assembly attribute keeps tests serial. Private script fields are read and written by reflection
 * on the script's own type. Clips are looked up by their Scene label prefix, and Place sets a
 * thing's world position at car height 0.5.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine's state is shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SceneTests
{
    readonly Scene scene = new Scene();

    static T Get<T>(object script, string field) =>
        (T)script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(script);

    static void Set(object script, string field, object value) =>
        script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(script, value);

    AudioSource[] Sounds(string label) => scene.sounds.Where(s => s.label.StartsWith(label)).Select(s => s.source).ToArray();

    /// <summary>
    /// This gives the index of the first clip playing, or -1 when none is.
    /// </summary>
    static int Playing(AudioSource[] clips) => System.Array.FindIndex(clips, c => c.isPlaying);

    static void Place(Component thing, float x, float z) => thing.transform.position = new Vector3(x, 0.5f, z);

    [Fact]
    public void PlayerDrivesBrakesAndTurns()
    {
        PlayerMover player = scene.player;
        scene.Run("left 10");
        // After 10 frames of steering from rest, the heading reads 340: a left turn, shown within
        // [0, 360). The car has not moved off.
        Assert.Equal(340, player.transform.eulerAngles.y, 2);
        Assert.Equal(0, player.current_speed);

        scene.Run("up 150");
        Assert.Equal(player.maxSpeed, player.current_speed, 3);
        Vector3 position = player.transform.position, heading = player.transform.forward;
        scene.Run("up");
        // At top speed, one frame moves the car maxSpeed × deltaTime = 10 × 0.02 = 0.2 along its
        // heading. The comparison uses Vector3's 1e-5 tolerance.
        Assert.True(player.transform.position - position == heading * (player.maxSpeed * Time.deltaTime));

        scene.Run("space 30");
        // The handbrake for 30 frames removes 30 × 10 × 0.02 = 6, so the speed goes from 10 to 4.
        Assert.Equal(4, player.current_speed, 3);
        scene.Run("down 200");
        Assert.InRange(player.current_speed, -player.maxRevSpeed - 0.1f, -player.maxRevSpeed);
        float reverse = player.current_speed;
        scene.Run("space 10");
        // In reverse, the handbrake raises the speed toward zero: 10 frames × 10 × 0.02 = 2. For
        // example, -3 becomes -1.
        Assert.Equal(reverse + 10 * player.handBrake_dec * Time.deltaTime, player.current_speed, 3);
    }

    [Fact]
    public void BotDrivesToTargetsItDraws()
    {
        BotMover bot = scene.bots[0];
        // Moving the ground moves the area that new targets are drawn from.
        scene.ground.position = new Vector3(10, 0, 10);
        scene.Run("1");
        float Distance() => Vector3.Distance(bot.transform.position, Target());
        // target_pos holds x and z. The y of 0.5 puts the target at car height so the distance is
        // flat.
        Vector3 Target() { Vector2 t = Get<Vector2>(bot, "target_pos"); return new Vector3(t.x, 0.5f, t.y); }
        float before = Distance();
        scene.Run("50");
        Assert.True(bot.current_speed > 0);
        Assert.True(Distance() < before);

        // A target 1.5 away is kept; one within 1 is replaced, inside the ground scaled by
        // land_fraction round its centre (10 ± 16) and outside the box of 0.2 half-widths round the car.
        Vector3 kept = Target();
        Set(bot, "temp_target_pos", new Vector2(bot.transform.position.x + 1.5f, bot.transform.position.z));
        scene.Run("1");
        Assert.True(Target() == kept);
        for (int i = 0; i < 100; i++)
        {
            Place(bot, 0, 0);
            Set(bot, "temp_target_pos", new Vector2(0, -0.5f));
            scene.Run("1");
            Vector3 target = Target();
            Assert.InRange(target.x, -6, 26);
            Assert.InRange(target.z, -6, 26);
            Assert.False(Mathf.Abs(target.x) < 4 && Mathf.Abs(target.z) < 4, $"{target}");
        }

        // A box that covers the whole range still gives a target.
        bot.target_minDistance = 1;
        Place(bot, 10, 10);
        Set(bot, "temp_target_pos", new Vector2(10, 10));
        // The run must end within 5 s. Drawing a target must not loop without end when the
        // excluded box covers the whole area.
        Assert.True(System.Threading.Tasks.Task.Run(() => scene.Run("1")).Wait(5000));
    }

    [Fact]
    public void BotCoastsWithinBrakingDistance()
    {
        BotMover bot = scene.bots[0];
        scene.Run("1");
        // Starting at speed 4 with a target 3 ahead, one frame lowers the speed by acceleration ×
        // deltaTime = 0.04, to 3.96. With the target 5 ahead, it raises it to 4.04.
        foreach ((float ahead, float change) in new[] { (3f, -1f), (5f, 1f) })
        {
            Vector3 target = bot.transform.position + bot.transform.forward * ahead;
            Set(bot, "target_pos", new Vector2(target.x, target.z));
            bot.current_speed = 4;
            scene.Run("1");
            Assert.Equal(4 + change * bot.acceleration * Time.deltaTime, bot.current_speed, 4);
        }
    }

    [Fact]
    public void EmergencyRaysBrakeToAStop()
    {
        BotMover bot = scene.bots[0];
        scene.Run("1");
        // Thief 2 is placed 2.5 ahead of thief 1, where the emergency rays reach it.
        scene.bots[1].transform.position = bot.transform.position + bot.transform.forward * 2.5f;
        bot.current_speed = 1;
        scene.Run("1");
        // In one frame the speed is at most 1 + (2 − 10) × 0.02 = 0.84.
        Assert.True(bot.current_speed <= 1 + (bot.acceleration - bot.handBrake_dec) * Time.deltaTime);
        scene.Run("10");
        // Braking stops at 0 and does not roll into reverse.
        Assert.Equal(0, bot.current_speed);
    }

    [Fact]
    public void ContactSlowsByImpulseAndLightsTheBumper()
    {
        BotMover bot = scene.bots[0], other = scene.bots[1];
        BotCollider bumper = bot.GetComponent<BotCollider>();
        scene.Run("1");
        bot.current_speed = 3;
        Vector3 from = other.transform.position, self = bot.transform.position;
        // The two centres end 1.5 apart, under the radii sum of 2, so contact begins in the next
        // step.
        Place(other, bot.transform.position.x + 1.5f, bot.transform.position.z);
        scene.Run("1");
        // This is how far the two cars moved relative to each other during that frame. The bot's
        // speed is expected to fall by that much.
        float relative = ((other.transform.position - from) - (bot.transform.position - self)).magnitude;
        Assert.Equal(3 - relative, bot.current_speed, 1);
        Assert.True(bumper.collisionSound.isPlaying);
        Assert.Equal("active", bot.GetComponent<MeshRenderer>().material.name);
        Assert.Equal("active", other.GetComponent<MeshRenderer>().material.name);

        Place(other, 10, 10);
        // Thirty frames is longer than the 0.5 s bump clip (25 frames), so the sound has ended by
        // now.
        scene.Run("30");
        Assert.Equal("normal", bot.GetComponent<MeshRenderer>().material.name);
        Assert.False(bumper.collisionSound.isPlaying);

        Place(scene.player, bot.transform.position.x - 1.5f, bot.transform.position.z);
        scene.Run("1");
        Assert.True(bumper.collisionSound.isPlaying);
        // Contact with the player car plays the bump sound, but the material stays normal.
        Assert.Equal("normal", bot.GetComponent<MeshRenderer>().material.name);
    }

    [Fact]
    public void AvoiderPicksTheNearestCarInViewAndBotsSteerRoundIt()
    {
        BotAvoider avoider = scene.bots[0].avoider;
        scene.Run("1");
        Place(scene.bots[0], -10, -10);
        Place(scene.bots[1], -10, -5);
        Place(scene.bots[2], -10, -12);
        Place(scene.wall, -12, -10);
        Collider[] seen = avoider.FindVisibleTargets(scene.bots[0].toDetect);
        // The list is in creation order and includes the bot itself. The wall is left out because
        // it is not on the Cars layer.
        Assert.Equal(new[] { "thief 1", "thief 2", "cop" }, seen.Select(c => c.name));
        Assert.Equal(5, avoider.distance(scene.bots[1].transform.position), 4);
        Assert.Equal("thief 2", avoider.FindNearest(seen).name);

        Place(scene.bots[2], -9, -7);
        // The cop is now √(1² + 3²) ≈ 3.16 away, nearer than thief 2 at 5.
        Assert.Equal("cop", avoider.FindNearest(avoider.FindVisibleTargets(scene.bots[0].toDetect)).name);
        Place(scene.bots[2], -10, -25);
        // The cop is now 15 away, beyond viewRadius 10, so it drops out.
        Assert.Equal(new[] { "thief 1", "thief 2" }, avoider.FindVisibleTargets(scene.bots[0].toDetect).Select(c => c.name));

        // Itself is never the pick, though a car of the same name comes first.
        scene.bots[0].name = "thief 2";
        BotAvoider second = scene.bots[1].avoider;
        // Assert.Same checks the exact collider, so a name match alone would not pass.
        Assert.Same(scene.bots[0].GetComponent<Collider>(), second.FindNearest(second.FindVisibleTargets(scene.bots[1].toDetect)));

        // Heading 170°, a car 30° to the right is in view across the ±180° seam.
        scene.bots[0].transform.localRotation = Quaternion.Euler(0, 170, 0);
        scene.bots[2].transform.position = scene.bots[0].transform.position + avoider.DirFromAngle(30, false) * 3;
        Assert.Equal("cop", avoider.FindNearest(avoider.FindVisibleTargets(scene.bots[0].toDetect)).name);

        // A car coming head-on from 30° to the right is left out of the rays' mean bearing: the bot
        // steers a little left, the same wherever it is.
        Place(scene.player, -15, 15);
        Place(scene.bots[2], 15, 15);
        float[] headings = new[] { -5f, 5f }.Select(x =>
        {
            BotMover bot = scene.bots[0], oncoming = scene.bots[1];
            Place(bot, x, 0);
            bot.transform.localRotation = Quaternion.Euler(0, 170, 0);
            oncoming.transform.localRotation = Quaternion.Euler(0, -10, 0);
            oncoming.transform.position = bot.transform.position + bot.transform.forward + avoider.DirFromAngle(30, false) * 4;
            Vector3 target = bot.transform.position + bot.transform.forward * 15;
            Set(bot, "target_pos", new Vector2(target.x, target.z));
            Set(bot, "temp_target_pos", new Vector2(target.x, target.z));
            scene.Run("1");
            return bot.transform.eulerAngles.y;
        }).ToArray();
        Assert.Equal(headings[0], headings[1], 3);
        // Both headings agree to three places and lie just below the starting 170, a slight left
        // turn.
        Assert.InRange(headings[0], 169, 170);
    }

    [Fact]
    public void DirFromAngleAddsHeadingToLocalAnglesOnly()
    {
        BotAvoider avoider = scene.bots[0].avoider;
        avoider.transform.Rotate(new Vector3(0, 90, 0));
        // With the transform turned 90°, a global angle of 0 still points along +z and 90 along
        // +x. A local angle of 0 follows the heading to +x.
        Assert.True(avoider.DirFromAngle(0, true) == new Vector3(0, 0, 1));
        Assert.True(avoider.DirFromAngle(90, true) == new Vector3(1, 0, 0));
        Assert.True(avoider.DirFromAngle(0, false) == new Vector3(1, 0, 0));
    }

    [Fact]
    public void BotEngineSoundFollowsMotion()
    {
        BotMover bot = scene.bots[0];
        AudioSource[] clips = Sounds("thief 1 engine");
        scene.Run("1");
        // On the first frame no engine clip plays yet. The next frame starts clip 0, then 55 more
        // frames bring clip 1, and 50 after that bring the looping clip 2.
        Assert.Equal(-1, Playing(clips));
        scene.Run("1");
        Assert.Equal(0, Playing(clips));
        scene.Run("55");
        Assert.Equal(1, Playing(clips));
        scene.Run("50");
        Assert.Equal(2, Playing(clips));
        clips[2].Stop();
        scene.Run("1");
        // Once the loop is stopped by hand it does not restart, and at speed 0 nothing plays
        // either.
        Assert.Equal(-1, Playing(clips));
        bot.current_speed = 0;
        scene.Run("1");
        Assert.Equal(-1, Playing(clips));
    }

    [Fact]
    public void PlayerEngineSoundFollowsThrottle()
    {
        AudioSource[] clips = Sounds("player engine");
        scene.Run("1");
        scene.Run("up");
        // A frame with throttle plays the starting clip, a frame without keys plays none, and
        // reverse throttle starts it again.
        Assert.Equal(0, Playing(clips));
        scene.Run("1");
        Assert.Equal(-1, Playing(clips));
        scene.Run("down");
        Assert.Equal(0, Playing(clips));
    }

    [Fact]
    public void MusicPlaysEachClipOnce()
    {
        AudioSource[] clips = scene.music.audioSources;
        Assert.Equal(0, Playing(clips));
        scene.Run("210");
        // Clip 0 plays from construction for 200 frames, so clip 1 is playing at frame 210 and
        // clip 2 at frame 410. By frame 610 nothing plays, since no music clip loops.
        Assert.Equal(1, Playing(clips));
        scene.Run("200");
        Assert.Equal(2, Playing(clips));
        scene.Run("200");
        Assert.Equal(-1, Playing(clips));
    }

    [Fact]
    public void CopLightsPulseInTurnUpToThePeakForTheDistance()
    {
        // The pairs fit MaxIntensity × e^−(distance − minDistance), capped at 3 inside minDistance
        // 5 and floored at MinIntensity 0.5. For example, at 6 the peak is 3 × e^−1 ≈ 1.10.
        foreach ((float distance, float peak) in new[] { (2f, 3f), (6f, 3 * Mathf.Exp(-1)), (20f, 0.5f) })
        {
            Scene scene = new Scene();
            BotMover cop = scene.bots[2];
            cop.acceleration = cop.deceleration = 0; // holds the cop car still
            Place(scene.player, 0, cop.transform.position.z + distance);
            float[] highest = new float[2];
            for (int frame = 0; frame < 130; frame++)
            {
                scene.Run("1");
                float[] now = scene.copLights.lights.Select(l => l.intensity).ToArray();
                // The two lights are never lit in the same frame.
                Assert.True(now[0] == 0 || now[1] == 0, $"both lit at {distance}");
                highest = new[] { System.Math.Max(highest[0], now[0]), System.Math.Max(highest[1], now[1]) };
            }
            // Over 130 frames each light must reach its peak and may overshoot it by less than
            // 0.11.
            foreach (float high in highest) Assert.InRange(high, peak, peak + 0.11f);
        }
    }

    [Fact]
    public void StreetLampFadesWithDistance()
    {
        Light lamp = scene.lamp.GetComponent<Light>();
        // These follow 2 × e^−(distance − 3), capped at 2 inside minDistance 3. For example, at 30
        // the intensity is 2 × e^−27.
        foreach ((float distance, float intensity) in new[] { (2f, 2f), (4f, 2 * Mathf.Exp(-1)), (30f, 2 * Mathf.Exp(-27)) })
        {
            scene.player.transform.position = scene.lamp.transform.position + new Vector3(0, 0, distance);
            scene.Run("1");
            // The tolerance is relative, 1e-4 of the expected value, so the tiny far value is
            // still checked closely.
            Assert.Equal(intensity, lamp.intensity, 1e-4 * intensity);
        }
    }

    [Fact]
    public void FSwapsTheCamera()
    {
        scene.Run("f");
        Assert.False(scene.topCamera.gameObject.activeSelf);
        Assert.True(scene.player.follower_Camera.gameObject.activeSelf);
        // "f 5" presses f only in its first frame, so the view swaps back to the top camera once.
        scene.Run("f 5");
        Assert.True(scene.topCamera.gameObject.activeSelf);
    }

    [Fact]
    public void EscapeQuitsAndEndsTheExample()
    {
        StringWriter output = new StringWriter();
        System.Console.SetIn(new StringReader("up 5\nesc 10\nup 20\n"));
        System.Console.SetOut(output);
        // This runs the program's top-level statements on the input set above. "up 5" reaches
        // frame 5, the first frame of "esc 10" quits at frame 6, and "up 20" is never read.
        typeof(Scene).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
        Assert.False(Application.isPlaying);
        Assert.Contains("frame 6\n", output.ToString());
        Assert.EndsWith("quit\n", output.ToString());
    }

    [Fact]
    public void WallDestroysWhatTouchesIt()
    {
        // The player's centre is 2 from the wall's, under the radii sum of 1 + 1.5 = 2.5, so they
        // touch.
        Place(scene.player, scene.wall.transform.position.x - 2, scene.wall.transform.position.z);
        scene.Run("1");
        Assert.True(scene.player == null);
        // The destroyed player compares equal to null, but the reference still holds, so its
        // transform can still be read.
        Vector3 position = scene.player.transform.position;
        scene.Run("up 10");
        // Its scripts are no longer live, so the throttle no longer moves it.
        Assert.True(scene.player.transform.position == position);
        Assert.Contains("destroyed player, first person camera", scene.Report());
    }

    [Fact]
    public void GizmoShowsEachBotsViewLine()
    {
        scene.Run("1");
        // There are three lines, one per bot, in bot order, since the player car has no
        // HelperGizmos.
        Assert.Equal(3, Gizmos.lines.Count);
        foreach ((BotMover bot, (Vector3 from, Vector3 to, Color color)) in scene.bots.Zip(Gizmos.lines))
        {
            Assert.True(from == bot.transform.position && to == from + bot.transform.forward * bot.viewRadius);
            Assert.Equal(Color.cyan, color);
        }
    }
}
