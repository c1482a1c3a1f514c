/*
 * Runs the pause menu: the "Menu" button toggles it, showing it stops game time, and choosing a
 * player count writes that count to GameStateManager and restarts only if it changed. The cursor
 * image eases each frame toward whichever UI element the EventSystem has selected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuController : MonoBehaviour
{
	public GameObject menuRoot;
	public Button[] playerCountButtons;
	private float _defaultButtonHeight;
	public GameObject quitButton;
	public Image cursor;

	private void Start()
	{
		menuRoot.SetActive(false);
		_defaultButtonHeight = playerCountButtons[0].transform.localPosition.y;
	}

	public void ToggleMenu()
	{
		if(menuRoot.activeSelf)
		{
			HideMenu();
		}
		else
		{
			ShowMenu();
		}
	}

	public void ChangePlayerCount(int playerCount)
	{
		if(playerCount != GameStateManager.instance.playerCount)
		{
			GameStateManager.instance.playerCount = playerCount;
			GameStateManager.instance.StartGame();
		}
		HideMenu();
	}

	public void ShowMenu()
	{
		Time.timeScale = 0f;
		menuRoot.SetActive(true);
		// Player count 2 maps to button 0, so the buttons must be ordered from two players upward;
		// the current one is raised 20 units and selected.
		int index = GameStateManager.instance.playerCount - 2;
		for(int i = 0; i < playerCountButtons.Length; i++)
		{
			Vector3 pos = playerCountButtons[i].transform.localPosition;
			pos.y = _defaultButtonHeight + ((i == index) ? 20f : 0f);
			playerCountButtons[i].transform.localPosition = pos;
		}
		playerCountButtons[index].Select();
		// A step of 1 snaps the cursor straight onto the selection when the menu opens.
		UpdateCursor(1f);
	}

	public void HideMenu()
	{
		Time.timeScale = 1f;
		menuRoot.SetActive(false);
	}

	public void Quit()
	{
		Application.Quit();
	}

	private void Update()
	{
		if(Input.GetButtonDown("Menu"))
		{
			ToggleMenu();
		}
		else if(menuRoot.activeSelf && Input.GetButtonDown("Cancel"))
		{
			HideMenu();
		}

		// Cursor on the active item.
		if(menuRoot.activeSelf)
			UpdateCursor(0.5f);
	}

	private void UpdateCursor(float step)
	{
		GameObject target = EventSystem.current.currentSelectedGameObject;
		if(target == null)
			return;
		cursor.transform.position = Vector3.Lerp(cursor.transform.position, target.transform.position, step);
		if(target != quitButton)
		{
			// Scale moves halfway toward its target each frame; the quit button's target is
			// stretched to 2.5 by 0.8.
			cursor.transform.localScale += (Vector3.one - cursor.transform.localScale) * 0.5f;
		}
		else
		{
			// Flatten for quit arrow.
			cursor.transform.localScale += (new Vector3(2.5f, 0.8f, 1f) - cursor.transform.localScale) * 0.5f;
		}
	}
}
