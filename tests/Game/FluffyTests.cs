/*
 * Drives single gameplay components of the falling fluffy in simulated time: the ice meter after
 * repeated fills, the face material after a fade back to owned, idle damping of body and bones,
 * and gyroscope steering. Each test creates its objects with Go and Make, advances time with
 * Engine.RunFor, then asserts on component values, material floats or the object's position. The
 * gyroscope test writes the control type into the global save before it creates the controller
 * that uses it.
 */
using System.Collections.Generic;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.effects;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.missions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The falling fluffy: its controls and the ice on it.</summary>
public class FluffyTests : ComponentTest
{
	[Fact]
	public void IceBarDrainsAgainAfterASecondFill()
	{
		// The ice effect manager takes a RawImage whose material it drives, and Init hands the ice
		// manager both that effect and the appearance controller before any ice is added.
		var vignetting = Go("Vignetting").AddComponent<RawImage>();
		vignetting.material = new Material();
		var screen = Make<IceEffectManager>("vignetting", vignetting);
		var fluffy = Go("Fluffy");
		fluffy.SetActive(false);
		var look = Make<FluffyAppearanceController>(fluffy, "gameMaterial", new Material());
		// IceFadeOutTime is 1 second, so 0.5 of ice followed by RunFor(1f) must end with the level
		// back at exactly 0.
		var ice = Make<IceManager>("IceFadeOutTime", 1f, "IceLoopAudio", Go("Loop").AddComponent<AudioSource>());
		ice.Init(screen, look);

		ice.AddIce(0.5f);
		Engine.RunFor(1f);
		Assert.Equal(0f, ice.IceLevel);

		// The second fill repeats the same amount and wait, so the level must drain to 0 again
		// rather than stay at 0.5 after the first drain finished.
		ice.AddIce(0.5f);
		Engine.RunFor(1f);
		Assert.Equal(0f, ice.IceLevel);
	}

	[Fact]
	public void AFluffyFadedBackToOwnedBlinksAgain()
	{
		var face = new Material();
		var look = Make<FluffyAppearanceController>("faceMaterial", face, "galleryMaterial", new Material());
		look.SetOwned(true);

		// After the fade to unowned and one second, the face state float reads 5.
		look.FadeUnOwned();
		Engine.RunFor(1f);
		Assert.Equal(5f, face.GetFloat("_FaceState"));

		// The first blink comes within four seconds; the face then smiles, or blinks, not sleeps.
		look.FadeOwned();
		// Five seconds leaves a second past the four-second window, so at least one blink has
		// changed the face state.
		Engine.RunFor(5f);
		Assert.NotEqual(5f, face.GetFloat("_FaceState"));
	}

	[Fact]
	public void IdleBodyAndBonesEachSlowFromTheirOwnSpeed()
	{
		var go = Go("Fluffy");
		var body = go.AddComponent<Rigidbody>();
		var bone = Go("Bone").AddComponent<Rigidbody>();
		// Body and bone start at the same speed of 10 along x, so equal damping must leave them
		// equal.
		body.velocity = bone.velocity = new Vector3(10, 0, 0);
		Make<FluffyIdleController>(go, "bones", new List<Rigidbody> { bone }, "timeToIdle", 0.5f);

		// 0.2 seconds is under timeToIdle of 0.5, so the body must still move faster than 1 and
		// not already be stopped.
		Engine.RunFor(0.2f);

		Assert.True(body.velocity.x > 1f);
		// Compared to 4 decimal places, so float rounding between the two bodies does not fail the
		// test.
		Assert.Equal(body.velocity.x, bone.velocity.x, 4);
	}

	[Fact]
	public void GyroTiltMovesTheFluffyWhenTheSettingSaysGyroscope()
	{
		// The control type is written before the missions manager and the controller are created.
		saveService.Global.content.settings.ControlType = Settings.Control.gyroscope;
		Make<MissionsAndAchievementsManager>();
		// The identity attitude is set before the controller exists; the 20-degree tilt around x
		// comes only after it.
		Input.gyro.SetAttitude(Quaternion.identity);
		var go = Go("Fluffy");
		go.AddComponent<Rigidbody>();
		go.AddComponent<AudioSource>();
		// The sensitivity curve is flat at 10 from -1 to 1, so any tilt in that range gets the
		// same sensitivity.
		Make<FluffyGameController>(go, "bones", new List<Rigidbody>(), "bonesInitialRotation", new List<Vector3>(),
			"accelerometerSensitivity", new AnimationCurve(new Keyframe(-1, 10), new Keyframe(1, 10)),
			"PhoneOrientationHandler", Go("Phone").transform, "PhoneOrientationFilterHandler", Go("Filter").transform);

		Input.gyro.SetAttitude(Quaternion.Euler(20, 0, 0));
		Engine.RunFor(1f);

		// Only the x and z displacement is measured, so the fluffy's vertical fall does not count
		// toward the distance of more than 1.
		Assert.True(new Vector2(go.transform.position.x, go.transform.position.z).magnitude > 1f);
		Assert.Empty(Engine.Exceptions);
	}
}
