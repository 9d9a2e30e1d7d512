/*
 * Checks each component by wiring it to a Recorder, which logs T for a Trigger and U for an
 * Untrigger, then comparing that log after stepping frames. Button tests start with Started. They
 * either walk the player over the button with ClickAt or trigger it directly with the player
 * object. A delay of 0.5 s is 15 frames.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Buttons, TriggeredObject, trigger sources.
public class TriggerTests : World
{
	static GameObject PlayerObject => Player.GetPlayer().gameObject;

	[Fact]
	public void SteppingOnAButtonPressesItOnce()
	{
		Started();
		var (button, target) = Button(At(1, 0));
		Recorder animation = MakeRecorder("Animation");
		button.buttonAnimation = animation.gameObject;
		Host.Frame();
		// The player crosses the button on the way to the clicked place. The target and the
		// animation each get one T, and a pooled source plays ButtonPress. Crossing the button
		// again on the way back adds nothing.
		ClickAt(At(2, 0).GetPosition());
		Host.Frames(10);
		Assert.Equal(new[] { "T" }, target.calls);
		Assert.Equal(new[] { "T" }, animation.calls);
		AudioSource press = Opening.pool.GetComponentsInChildren<AudioSource>(true)[0];
		Assert.Equal("ButtonPress", press.clip.name);
		Host.Frames(20);
		ClickAt(At(0, 0).GetPosition());
		Host.Frames(30);
		Assert.Equal(new[] { "T" }, target.calls);
	}

	[Fact]
	public void MultipleButtonFiresEachTimeAndUntriggersOnLeaving()
	{
		Started();
		var (button, target) = Button(At(1, 0));
		button.triggersMultiple = button.untrigger = true;
		Host.Frame();
		Triggerable node = At(1, 0);
		// With triggersMultiple and untrigger set, each press and each leaving is passed on,
		// giving T U T.
		node.Trigger(PlayerObject);
		node.Untrigger(PlayerObject);
		node.Trigger(PlayerObject);
		Assert.Equal(new[] { "T", "U", "T" }, target.calls);
	}

	[Fact]
	public void DelayedButtonFiresWhenItsTimeRunsOut()
	{
		Started();
		var (button, target) = Button(At(1, 0));
		button.delay = 0.5f;
		Host.Frame();
		((Triggerable)At(1, 0)).Trigger(PlayerObject);
		// A 0.5 s delay is 15 frames, so there is nothing at 14 frames and one T by 16.
		Host.Frames(14);
		Assert.Empty(target.calls);
		Host.Frames(2);
		Assert.Equal(new[] { "T" }, target.calls);
	}

	[Fact]
	public void RepeatingButtonRepeatsUntilPressedAgain()
	{
		Started();
		var (button, target) = Button(At(1, 0));
		button.repeatTimer = 0.5f;
		button.triggersMultiple = true;
		Host.Frame();
		Triggerable node = At(1, 0);
		node.Trigger(PlayerObject);
		Assert.Single(target.calls);
		// The first press fires at once, and the repeat timer fires again at 15 and 30 frames,
		// three calls by 33. The second press stops the repeat without firing.
		Host.Frames(33);
		Assert.Equal(3, target.calls.Count);
		node.Trigger(PlayerObject);
		Host.Frames(60);
		Assert.Equal(3, target.calls.Count);
	}

	[Fact]
	public void LevelEndButtonReactsToThePlayerOnly()
	{
		Started();
		var (button, target) = Button(At(1, 0));
		button.triggerLevelEnd = true;
		Host.Frame();
		((Triggerable)At(1, 0)).Trigger(Make("Rock"));
		// An object other than the player neither ends the level nor fires. The player disables
		// input and fires once.
		Assert.False(GameController.GetInputDisabled());
		Assert.Empty(target.calls);
		((Triggerable)At(1, 0)).Trigger(PlayerObject);
		Assert.True(GameController.GetInputDisabled());
		Assert.Single(target.calls);
	}

	[Fact]
	public void ButtonPausesThePlayerAndDisablesMonoliths()
	{
		Started();
		var (button, target) = Button(At(1, 0));
		button.playerPauseTime = 0.5f;
		button.disablePortalMonoliths = true;
		Host.Frame();
		((Triggerable)At(1, 0)).Trigger(PlayerObject);
		// Monoliths are disabled for a single frame. The player is disabled for the 0.5 s pause,
		// which is over after 16 frames.
		Assert.True(GameController.GetPlayerDisabled() && GameController.GetMonolithsDisabled());
		Host.Frame();
		Assert.False(GameController.GetMonolithsDisabled());
		Host.Frames(15);
		Assert.False(GameController.GetPlayerDisabled());
	}

	[Fact]
	public void ComeFromTriggersPickByThePlayersPreviousNode()
	{
		Started();
		var (fromLeft, left) = Button(At(0, 1));
		var (fromBelow, below) = Button(At(2, 0));
		// comeFromNodes and comeFromTriggers pair by index. The player reaches the last place
		// through the second listed node, so only the second trigger, whose recorder is below,
		// fires. Clearing the two buttons' own triggers stops them from firing just by being
		// crossed.
		At(1, 1).comeFromNodes = new[] { At(0, 1), At(1, 0) };
		At(1, 1).comeFromTriggers = new[] { fromLeft, fromBelow };
		At(0, 1).trigger = At(2, 0).trigger = null;
		Host.Frame();
		ClickAt(At(1, 0).GetPosition());
		Host.Frames(15);
		ClickAt(At(1, 1).GetPosition());
		Host.Frames(15);
		Assert.Empty(left.calls);
		Assert.Equal(new[] { "T" }, below.calls);
	}

	static TriggeredObject MakeTriggered(TriggeredObject.triggerBehavior behavior, GameObject go = null)
	{
		// Uses the given GameObject or makes a new one. The caller activates it after setting any
		// further fields.
		go ??= Make("Triggered");
		TriggeredObject t = go.AddComponent<TriggeredObject>();
		t.behavior = behavior;
		return t;
	}

	[Fact]
	public void TriggeredObjectTogglesItselfAndStepsItsChildren()
	{
		TriggeredObject toggle = MakeTriggered(TriggeredObject.triggerBehavior.ToggleEnabled);
		TriggeredObject steps = MakeTriggered(TriggeredObject.triggerBehavior.ToggleChild);
		GameObject[] children = { Make("A", steps.transform), Make("B", steps.transform) };
		children[1].SetActive(false);
		toggle.gameObject.SetActive(true);
		steps.gameObject.SetActive(true);
		Host.Frame();

		((Triggerable)toggle).Trigger(null);
		// ToggleEnabled deactivates its own object on Trigger and reactivates it on Untrigger.
		Assert.False(toggle.gameObject.activeSelf);
		((Triggerable)toggle).Untrigger(null);
		Assert.True(toggle.gameObject.activeSelf);

		((Triggerable)steps).Trigger(null);
		// ToggleChild moves the single active child on to the next one and wraps: (A on, B off)
		// becomes (off, on) and then (on, off).
		Assert.Equal((false, true), (children[0].activeSelf, children[1].activeSelf));
		((Triggerable)steps).Trigger(null);
		Assert.Equal((true, false), (children[0].activeSelf, children[1].activeSelf));
		// Without looping the last child stays on.
		steps.loopChildren = false;
		((Triggerable)steps).Trigger(null);
		((Triggerable)steps).Trigger(null);
		Assert.Equal((false, true), (children[0].activeSelf, children[1].activeSelf));
	}

	[Fact]
	public void TriggeredObjectEasesItsBlendShapeOverTheTransition()
	{
		TriggeredObject blend = MakeTriggered(TriggeredObject.triggerBehavior.BlendShape);
		SkinnedMeshRenderer mesh = Make("Mesh", blend.transform).AddComponent<SkinnedMeshRenderer>();
		blend.gameObject.SetActive(true);
		Host.Frame();
		((Triggerable)blend).Trigger(null);
		Host.Frames(15);
		// The first blend shape weight rises from 0 to 100 over 30 frames, reaching 50 at 15.
		// Untrigger eases it back to 0 over another 30.
		Assert.Equal(50f, mesh.GetBlendShapeWeight(0), 3);
		Host.Frames(15);
		Assert.Equal(100f, mesh.GetBlendShapeWeight(0), 3);
		((Triggerable)blend).Untrigger(null);
		Host.Frames(30);
		Assert.Equal(0f, mesh.GetBlendShapeWeight(0), 3);
	}

	[Fact]
	public void TriggeredObjectPlaysAnimationSoundAndMusicLayers()
	{
		Level2();
		TriggeredObject anim = MakeTriggered(TriggeredObject.triggerBehavior.Animation);
		Animator animator = Make("Model", anim.transform).AddComponent<Animator>();
		anim.animationName = "Open";
		TriggeredObject sound = MakeTriggered(TriggeredObject.triggerBehavior.PlaySound);
		sound.soundName = "ButtonPress";
		TriggeredObject progress = MakeTriggered(TriggeredObject.triggerBehavior.LevelProgress);
		// One additional track and one layer source give LevelProgress a single layer to unlock.
		// unlockedNum goes to 1 on Trigger and back to 0 on Untrigger.
		MusicManager._instance.additionalTracks = new[] { new MusicManager.MusicTrack() };
		Set(MusicManager._instance, "audioSources", new[] { Make("Layer").AddComponent<AudioSource>() });
		foreach (TriggeredObject t in new[] { anim, sound, progress }) {
			t.gameObject.SetActive(true);
			((Triggerable)t).Trigger(null);
		}
		Assert.Equal("Open", animator.playedState);
		Assert.Contains(Opening.pool.GetComponentsInChildren<AudioSource>(true), s => s.isPlaying && s.clip.name == "ButtonPress");
		Assert.Equal(1, MusicManager._instance.unlockedNum);
		((Triggerable)progress).Untrigger(null);
		Assert.Equal(0, MusicManager._instance.unlockedNum);
	}

	[Fact]
	public void TriggeredObjectPassesTriggersToChildrenAndOthers()
	{
		TriggeredObject parent = MakeTriggered(TriggeredObject.triggerBehavior.TriggerChildren);
		Recorder child = MakeRecorder("Child", parent.transform);
		TriggeredObject relay = MakeTriggered(TriggeredObject.triggerBehavior.TriggerOthers);
		Recorder other = MakeRecorder("Other");
		relay.objectsToTrigger = new[] { other.gameObject };
		parent.gameObject.SetActive(true);
		relay.gameObject.SetActive(true);
		foreach (Triggerable t in new Triggerable[] { parent, relay }) {
			// Each Trigger and Untrigger is passed on in order: to the child for TriggerChildren,
			// and to objectsToTrigger for TriggerOthers.
			t.Trigger(null);
			t.Untrigger(null);
		}
		Assert.Equal(new[] { "T", "U" }, child.calls);
		Assert.Equal(new[] { "T", "U" }, other.calls);
	}

	/// <summary>A relay to a Recorder with one field set, sent T (trigger), U (untrigger) and w (half a second).</summary>
	[Theory]
	[InlineData("modularity", 2, "TTTT", "TT")]
	[InlineData("triggersMultiple", false, "TUT", "TU")]
	[InlineData("untriggers", false, "TUT", "TT")]
	[InlineData("onlyTriggerWhenActive", true, "TUT", "")]
	[InlineData("delay", 0.5f, "TwUw", "TU")]
	[InlineData("delayOnUntrigger", false, "UT", "UT")]
	public void TriggeredObjectRelaysByItsRules(string field, object value, string sends, string received)
	{
		// modularity 2 passes every second one of four triggers. triggersMultiple false drops the
		// repeated T, and untriggers false drops the U. An inactive relay passes nothing. A 0.5 s
		// delay holds each message for its 16-frame wait. With delayOnUntrigger false the U goes
		// out at once and the delayed T follows.
		TriggeredObject relay = MakeTriggered(TriggeredObject.triggerBehavior.TriggerOthers);
		Recorder target = MakeRecorder();
		relay.objectsToTrigger = new[] { target.gameObject };
		var f = typeof(TriggeredObject).GetField(field);
		// ChangeType converts the boxed InlineData value, such as the int 2 or a bool, to the
		// field's own type before reflection sets it.
		f.SetValue(relay, System.Convert.ChangeType(value, f.FieldType));
		// delayOnUntrigger only matters when there is a delay, so this row also sets one.
		if (field == "delayOnUntrigger") relay.delay = 0.5f;
		relay.gameObject.SetActive(true);
		if (field == "onlyTriggerWhenActive") relay.gameObject.SetActive(false);
		Triggerable t = relay;
		foreach (char c in sends) {
			if (c == 'T') t.Trigger(null);
			if (c == 'U') t.Untrigger(null);
			if (c == 'w') Host.Frames(16);
		}
		// A final 16 frames let any delayed message arrive before the log is compared.
		Host.Frames(16);
		Assert.Equal(received, string.Concat(target.calls));
	}

	[Theory]
	[InlineData(false, "TU")]
	[InlineData(true, "UT")]
	public void TriggerOnAwakeFollowsEnablingAndDisabling(bool invert, string received)
	{
		Recorder target = MakeRecorder();
		GameObject go = Make("Source");
		TriggerOnAwake source = go.AddComponent<TriggerOnAwake>();
		source.triggeredObjects = new[] { target.gameObject };
		source.invert = invert;
		go.SetActive(true);
		// Enabling sends T and disabling sends U; invert swaps them.
		Host.Frames(3);
		go.SetActive(false);
		Assert.Equal(received, string.Concat(target.calls));
	}

	[Fact]
	public void TriggerOnOccupyFiresWhenItsOccupierComesAndGoes()
	{
		Node[] row = Grid(new Vector3(0, 0, 0));
		Recorder target = MakeRecorder();
		GameObject rock = Make("Rock");
		TriggerOnOccupy source = Make("Source").AddComponent<TriggerOnOccupy>();
		(source.node, source.occupier, source.triggeredObjects) = (row[0], rock, new[] { target.gameObject });
		// The node starts held by another object, which fires nothing. The chosen occupier
		// arriving gives T, and emptying the node gives U.
		row[0].SetOccupiedBy(Make("Other"));
		source.gameObject.SetActive(true);
		Host.Frames(2);
		row[0].SetOccupiedBy(rock);
		Host.Frames(3);
		row[0].SetOccupiedBy(null);
		Host.Frames(3);
		Assert.Equal("TU", string.Concat(target.calls));
	}

	[Fact]
	public void TriggerOnPathCompleteFiresWhenThePathAppearsAndIsLost()
	{
		Node[] row = Grid(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0));
		Recorder target = MakeRecorder();
		TriggerOnPathComplete source = Make("Source").AddComponent<TriggerOnPathComplete>();
		(source.firstNode, source.secondNode, source.triggeredObjects) = (row[0], row[2], new[] { target.gameObject });
		source.gameObject.SetActive(true);
		Host.Frames(3);
		// The path from the first node to the third exists at start, giving T. Disabling the
		// middle node breaks it, giving U.
		row[1].gameObject.SetActive(false);
		Host.Frames(3);
		Assert.Equal("TU", string.Concat(target.calls));
	}

	[Theory]
	[InlineData(true, 3)]
	[InlineData(false, 2)]
	public void TriggerOnPositionFiresOnArrivingAndLeaving(bool useLocal, float place)
	{
		Recorder target = MakeRecorder();
		GameObject go = Make("Mover", null, new Vector3(1, 0, 0));
		TriggerOnPosition source = go.AddComponent<TriggerOnPosition>();
		source.useLocal = useLocal;
		source.relativePositions.Add(new Vector3(place, 0, 0));
		source.objectsToTrigger = new[] { target.gameObject };
		go.SetActive(true);
		Host.Frames(2);
		go.transform.position = new Vector3(2, 0, 0);
		Host.Frames(2);
		go.transform.position = new Vector3(3, 0, 0);
		Host.Frames(2);
		go.transform.position = new Vector3(1, 0, 0);
		Host.Frame();
		// Both rows, local place 3 and world place 2, expect the same four messages for the same
		// moves.
		Assert.Equal("UTUT", string.Concat(target.calls));
	}

	[Fact]
	public void TriggerOnShadowTriggersOnEachChange()
	{
		Recorder target = MakeRecorder();
		Light light = Make("Light", null, new Vector3(0, 1, 0)).AddComponent<Light>();
		light.gameObject.SetActive(true);
		TriggerOnShadow source = Make("Source").AddComponent<TriggerOnShadow>();
		(source.lights, source.toTrigger) = (new[] { light.gameObject }, new[] { target.gameObject });
		source.gameObject.SetActive(true);
		Host.Frames(3);
		light.enabled = false;
		Host.Frames(3);
		light.enabled = true;
		Host.Frames(3);
		// Turning the light off and then on again makes two changes, and each gives a T.
		Assert.Equal("TT", string.Concat(target.calls));
	}
}
