// The start: does the host's part. It builds what the scene, its prefabs and assets would hold (blank placeholder art),
// plays typed input through the stand-in engine's frames and prints what the screen shows.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityStandardAssets.ImageEffects;
using Object = UnityEngine.Object;

/// <summary>
/// Builds a playable scene in code and drives it from standard input. Build must run first, because
/// it fills the static fields that Play, Navigate and Describe read. It parks the domino and leader
/// templates under an inactive root and wires the camera rig, music layers, win slides, menu and
/// game manager together. Each input line then sets axes and pressed buttons, lets Navigate act on
/// the open menu once, and steps the engine for the given seconds. After each line Main prints
/// Describe's one-line summary, and reading stops at end of input or once Application.quitting has
/// set quit.
/// </summary>
public static class Program
{
	public static GameStateManager game;
	public static MusicController music;
	public static MenuController menu;
	public static UISlide winnerName;
	public static UISlide winMessage;
	public static Camera reflection;
	public static bool quit;

	public static void Main()
	{
		Build();
		// Setting quit here ends both this loop and the frame loop in Play, so the rest of the
		// current line's frames are skipped.
		Application.quitting += () => quit = true;
		string line;
		while(!quit && (line = Console.ReadLine()) != null)
		{
			Play(line);
			Console.WriteLine(Describe());
		}
	}

	private static T Add<T>(string name, Transform parent = null) where T : Component, new()
	{
		GameObject gameObject = new GameObject(name);
		gameObject.transform.parent = parent;
		return gameObject.AddComponent<T>();
	}

	/// <summary>
	/// The collider is centred height above the object's origin, so a domino's collider of radius
	/// 0.3 sits 1.5 up.
	/// </summary>
	private static T Body<T>(string name, Transform parent, float height, float radius) where T : MonoBehaviour, new()
	{
		T body = Add<T>(name, parent);
		body.gameObject.AddComponent<Rigidbody>();
		Collider collider = body.gameObject.AddComponent<Collider>();
		collider.center = Vector3.up * height;
		collider.radius = radius;
		return body;
	}

	private static SoundSet Sounds(string name, int count)
	{
		// Clip names count from 1: Sounds("Clack", 3) gives Clack1, Clack2 and Clack3, each 0.3
		// seconds long.
		return new SoundSet { name = name, clips = Enumerable.Range(1, count).Select(i => new AudioClip { name = name + i, length = 0.3f }).ToArray() };
	}

	private static PlayerDetails.PlayerSlot Slot(byte r, byte g, byte b, string name)
	{
		return new PlayerDetails.PlayerSlot { color = new Color32(r, g, b, 255), victoryText = new Sprite { name = name } };
	}

	private static UISlide Slide(string name, Transform canvas, float height)
	{
		UISlide slide = Add<UISlide>(name, canvas);
		slide.transform.localPosition = Vector3.up * height;
		slide.image = slide.gameObject.AddComponent<Image>();
		return slide;
	}

	private static Button MenuButton(string name, Transform root, float x, Action onClick)
	{
		Button button = Add<Button>(name, root);
		button.transform.localPosition = Vector3.right * x;
		button.onClick = onClick;
		return button;
	}

	public static void Build()
	{
		Engine.Clear();
		Transform prefabs = new GameObject("[Prefabs]").transform;
		prefabs.gameObject.SetActive(false);

		Domino domino = Body<Domino>("Domino", prefabs, 1.5f, 0.3f);
		domino.sounds = Sounds("Clack", 3);
		domino.face = Add<Renderer>("Face", domino.transform);
		domino.face.sharedMaterial = new Material { name = "DominoFace" };
		domino.back = Add<Renderer>("Back", domino.transform);
		domino.back.sharedMaterial = new Material { name = "DominoBack" };

		Leader leader = Body<Leader>("Leader", prefabs, 1f, 0.35f);
		leader.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		leader.gameObject.AddComponent<AudioSource>();
		leader.movementSpeed = 4f;
		leader.maxAcceleration = 30f;
		leader.maxTrailCount = 10;
		leader.details = new PlayerDetails
		{
			name = "PlayerDetails",
			players = new[] { Slot(230, 60, 60, "Red"), Slot(60, 90, 230, "Blue"), Slot(60, 200, 80, "Green"), Slot(240, 200, 40, "Yellow") },
			stepSounds = Sounds("Step", 4),
			deathSounds = Sounds("Death", 2),
			dominoPrefab = domino
		};
		Add<Renderer>("Visual", leader.transform).sharedMaterial = new Material { name = "Leader" };
		new GameObject("Pusher").transform.parent = leader.transform;

		VictorZoom zoom = Add<VictorZoom>("Camera Rig");
		zoom.transform.position = new Vector3(0f, 12f, -12f);
		// Looking along minus the position, which is (0, -12, 12), aims the rig at the origin from
		// 45 degrees above.
		zoom.transform.rotation = Quaternion.LookRotation(-zoom.transform.position);
		Camera main = Add<Camera>("Main Camera", zoom.transform);
		main.gameObject.tag = "MainCamera";
		main.gameObject.AddComponent<CameraShake>();
		main.gameObject.AddComponent<DepthOfField>();
		reflection = Add<Camera>("Reflection Camera");
		reflection.gameObject.AddComponent<ReflectionCamScript>();

		music = Add<MusicController>("Music");
		music.layers = new[] { Add<AudioSource>("Layer0", music.transform), Add<AudioSource>("Layer1", music.transform) };
		music.layers[0].clip = new AudioClip { name = "Music0", length = 32f };
		music.layers[1].clip = new AudioClip { name = "Music1", length = 32f };
		music.intros = new[] { new AudioClip { name = "Intro0", length = 2f }, new AudioClip { name = "Intro1", length = 2f } };
		music.masterVolume = 0.8f;

		Transform canvas = new GameObject("Canvas").transform;
		winMessage = Slide("WinMessage", canvas, 50f);
		winnerName = Slide("WinnerName", canvas, 150f);
		menu = Add<MenuController>("Menu", canvas);
		menu.menuRoot = new GameObject("MenuRoot");
		menu.menuRoot.transform.parent = canvas;
		// Each lambda captures its own n, so the buttons call ChangePlayerCount with 2, 3 and 4; n
		// * 150 - 450 places them at -150, 0 and 150, left of Quit at 300, matching Navigate's
		// index order.
		menu.playerCountButtons = new[] { 2, 3, 4 }.Select(n => MenuButton(n + " Players", menu.menuRoot.transform, n * 150f - 450f, () => menu.ChangePlayerCount(n))).ToArray();
		menu.quitButton = MenuButton("Quit", menu.menuRoot.transform, 300f, menu.Quit).gameObject;
		menu.cursor = Add<Image>("Cursor", menu.menuRoot.transform);
		Add<EventSystem>("EventSystem");

		game = Add<GameStateManager>("Game");
		game.rearCollider = Add<Collider>("Rear", game.transform);
		game.playerLeaderPrefab = leader;
		game.zoom = zoom;
		game.winnerName = winnerName;
		game.winMessage = winMessage;
		game.normalWin = new Sprite { name = "Wins" };
		game.dominatingWin = new Sprite { name = "Dominating" };
		game.music = music;
	}

	// "<seconds> [Axis=value ...] [Button ...]": axes are held that long, buttons pressed in the first frame.
	public static void Play(string line)
	{
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// A blank line leaves inputs as they were and plays no frames, and Main still prints the
		// summary.
		if(words.Length == 0)
			return;
		// Axes are replaced as a whole each line, so an axis left unnamed drops out; a repeated
		// name or a value that isn't a number throws and ends the program.
		Input.axes = words.Skip(1).Where(w => w.Contains('=')).ToDictionary(w => w.Split('=')[0], w => float.Parse(w.Split('=')[1]));
		// Buttons are added to the pressed set rather than replacing it.
		Input.buttonsDown.UnionWith(words.Skip(1).Where(w => !w.Contains('=')));
		// Navigate runs once, before any frame of this line, and only while the menu is open.
		if(menu.menuRoot.activeSelf)
			Navigate();
		// The duration is rounded to whole fixed steps: with a step of 0.02, "1" plays 50 frames,
		// while "0.005" plays none, as does a negative time.
		for(int frames = (int)Math.Round(float.Parse(words[0]) / Time.fixedDeltaTime); frames > 0 && !quit; frames--)
			Engine.Frame();
	}

	// The event system's part: Left and Right move the selection, Submit clicks it.
	private static void Navigate()
	{
		Button[] buttons = menu.playerCountButtons.Append(menu.quitButton.GetComponent<Button>()).ToArray();
		// With nothing selected, or a selection outside these buttons, the index is -1 and the
		// keys do nothing.
		int selected = Array.FindIndex(buttons, b => b.gameObject == EventSystem.current?.currentSelectedGameObject);
		if(selected < 0)
			return;
		if(Input.GetButtonDown("Left") || Input.GetButtonDown("Right"))
			buttons[Math.Clamp(selected + (Input.GetButtonDown("Left") ? -1 : 1), 0, buttons.Length - 1)].Select();
		if(Input.GetButtonDown("Submit"))
			buttons[selected].onClick();
	}

	public static string Describe()
	{
		string text = $"{Time.time:0.00}s";
		Domino[] dominoes = Object.FindObjectsOfType<Domino>();
		foreach(Leader leader in Object.FindObjectsOfType<Leader>())
		{
			Domino[] trail = dominoes.Where(d => d.leader == leader).ToArray();
			// Standing means the domino's up axis has y above 0.5, within 60 degrees of vertical;
			// the leader's upright test below is stricter at 0.8, about 37 degrees.
			int standing = trail.Count(d => d.transform.up.y > 0.5f);
			Vector3 p = leader.transform.position;
			text += $" | {leader.gameObject.name} ({p.x:0.0}, {p.z:0.0}) {(leader.transform.up.y > 0.8f ? "upright" : "fallen")} {(leader.isPlaying ? "playing" : "out")} dominoes {standing} standing {trail.Length - standing} fallen";
		}
		// A slide counts as on screen below y 270, and UISlide keeps a hidden slide 600 above its
		// shown spot.
		foreach(UISlide slide in new[] { winnerName, winMessage }.Where(s => s.transform.localPosition.y < 270f))
			text += $" | {slide.gameObject.name} {slide.image.sprite?.name}";
		text += $" | camera {Camera.main.transform.position} mirror {reflection.transform.position} | music {music.layers[0].volume:0.00} {music.layers[1].volume:0.00}";
		return text + $" | menu {(menu.menuRoot.activeSelf ? "open" : "closed")} timeScale {Time.timeScale} selected {EventSystem.current.currentSelectedGameObject?.name ?? "-"}";
	}
}
