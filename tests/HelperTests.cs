/*
 * Checks the small helper scripts, each in a fresh world that W builds with scenes A and B, using
 * the test's lambda as the scene builder. The constructor already builds and awakens scene A, so
 * objects and the private fields set by name are in place before any frame runs. Start and the
 * first events wait for World.Step. Tests then call methods inside Run and assert on components,
 * on what UnityEvent listeners collect, or on the world's log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class HelperTests
{
	/// <summary>
	/// The world is named w, so its logged lines begin with [w].
	/// </summary>
	static World W(Action<string> build) { return new World("w", new[] { "A", "B" }, build); }

	[Fact]
	public void LogicAutoBranchAndRelayFire()
	{
		// Worlds are kept in a static list, so each test first drops those left by earlier tests.
		World.Clear();
		string got = "";
		LogicAuto a = null;
		LogicBranch b = null;
		Logic_Relay r = null;
		var w = W(s =>
		{
			a = new GameObject("a").AddComponent<LogicAuto>();
			b = new GameObject("b").AddComponent<LogicBranch>();
			r = new GameObject("r").AddComponent<Logic_Relay>();
		});
		// Each tuple names an object, one of its UnityEvent fields and the letter that event
		// appends, so got spells out the firing order.
		foreach (var (o, e, c) in new (Object, string, string)[] { (a, "OnMapSpawn", "S"), (a, "OnLevelStart", "L"),
			(b, "OnTrue", "T"), (b, "OnFalse", "F"), (r, "OnSpawn", "s"), (r, "OnTrigger", "t") })
			o.Get<UnityEvent>(e).AddListener(() => got += c);
		r.Get<UnityEventGameObject>("OnTriggerGameObject").AddListener(o => got += o.name);
		Assert.Equal("", got);
		World.Step(2);
		// Only the spawn events fire by themselves, at Start: the LogicAuto's S, then the relay's
		// s, in creation order.
		Assert.Equal("Ss", got);
		w.Run(() => { a.levelStart(); b.toggleTest(); b.toggleTest(); b.setValue(true); b.test(); b.setValue(false); b.test(); r.Trigger(); r.Trigger(b.gameObject); });
		// levelStart gives L; the two toggleTest calls give T then F; setValue(true) with test
		// gives T, and setValue(false) with test gives F; Trigger() gives t; Trigger with b's
		// object gives only b, the object's name.
		Assert.Equal("SsLTFTFtb", got);
	}

	[Fact]
	public void SceneChangeFiresAsTransitionerLoadsAndReplays()
	{
		World.Clear();
		var got = new List<string>();
		var w = W(s =>
		{
			got.Add(s);
			new GameObject("lt").AddComponent<LevelTransitioner>();
			if (s != "A") return;
			var c = new GameObject("c").AddComponent<LogicSceneChange>().Set("sceneFrom", "A").Set("sceneTo", "B");
			// c exists only in scene A but is kept across loads, so it hears both the move to B
			// and the replay.
			Object.DontDestroyOnLoad(c);
			c.Get<UnityEventString>("OnSceneChangedFrom").AddListener(n => got.Add("from " + n));
			c.Get<UnityEventString>("OnSceneChangedTo").AddListener(n => got.Add("to " + n));
		});
		World.Step();
		w.Run(() => Game.Find<LevelTransitioner>("lt").TransitionLevel("B"));
		World.Step();
		w.Run(() => Game.Find<LevelTransitioner>("lt").ReplayLevel());
		World.Step();
		// Moving from A to B logs B, from A and to B; replaying B logs B and only to B, because
		// the scene left was B, not A.
		Assert.Equal(new[] { "A", "B", "from A", "to B", "B", "to B" }, got);
		Assert.Equal("B", w.Run(() => SceneManager.GetActiveScene().name));
	}

	[Fact]
	public void LogicStaysQuietOffItsPath()
	{
		World.Clear();
		var got = new List<object>();
		Logic_Relay r = null;
		var w = W(s =>
		{
			r = new GameObject("r").AddComponent<Logic_Relay>();
			// Disabled before its first frame, the relay may fire neither OnSpawn nor its
			// triggers.
			r.enabled = false;
			foreach (string e in new[] { "OnSpawn", "OnTrigger" }) r.Get<UnityEvent>(e).AddListener(() => got.Add(e));
			r.Get<UnityEventGameObject>("OnTriggerGameObject").AddListener(got.Add);
			// c waits for a move from B to B, which never happens: A to C fails and the last load
			// goes from A to A.
			var c = new GameObject("c").AddComponent<LogicSceneChange>().Set("sceneFrom", "B").Set("sceneTo", "B");
			Object.DontDestroyOnLoad(c);
			foreach (string e in new[] { "OnSceneChangedFrom", "OnSceneChangedTo" }) c.Get<UnityEventString>(e).AddListener(got.Add);
			new GameObject("lt").AddComponent<LevelTransitioner>();
		});
		World.Step(2);
		w.Run(() => { r.Trigger(); r.Trigger(r.gameObject); Game.Find<LevelTransitioner>("lt").TransitionLevel("C"); });
		World.Step();
		// C is not in the build list, so the load is refused with an error that names it.
		Assert.Contains(w.log, l => l.StartsWith("[w] Error: ") && l.Contains("'C'"));
		Assert.True(r != null);
		w.Run(() => SceneManager.LoadScene("A"));
		World.Step();
		Assert.Empty(got);
	}

	[Fact]
	public void TextHelperWritesPrefixValuePostfix()
	{
		World.Clear();
		Text t = null;
		Text_Helper h = null;
		var w = W(s => h = (t = new GameObject("t").AddComponent<Text>()).gameObject.AddComponent<Text_Helper>()
			.Set("textSegment", t).Set("prefix", "HP: ").Set("postfix", " pts"));
		w.Run(() => h.setString(42));
		Assert.Equal("HP: 42 pts", t.text);
		w.Run(() => h.setString(2.5f));
		Assert.Equal("HP: 2.5 pts", t.text);
	}

	[Fact]
	public void ScalerSetsAndMultipliesFreeAxes()
	{
		World.Clear();
		Scaler f = null, l = null;
		var w = W(s =>
		{
			f = new GameObject("f").AddComponent<Scaler>();
			l = new GameObject("l").AddComponent<Scaler>().Set("lockY", true);
			f.transform.localScale = l.transform.localScale = new Vector3(2, 3, 4);
		});
		w.Run(() => { f.scaleSize(0.5f); f.scaleSize(0.5f); l.setSize(0.3f); });
		// Two scaleSize(0.5) calls multiply x and y by 0.25, turning (2, 3, 4) into (0.5, 0.75,
		// 4); with lockY, setSize(0.3) changes only x.
		Assert.True(f.transform.localScale == new Vector3(0.5f, 0.75f, 4) && l.transform.localScale == new Vector3(0.3f, 3, 4));
		w.Run(() => { f.setSize(0.3f); l.scaleSize(2); });
		Assert.True(f.transform.localScale == new Vector3(0.3f, 0.3f, 4) && l.transform.localScale == new Vector3(0.6f, 3, 4));
	}

	[Fact]
	public void HealthBarFollowsRatioAndFadesOutsideRange()
	{
		World.Clear();
		Image bar = null;
		HealthBarUI ui = null;
		var w = W(s =>
		{
			bar = new GameObject("bar").AddComponent<Image>();
			ui = new GameObject("hb", typeof(CanvasGroup)).AddComponent<HealthBarUI>().Set("bar", bar).Set("fadeCanvasGroup", true)
				.Set("stayOnThredholdLeft", 0.5f).Set("fadeDelay", 0.1f).Set("fadeSpeed", 10f);
		});
		CanvasGroup g = ui.GetComponent<CanvasGroup>();
		World.Step();
		Assert.True(bar.transform.localScale == Vector3.one && bar.color == Color.green);
		w.Run(() => ui.SetRatio(0.25f));
		World.Step(3);
		// At ratio 0.25 the scale x is 0.25 and the colour is (0.75, 0.25, 0): red is 1 - ratio
		// and green is the ratio.
		Assert.True(bar.transform.localScale == new Vector3(0.25f, 1, 1) && bar.color == new Color(0.75f, 0.25f, 0));
		Assert.Equal(1f, g.alpha);
		World.Step(20);
		// 0.25 lies below the stay-on bound 0.5, so after the 0.1 delay the group fades to alpha
		// 0.
		Assert.Equal(0f, g.alpha);
		w.Run(() => ui.SetRatio(0.8f));
		// 0.8 lies inside the stay-on range, so alpha returns to 1 at once, before any frame is
		// stepped.
		Assert.Equal(1f, g.alpha);
		World.Step(30);
		Assert.Equal(1f, g.alpha);
	}

	[Fact]
	public void FixLayoutTogglesGroupUntilTimeIsUp()
	{
		World.Clear();
		FixLayoutOnEnabled fix = null;
		var w = W(s => fix = new GameObject("p", typeof(VerticalLayoutGroup)).AddComponent<FixLayoutOnEnabled>());
		VerticalLayoutGroup v = fix.GetComponent<VerticalLayoutGroup>();
		World.Step(3);
		Assert.True(v.enabled);
		w.Run(() => fix.forceUpdate(0.1f));
		var seen = new List<bool>();
		for (int i = 0; i < 10; i++) { World.Step(); seen.Add(v.enabled); }
		// forceUpdate(0.1) flips the group off and on each frame at first; from the eighth frame
		// on it stays enabled.
		Assert.Equal(new[] { false, true, false, true }, seen.Take(4));
		Assert.Equal(new[] { true }, seen.Skip(7).Distinct());
	}

	[Fact]
	public void AttachmentUIKeepsOverParentAndDestroyOnParentNull()
	{
		World.Clear();
		Transform p = null, keepZ = null, freeZ = null;
		var w = W(s =>
		{
			new GameObject("cam", typeof(Camera)).transform.position = new Vector3(0, 0, -10);
			p = new GameObject("p").transform;
			p.position = new Vector3(3, 2, 0);
			keepZ = new GameObject("k", typeof(RectTransform)).AddComponent<Attachmentment_UI>().Set("parent", p).transform;
			freeZ = new GameObject("f", typeof(RectTransform)).AddComponent<Attachmentment_UI>().Set("parent", p).Set("fixZ", false)
				.Set("DestroyOnParentNull", true).transform;
			keepZ.position = new Vector3(0, 0, 7);
		});
		World.Step();
		// The parent at (3, 2, 0) maps to (580, 420). keepZ holds its own z of 7, while freeZ
		// takes the parent's depth of 10 in front of the camera at z = -10.
		Assert.True(keepZ.position == new Vector3(580, 420, 7) && freeZ.position == new Vector3(580, 420, 10));
		p.position = new Vector3(-1, 0, 0);
		World.Step();
		// Moving the parent 4 left and 2 down moves the point 240 and 120 pixels, which is 60 per
		// unit.
		Assert.True(keepZ.position == new Vector3(340, 300, 7));
		w.Run(() => Object.Destroy(p.gameObject));
		World.Step(3);
		Assert.True(freeZ == null && keepZ != null);
	}

	[Fact]
	public void AttachmentmentFollowsParentInWorld()
	{
		World.Clear();
		Transform p = null, flat = null, turn = null;
		var w = W(s =>
		{
			p = new GameObject("p").transform;
			p.SetPositionAndRotation(new Vector3(1, 2, 3), Quaternion.Euler(0, 0, 30));
			flat = new GameObject("f").AddComponent<Attachmentment>().Set("parent", p).Set("DestroyOnParentNull", true).transform;
			flat.position = new Vector3(0, 0, -10);
			turn = new GameObject("t").AddComponent<Attachmentment>().Set("parent", p).Set("fixZ", false).Set("followRotation", true).transform;
		});
		World.Step();
		// flat copies only x and y, keeping z = -10 and no rotation; turn, with fixZ off and
		// followRotation on, copies the full position and the rotation.
		Assert.True(flat.position == new Vector3(1, 2, -10) && flat.rotation == Quaternion.identity);
		Assert.True(turn.position == new Vector3(1, 2, 3) && turn.rotation == p.rotation);
		w.Run(() => Object.Destroy(p.gameObject));
		World.Step(3);
		Assert.True(flat == null && turn != null);
	}

	[Fact]
	public void HealthBarWarnsOnInvalidStayOnRange()
	{
		World.Clear();
		var w = W(s => new GameObject("hb").AddComponent<HealthBarUI>().Set("bar", new GameObject("bar").AddComponent<Image>())
			.Set("stayOnThredholdLeft", 0.8f).Set("stayOnThredholdRight", 0.2f));
		World.Step();
		Assert.Contains("[w] Warning: HealthBar stayon thredhold bound invalid", w.log);
	}

	[Fact]
	public void DebugDrawDrawsCastEllipseAndArrow()
	{
		World.Clear();
		var w = W(s => { });
		var l = w.lines;
		w.Run(() => DebugDraw.DrawEllipse(new Vector3(1, 1, 0), 2, Color.red));
		Assert.Equal(32, l.Count);
		// The ellipse has 32 segments, starting at the top, (1, 1) plus radius 2 up; the last
		// segment closes the loop.
		Assert.True(l[0].start == new Vector3(1, 3, 0) && l[31].end == l[0].start);
		l.Clear();
		w.Run(() => DebugDraw.DrawCircleCast(Vector2.zero, 1, Vector2.right, 4, Color.blue));
		Assert.Equal(66, l.Count);
		// After the first 64 lines, the last two join the top and bottom of the start circle to
		// the same points moved 4 along +x.
		Assert.True(l[64].start == Vector3.up && l[64].end == new Vector3(4, 1, 0) && l[65].start == Vector3.down && l[65].end == new Vector3(4, -1, 0));
		l.Clear();
		w.Run(() => DebugDraw.DrawArrow(Vector2.zero, new Vector2(2, 0), 45, 1, Color.white));
		float d = Mathf.Sqrt(0.5f);
		// Each head line runs back from the tip (2, 0) at 45 degrees with length 1, so it ends
		// sqrt(0.5) back and sqrt(0.5) to the side.
		Assert.True(l[0].end == new Vector3(2, 0, 0) && l[1].end == new Vector3(2 - d, -d, 0) && l[2].end == new Vector3(2 - d, d, 0));
	}

	[Fact]
	public void DebugSetPlayerColorPaintsFirstThreePlayers()
	{
		World.Clear();
		var ps = new List<SpriteRenderer>();
		Action add = () => ps.Add(new GameObject("p", typeof(SpriteRenderer)).AddComponent<PlayerGame>()
			.Set("controller", new GameObject("c")).GetComponent<SpriteRenderer>());
		var w = W(s => { new GameObject("d").AddComponent<DebugSetPlayerColor>(); add(); add(); add(); });
		World.Step();
		Assert.Equal(new[] { Color.blue, Color.red, Color.green }, ps.Select(p => p.color));
		w.Run(() => { add(); ps.ForEach(p => p.color = Color.white); });
		World.Step();
		// After every sprite is set to white, one frame repaints the first three while the fourth
		// stays white.
		Assert.Equal(new[] { Color.blue, Color.red, Color.green, Color.white }, ps.Select(p => p.color));
	}

	[Fact]
	public void TestScriptLogsTestAwakeAtStart()
	{
		World.Clear();
		var w = W(s => new GameObject("t").AddComponent<TestScript>());
		Assert.Empty(w.log);
		World.Step(3);
		// Nothing is logged while the constructor runs Awake; the line comes only once frames run.
		Assert.Equal(new[] { "[w] test awake" }, w.log);
	}
}
