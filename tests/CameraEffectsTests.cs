/*
 * Tests that a shake effect moves the camera manager's transform for a limited number of frames
 * and then returns it to its rest position, and that clearing the effects ends a shake at once.
 * Each test builds a manager with a single camera man that never moves, so any movement the test
 * sees comes from the effect alone.
 */
using Rendavio;
using UnityEngine;
using Xunit;

public class CameraEffectsTests
{
    /// <summary>A camera man that holds the camera still, looking down the z axis.</summary>
    sealed class StillCameraMan : CameraMan
    {
        public StillCameraMan(CameraManager manager) : base(manager, null) { }
        public override void Start(ref Vector3 newPos, ref Vector3 newTarget) { newPos = new Vector3(0, 5, 0); newTarget = new Vector3(0, 5, 1); }
        public override void ManualUpdate(GameObject linkedEntity, ref Vector3 newPos, ref Vector3 newTarget) { }
        public override void Stop() { }
    }

    /// <summary>
    /// Builds a manager with one camera-man slot, puts the still camera man at index 0 and makes it
    /// the active camera. m_nbCameraMen is written before Initialize runs, so Initialize already
    /// sees the one slot.
    /// </summary>
    static CameraManager NewCamera()
    {
        var manager = new GameObject("Camera").AddComponent<CameraManager>();
        TestSetup.Set(manager, "m_nbCameraMen", 1);
        manager.Initialize(null);
        manager.AddCameraMan(new StillCameraMan(manager), 0);
        manager.SetCamera(0, true);
        return manager;
    }

    [Fact]
    public void AShakeMovesTheCameraForItsDurationAndThenLetsItRest()
    {
        TestSetup.FreshPlayer();
        CameraManager camera = NewCamera();
        Vector3 rest = camera.transform.position;

        // The asserts below read the first ShakeEffectData argument, 2, as the bound on each
        // offset axis. They expect the shake to end within four frames.
        camera.StartCameraEffect(CameraEffectType.Shake, new ShakeEffectData(2f, 0.5f, 0.1f));
        Assert.True(camera.IsShaking());
        PlayerLoop.RunFrame();

        Vector3 offset = camera.transform.position - rest;
        Assert.NotEqual(Vector3.zero, offset);
        Assert.InRange(offset.x, 0f, 2f);
        Assert.InRange(offset.y, 0f, 2f);
        Assert.Equal(0f, offset.z, 4);

        // IsShaking turns false after these three frames. The camera only shows its rest position
        // after one more frame.
        for (int frame = 0; frame < 3; ++frame)
            PlayerLoop.RunFrame();
        Assert.False(camera.IsShaking());
        PlayerLoop.RunFrame();
        Assert.Equal(rest, camera.transform.position);
    }

    [Fact]
    public void ClearingTheEffectsStopsTheShake()
    {
        TestSetup.FreshPlayer();
        var effects = new CameraEffects(NewCamera());

        effects.StartCameraEffect(CameraEffectType.Shake, new ShakeEffectData(1f, 0.5f, 10f));
        effects.UpdateCameraEffects();
        Assert.True(effects.IsShaking());

        effects.ClearCameraEffects();
        Assert.False(effects.IsShaking());
    }
}
