/*
 * Tests of VirtualJoystickUI driven by hand-made pointer events. Create keeps the object inactive
 * while Scenes.Set fills the serialized fields, so they are in place before Awake, then steps
 * once.
 */
using quarefen.virtualinput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class VirtualJoystickTests : EngineTest
{
	VirtualJoystickUI Create(bool smooth)
	{
		var go = new GameObject("stick");
		go.SetActive(false);
		var stick = go.AddComponent<VirtualJoystickUI>();
		Scenes.Set(stick, "boundCircle", new GameObject("circle"));
		Scenes.Set(stick, "finger", new GameObject("finger"));
		Scenes.Set(stick, "longPressFeedback", new GameObject("feedback").AddComponent<Image>());
		Scenes.Set(stick, "smooth", smooth);
		go.SetActive(true);
		Engine.Step();
		return stick;
	}

	static PointerEventData Pointer(int id, float x) { return new PointerEventData(null) { pointerId = id, position = new Vector2(x, 0) }; }

	[Fact]
	public void SmoothedValueEasesTowardsTheStick()
	{
		var stick = Create(true);
		stick.OnPointerDown(Pointer(0, 0));
		stick.OnBeginDrag(Pointer(0, 0));
		stick.OnDrag(Pointer(0, 50));

		// A 50-unit drag reads as a full 1 on Value at once. SmoothedValue starts at 0 and after a
		// second of frames matches 1 to two decimals.
		Assert.Equal(1f, stick.Value.x);
		Assert.Equal(0f, stick.SmoothedValue.x);
		Engine.RunFor(1f);
		Assert.Equal(1f, stick.SmoothedValue.x, 2);
	}

	[Fact]
	public void AReleasedLongPressFreesTheStickForTheNextFinger()
	{
		var stick = Create(false);
		int taps = 0;
		stick.OnTap += () => taps++;
		stick.OnPointerDown(Pointer(0, 0));
		// A press held for a second is a long press, not a tap. Pointer 1's quick press must then
		// count as the one tap, so pointer 0's release freed the stick.
		Engine.RunFor(1f);
		stick.OnPointerUp(Pointer(0, 0));

		stick.OnPointerDown(Pointer(1, 0));
		stick.OnPointerUp(Pointer(1, 0));

		Assert.Equal(1, taps);
	}
}
