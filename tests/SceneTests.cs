using UnityEngine;
using Xunit;

// The engine's state is shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SceneTests
{
    readonly Scene scene = new Scene();

    [Fact]
    public void PlayerDrivesBrakesAndTurns()
    {
        PlayerMover player = scene.player;
        scene.Run("left 10");
        Assert.Equal(340, player.transform.eulerAngles.y, 2);
        Assert.Equal(0, player.current_speed);

        scene.Run("up 150");
        Assert.Equal(player.maxSpeed, player.current_speed, 3);
        Vector3 position = player.transform.position, heading = player.transform.forward;
        scene.Run("up");
        Assert.True(player.transform.position - position == heading * (player.maxSpeed * Time.deltaTime));

        scene.Run("space 30");
        Assert.Equal(4, player.current_speed, 3);
        scene.Run("down 200");
        Assert.InRange(player.current_speed, -player.maxRevSpeed - 0.1f, -player.maxRevSpeed);
        float reverse = player.current_speed;
        scene.Run("space 10");
        Assert.Equal(reverse + 10 * player.handBrake_dec * Time.deltaTime, player.current_speed, 3);
    }
}
