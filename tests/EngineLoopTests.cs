using UnityEngine;
using UnityStandIn;
using Xunit;

// A game script under the engine stand-in: Start, Update and a coroutine of its own through the frame loop.
public class EngineLoopTests
{
    [Fact]
    public void Helicopter_takes_off_through_the_frame_loop()
    {
        EngineHost.Reset();
        var heli = new GameObject("Helicoptero").AddComponent<Helicoptero>();
        var rotor = new GameObject("Helice").transform;
        rotor.SetParent(heli.transform);
        heli.helices = new[] { rotor };
        heli.transform.position = new Vector3(5, 2, 7);

        EngineHost.Step();
        heli.Decola();
        EngineHost.Run(3);
        Assert.True(heli.engineOn);
        Assert.NotEqual(0, rotor.localEulerAngles.z);

        EngineHost.Run(12);
        Assert.False(heli.engineOn);
        Assert.InRange(heli.transform.position.y, 101.5f, 102.5f);
        Assert.Equal(5, heli.transform.position.x, 3);
        Assert.Empty(EngineHost.Errors);
    }
}
