/*
 * Runs the round cycle for a local multiplayer match: it spawns the leaders in a ring, counts
 * eliminations, shows the winner, then sweeps the board and starts again. StartGame places
 * playerCount leaders and sets the state to playing. Each Leader calls ReportElimination when it
 * falls. Once fewer than two remain, WaitForReset shows the result, starts WipeAway to push every
 * leader and trail piece backwards, and then calls StartGame. ReportActivity and Update share
 * _lastActiveTime and _activityScore to fade music layer 1 up during steady input and down when
 * play goes quiet.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GameStateManager : MonoBehaviour
{
	/// <summary>
	/// Shared reference used by Leader and MenuController; a second manager destroys itself in
	/// Awake, so the first one registered stays.
	/// </summary>
	public static GameStateManager instance;

	public float radius = 5f;
	public Collider rearCollider;
	public Leader playerLeaderPrefab;
	public int playerCount = 2;

	private Leader[] _leaders;
	private int _activePlayers;
	private List<Rigidbody> _bodiesToClear = new List<Rigidbody>();

	private enum GameState
	{
		boot, // game hasn't started yet
		playing,
		waitForReset
	}

	private GameState _state;
	public VictorZoom zoom;
	public UISlide winnerName;
	public UISlide winMessage;
	public Sprite normalWin;
	public Sprite dominatingWin;

	private int _lastWinner = -1;
	private int _winStreak;

	public MusicController music;

	private float _lastActiveTime;
	private int _activityScore;

	private Coroutine _resetCoroutine;
	private Coroutine _wipeCoroutine;

	private void Awake()
	{
		if(instance != null)
		{
			Debug.LogWarning("Somehow we have two GameStateManagers...");
			GameObject.Destroy(gameObject);
			return;
		}
		instance = this;
	}

	private void Start()
	{
		StartGame();
	}

	public void ReportActivity()
	{
		if(_state != GameState.playing)
			return;

		// Reports less than a second apart build a streak, and a gap of a second or more restarts
		// it at 1, so the layer fades in on the 21st closely spaced report.
		if(Time.time - _lastActiveTime < 1f)
			_activityScore++;
		else
			_activityScore = 1;

		_lastActiveTime = Time.time;
		if(_activityScore > 20)
		{
			music.FadeLayer(1, 1f, 1f);
		}
	}

	public void StartGame()
	{
		// On the first call the state is still boot, the enum default, so there is no old game to
		// wipe.
		if(_state != GameState.boot)
		{
			WipeOldGame();
		}
		music.FadeLayer(1, 1f, 5f);

		_leaders = new Leader[playerCount];

		// Players begin along the X axis, with small ones above (or below) so they can see each other.
		float phaseOffset = (playerCount == 2) ? (-Mathf.PI * 0.5f) : 0f;
		// With 2 players the phase is -pi/2 and the increment is pi, giving directions (-1,0,0)
		// and (1,0,0). Each leader spawns radius units out and 10 units up, facing the centre.
		float increment = Mathf.PI * 2f / playerCount;

		_activePlayers = 0;
		while(_activePlayers < playerCount)
		{
			float t = phaseOffset + _activePlayers * increment;
			Vector3 direction = new Vector3(Mathf.Sin(t), 0f, Mathf.Cos(t));

			Leader player = GameObject.Instantiate(playerLeaderPrefab);
			player.transform.position = transform.position + direction * radius + Vector3.up * 10f;
			player.transform.rotation = Quaternion.LookRotation(-direction);
			player.playerID = _activePlayers;
			player.gameObject.name = "P" + (_activePlayers + 1);

			_leaders[_activePlayers] = player;

			_activePlayers++;
		}
		_state = GameState.playing;
	}

	public void ReportElimination(Leader eliminated)
	{
		_activePlayers--;
		if(_activePlayers < 2)
		{
			// One survivor is the winner; zero means the last players fell together, so nothing is
			// shown.
			if(_activePlayers > 0)
			{
				for(int i = 0; i < _leaders.Length; i++)
				{
					Leader player = _leaders[i];
					if(player.isPlaying)
					{
						// The same index winning again extends the streak, and a third straight
						// win or more shows dominatingWin.
						if(i == _lastWinner)
						{
							_winStreak++;
							winMessage.image.sprite = (_winStreak >= 3) ? dominatingWin : normalWin;
						}
						else
						{
							_lastWinner = i;
							_winStreak = 1;
							winMessage.image.sprite = normalWin;
						}
						winnerName.image.sprite = player.GetNameImage();

						zoom.zoomTarget = player.transform;
						winMessage.Animate(3.8f);
						winnerName.Animate(4f);
						break;
					}
				}
			}
			else
			{
				zoom.zoomTarget = null;
				winMessage.Drop();
				winnerName.Drop();
			}

			// Later eliminations during the wait must not start a second reset coroutine.
			if(_state != GameState.waitForReset)
				_resetCoroutine = StartCoroutine(WaitForReset());
		}
	}

	private IEnumerator WipeAway()
	{
		rearCollider.enabled = false;

		foreach(Leader leader in _leaders)
		{
			leader.enabled = false;
			_bodiesToClear.Add(leader.GetComponent<Rigidbody>());
		}
		Leader.GetTrailBodies(_bodiesToClear);

		// Keeps pushing on every physics step until StartGame sets the state back to playing.
		while(_state == GameState.waitForReset)
		{
			foreach(Rigidbody body in _bodiesToClear)
			{
				if(body != null)
					body.AddForce(Vector3.back * 10f);
			}
			yield return new WaitForFixedUpdate();
		}

		_bodiesToClear.Clear();
		rearCollider.enabled = true;
		_wipeCoroutine = null;
	}

	private IEnumerator WaitForReset()
	{
		_state = GameState.waitForReset;

		yield return new WaitForSeconds(4f);
		if(zoom.zoomTarget != null)
		{
			zoom.zoomTarget = null;
			_wipeCoroutine = StartCoroutine(WipeAway());
			yield return new WaitForSeconds(1f);
		}
		else
		{
			// Skip the pre-wipe wait because we're already zoomed out.
			zoom.zoomTarget = null;
			_wipeCoroutine = StartCoroutine(WipeAway());
		}

		yield return new WaitForSeconds(1f);
		_resetCoroutine = null;
		StartGame();
	}

	private void WipeOldGame()
	{
		// When StartGame runs mid-reset, for example from the menu, both coroutines are stopped
		// and rearCollider is restored here, because WipeAway's own cleanup never runs.
		if(_resetCoroutine != null)
		{
			StopCoroutine(_resetCoroutine);
			_resetCoroutine = null;
		}

		if(_wipeCoroutine != null)
		{
			StopCoroutine(_wipeCoroutine);
			_wipeCoroutine = null;
			_bodiesToClear.Clear();
			rearCollider.enabled = true;
		}

		zoom.zoomTarget = null;
		Leader.DestroyAllTrails();
		foreach(Leader leader in _leaders)
		{
			GameObject.Destroy(leader.gameObject);
		}
	}

	private void Update()
	{
		if(_state == GameState.waitForReset)
		{
			music.FadeLayer(1, 0f, 100f); // quicker fade at the end
		}
		else if(Time.time - _lastActiveTime > 5f)
		{
			_activityScore = 0;
			music.FadeLayer(1, 0f, 1f);
		}
	}
}
