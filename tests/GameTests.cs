/*
 * These tests drive the whole game through Program and check it from outside. The constructor
 * sends console output to a buffer and calls Program.Build. Each test then feeds Program.Play
 * lines made of a number and optional inputs, such as P1Vertical=1 or Menu. Assertions read the
 * scene through FindObjectsOfType, public fields, the private trauma field of CameraShake and the
 * printed sound and log lines. xUnit creates a new GameTests for each test, so every test starts
 * from its own Build and an empty buffer.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;
using Object = UnityEngine.Object;

// One class: the stand-in engine's state is static, so its tests run one at a time.
public class GameTests
{
	/// <summary>
	/// Collects every sound and log line the stub prints. Tests clear it before a phase when only
	/// that phase's lines should match.
	/// </summary>
	private readonly StringWriter _output = new StringWriter();

	public GameTests()
	{
		// The output is redirected before Build so that lines printed while building also land in
		// this test's buffer.
		Console.SetOut(_output);
		Program.Build();
	}

	private static void Play(params string[] lines)
	{
		foreach(string line in lines)
			Program.Play(line);
	}

	/// <summary>
	/// Single throws unless exactly one active leader carries the name, such as P2 for number 2.
	/// </summary>
	private static Leader Player(int number) => Object.FindObjectsOfType<Leader>().Single(l => l.gameObject.name == "P" + number);
	/// <summary>
	/// The order follows the stub's object list, where later-made dominoes are appended later. The
	/// spacing and chain tests read consecutive entries as neighbours.
	/// </summary>
	private static Domino[] Trail(Leader leader) => Object.FindObjectsOfType<Domino>().Where(d => d.leader == leader).ToArray();
	private static bool OnScreen(UISlide slide) => slide.transform.localPosition.y < 270f;

	// The victim lays a trail and stops; the hitter walks round to its far end and into it.
	private static void Knockout(string victim = "P1", string hitter = "P2", string side = "-1")
	{
		// Each string is one Play line. The win-streak test passes side 1 with the roles swapped
		// so that P1 wins its fourth round.
		Play("3", "2 " + victim + "Vertical=1", "1", "0.5 " + hitter + "Vertical=-1", "2.45 " + hitter + "Horizontal=" + side, "0.9 " + hitter + "Vertical=1");
	}

	/// <summary>
	/// GetField returns null if the field is renamed or removed, and GetValue then throws
	/// NullReferenceException in every test that calls this.
	/// </summary>
	private static float Trauma() => (float)typeof(CameraShake).GetField("_trauma", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(CameraShake.instance);

	private static void PlayUntil(Func<bool> done)
	{
		// The loop stops after 200 frames even if done is still false, so the caller's assertions
		// are what catch a stalled case.
		for(int frame = 0; frame < 200 && !done(); frame++)
			Play("0.02");
	}

	[Fact]
	public void MatchStartsWithColouredPlayersOnTheCircleFacingTheCentre()
	{
		Play("0.04");
		Leader[] leaders = Object.FindObjectsOfType<Leader>();
		Assert.Equal(new[] { "P1", "P2" }, leaders.Select(l => l.gameObject.name));
		// Player 2 must stand within 0.05 of (5, 10, 0) with forward.x below -0.99, that is,
		// facing along -x.
		Assert.True((leaders[1].transform.position - new Vector3(5f, 10f, 0f)).magnitude < 0.05f && leaders[1].transform.forward.x < -0.99f);
		Color32 blue = leaders[1].details.players[1].color;
		Assert.All(new[] { leaders[1].GetComponentInChildren<Renderer>().sharedMaterial, leaders[1].trailFrontMaterial, leaders[1].trailBackMaterial }, m => Assert.Equal(blue, m.color));
		Assert.Equal(Program.music.masterVolume, Program.music.layers[0].volume);
	}

	[Fact]
	public void LandedPlayerWalksAndTurnsWithCappedAcceleration()
	{
		Play("3");
		// The buffer is cleared after landing, so the later Step sound can only come from walking.
		_output.GetStringBuilder().Clear();
		Leader p1 = Player(1);
		Play("0.02 P1Vertical=1");
		// One frame of input must add at least 0.1 of speed and at most maxAcceleration times
		// fixedDeltaTime (0.02).
		Assert.InRange(p1.GetComponent<Rigidbody>().velocity.magnitude, 0.1f, p1.maxAcceleration * Time.fixedDeltaTime);
		Play("1 P1Vertical=1");
		Assert.InRange(p1.transform.position.z, 2.5f, 4f);
		Assert.True(p1.transform.forward.z > 0.9f);
		Assert.True(p1.transform.Find("Visual").localPosition.y > 0f);
		Assert.Contains("sound Step", _output.ToString());
	}

	[Fact]
	public void WalkingPlayerLaysASpacedTrailOfAtMostMaxTrailCount()
	{
		Play("3", "2 P1Horizontal=1", "1");
		Leader p1 = Player(1);
		Domino[] trail = Trail(p1);
		Assert.Equal(7, trail.Length);
		for(int i = 1; i < trail.Length; i++)
			Assert.Equal(p1.spacing, (trail[i].transform.position - trail[i - 1].transform.position).magnitude, 0.05f);
		Assert.All(trail, d => Assert.True(d.transform.forward.x > 0.95f && d.transform.up.y > 0.99f));
		Assert.All(trail, d => Assert.True(d.face.sharedMaterial == p1.trailFrontMaterial && d.back.sharedMaterial == p1.trailBackMaterial));
		Play("4 P1Vertical=1");
		Assert.Equal(p1.maxTrailCount, Trail(p1).Length);
		// The stub's == treats a destroyed object as null, so this checks that the first-listed
		// domino was removed once the cap was reached.
		Assert.True(trail[0] == null);
	}

	[Fact]
	public void HitDominoFallsForwardAndTopplesTheNextInAChain()
	{
		Knockout();
		Domino[] trail = Trail(Player(1));
		int[] toppledAt = new int[trail.Length];
		for(int frame = 1; frame < 100; frame++)
		{
			Play("0.02");
			for(int i = 0; i < trail.Length; i++)
				toppledAt[i] = (toppledAt[i] == 0 && trail[i].hasToppled) ? frame : toppledAt[i];
		}
		Assert.All(toppledAt, frame => Assert.True(frame > 0));
		// Matching its sorted copy means the frames never decrease along the trail, so no domino
		// falls before the one ahead of it. Ties pass.
		Assert.Equal(toppledAt.OrderBy(f => f), toppledAt);
		Assert.All(trail, d => Assert.True(d.transform.up.z > 0.5f));
		Assert.Contains("sound Clack", _output.ToString());
	}

	[Fact]
	public void LeaderHitByItsToppledFrontDominoIsStunnedThenOutOrUp()
	{
		Knockout();
		Leader p1 = Player(1);
		PlayUntil(() => !p1.isPlaying);
		Assert.True(p1.transform.up.y < 0.8f);
		Assert.False(p1.transform.Find("Pusher").gameObject.activeSelf);
		Assert.Equal(1f, Trauma(), 0.05f);
		Assert.Contains("sound Death", _output.ToString());

		// Rebuilds for a second scenario. Every reference from the first run is stale and is
		// fetched again.
		Program.Build();
		Knockout();
		p1 = Player(1);
		GameObject pusher = p1.transform.Find("Pusher").gameObject;
		PlayUntil(() => !pusher.activeSelf);
		// Stands the leader upright and stops its spin by hand, so that it gets back up instead of
		// staying out.
		p1.transform.rotation = Quaternion.identity;
		p1.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		Play("1");
		Assert.True(p1.isPlaying && pusher.activeSelf);
		float x = p1.transform.position.x;
		Play("0.5 P1Horizontal=1");
		Assert.True(p1.transform.position.x > x + 1f);
		Assert.Contains("Player 1 recovered from stun!", _output.ToString());
	}

	[Fact]
	public void LastOneStandingIsShownAndZoomedToThenANewMatchStarts()
	{
		Knockout();
		Play("3");
		Leader p2 = Player(2);
		Assert.True(OnScreen(Program.winnerName) && OnScreen(Program.winMessage));
		Assert.Equal("Blue", Program.winnerName.image.sprite.name);
		Assert.Equal("Wins", Program.winMessage.image.sprite.name);
		Transform rig = Program.game.zoom.transform;
		float distance = (rig.position - p2.transform.position).magnitude;
		// Assert.Same compares references, so the zoom must target the winner's own transform.
		Assert.Same(p2.transform, Program.game.zoom.zoomTarget);
		Assert.True(distance < 10f);
		Assert.Equal(distance, rig.GetComponentInChildren<DepthOfField>().focalLength, 0.1f);

		float z = p2.transform.position.z;
		Play("3");
		Assert.True(p2.transform.position.z < z - 1f && !OnScreen(Program.winnerName));
		Play("3");
		// p2 == null relies on the stub's ==. The old leader was destroyed, and a new P2 stands at
		// x = 5.
		Assert.True(p2 == null && Player(2).transform.position.x == 5f);
		Assert.Empty(Object.FindObjectsOfType<Domino>());
		Assert.Equal(12f, rig.position.y, 0.1f);
	}

	[Fact]
	public void BriskActivityFadesMusicLayerOneInAndIdlenessOut()
	{
		AudioSource layer = Program.music.layers[1];
		Play("9");
		Assert.Equal(0f, layer.volume);
		// After nine idle seconds, 0.3 s of walking is not enough to raise layer 1, but a further
		// second is.
		Play("0.3 P1Vertical=1");
		Assert.Equal(0f, layer.volume);
		Play("1 P1Vertical=1");
		Assert.True(layer.volume > 0.3f);
		Play("9");
		Assert.Equal(0f, layer.volume);

		Program.Build();
		_output.GetStringBuilder().Clear();
		Play("0.02");
		// PlayScheduled prints the scheduled time minus dspTime. Clear does not reset dspTime, so
		// the printed two seconds is a relative offset.
		Assert.Contains("sound Music1 1.00 in 2.00s", _output.ToString());
	}

	[Fact]
	public void MenuPausesRaisesTheCurrentCountAndChangesIt()
	{
		MenuController menu = Program.menu;
		Play("1", "0.1 Menu");
		Button two = menu.playerCountButtons[0];
		Assert.True(menu.menuRoot.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Assert.Same(two.gameObject, EventSystem.current.currentSelectedGameObject);
		// The selected count button sits 20 above the local y of the button after it.
		Assert.Equal(menu.playerCountButtons[1].transform.localPosition.y + 20f, two.transform.localPosition.y);
		Assert.True((two.transform.position - menu.cursor.transform.position).magnitude < 0.01f);
		EventSystem.current.currentSelectedGameObject = null;
		Play("0.1", "0.1 Cancel");
		Assert.False(menu.menuRoot.activeSelf);
		Assert.Equal(1f, Time.timeScale);

		Leader p1 = Player(1);
		// Submit on the current count closes the menu and keeps the same leader alive, so the
		// match is not rebuilt.
		Play("0.1 Menu", "0.1 Submit");
		Assert.False(menu.menuRoot.activeSelf);
		Assert.True(p1 != null);
		Play("0.1 Menu", "0.1 Right", "0.1 Submit");
		Assert.False(menu.menuRoot.activeSelf);
		Assert.Equal(3, Object.FindObjectsOfType<Leader>().Length);

		bool quit = false;
		Application.quitting += () => quit = true;
		Play("0.1 Menu", "0.1 Right", "0.1 Right");
		// On the third option the cursor's x scale grows past 2, and Submit there raises
		// Application.quitting.
		Assert.True(menu.cursor.transform.localScale.x > 2f);
		Play("0.1 Submit");
		Assert.True(quit);
	}

	[Fact]
	public void ShakeDiesAwayAndTheMirrorFollowsTheMainCamera()
	{
		Play("1");
		Transform main = Camera.main.transform;
		Vector3 rest = main.localPosition;
		CameraShake.instance.Shake(1f);
		Play("0.02");
		Assert.True((main.localPosition - rest).magnitude > 1e-4f);
		Play("1");
		Assert.True((main.localPosition - rest).magnitude < 1e-6f);
		Transform mirror = Program.reflection.transform;
		Assert.True((mirror.position - Vector3.Scale(main.position, new Vector3(1f, -1f, 1f))).magnitude < 1e-4f);
		// The pitch is reflected as well as the height: an x angle of 30 on the main camera gives
		// 330 on the mirror.
		Assert.Equal(360f - main.eulerAngles.x, mirror.eulerAngles.x, 0.01f);
	}

	[Fact]
	public void WinStreakTurnsDominatingOnTheThirdWinAndResetsForAnotherWinner()
	{
		string[] messages = new string[4];
		for(int round = 0; round < 4; round++)
		{
			if(round < 3)
				Knockout();
			else
				Knockout("P2", "P1", "1");
			Play("1");
			messages[round] = Program.winMessage.image.sprite.name;
			Play("6");
		}
		// P1's third straight win shows Dominating. In the fourth round P2 wins, and its first win
		// shows Wins again.
		Assert.Equal(new[] { "Wins", "Wins", "Dominating", "Wins" }, messages);
	}

	[Fact]
	public void DrawDropsBothSlidesAndTheZoom()
	{
		Play("3");
		Program.game.ReportElimination(Player(2));
		Play("1");
		Assert.True(OnScreen(Program.winnerName));
		// With P2 already out, eliminating P1 as well leaves nobody standing.
		Program.game.ReportElimination(Player(1));
		Play("1");
		Assert.False(OnScreen(Program.winnerName) || OnScreen(Program.winMessage));
		Assert.Null(Program.game.zoom.zoomTarget);
	}

	[Fact]
	public void LeaderDoesNotToppleItsOwnDominoInItsFirstSecond()
	{
		Play("3", "0.5 P1Vertical=1");
		Leader p1 = Player(1);
		Domino front = Trail(p1).Single();
		p1.transform.position = front.transform.position;
		Play("0.1");
		Assert.False(front.hasToppled);
	}

	[Fact]
	public void TrembleRaisesTraumaToALevelWhileShakeAddsToIt()
	{
		Play("0.02");
		CameraShake shake = CameraShake.instance;
		shake.Shake(0.3f);
		shake.Shake(0.3f);
		// Shake adds to trauma: 0.3 + 0.3 = 0.6.
		Assert.Equal(0.6f, Trauma(), 0.001f);
		shake.Tremble(0.4f);
		// Tremble only raises trauma to its level, so 0.4 leaves 0.6 unchanged.
		Assert.Equal(0.6f, Trauma(), 0.001f);
		shake.Tremble(0.9f);
		Assert.Equal(0.9f, Trauma(), 0.001f);
		shake.Shake(0.5f);
		// Adding 0.5 to 0.9 would give 1.4, so trauma is capped at exactly 1.
		Assert.Equal(1f, Trauma());
	}

	[Fact]
	public void MaterialManagerKeepsOneColouredMaterialPerSourceAndColour()
	{
		Material source = new Material();
		Color32 red = new Color32(255, 0, 0, 255);
		Material redMaterial = MaterialManager.GetMaterialWithColour(source, red);
		Assert.Same(redMaterial, MaterialManager.GetMaterialWithColour(source, red));
		Assert.NotSame(source, redMaterial);
		Assert.Equal(red, redMaterial.color);
		// Changing either the colour or the source gives a different material, so the cache is
		// keyed on both.
		Assert.NotSame(redMaterial, MaterialManager.GetMaterialWithColour(source, new Color32(0, 0, 255, 255)));
		Assert.NotSame(redMaterial, MaterialManager.GetMaterialWithColour(new Material(), red));
	}

	[Fact]
	public void SlideDropEndsAnAnimation()
	{
		UISlide slide = Program.winMessage;
		Play("0.02");
		slide.Animate(2f);
		Play("1");
		Assert.True(OnScreen(slide));
		// The drop lands one second into a two-second Animate and has the slide off screen within
		// half a second.
		slide.Drop();
		Play("0.5");
		Assert.False(OnScreen(slide));
	}
}
