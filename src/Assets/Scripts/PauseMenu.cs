/*
 * Drives the in-game pause panel: toggling flips the panel together with the game's pause state,
 * and the buttons reload the current level or return to scene index 1.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class PauseMenu : MonoBehaviour {

    public GameObject PauseObject;
    public GameObject RetryLevelButton;

    private Core.Game game;
    private bool visible = false;

    void Start() {
        game = Core.Game.GetInstance();
        if (game.Mode == GameMode.Endless) {
            Button b = RetryLevelButton.GetComponent<Button>();
            b.interactable = false;
        }
    }

    public void TogglePauseMenu() {
        PauseObject.SetActive(!visible);
        // visible mirrors the panel's active state, so the next toggle knows which way to switch.
        visible = ! visible;
        game.TogglePause();
    }

    public void RetryLevel() {
        GameObject lvlMgr = GameObject.Find("GameManager");
        lvlMgr.GetComponent<GameManager>().WaitForLevel();

        int currLevel = game.GetCurrentScore().GetLevelId();

        game.LoadLevel(currLevel);
        Application.LoadLevel(2);
    }

    public void ReturnToMenu() {
        Application.LoadLevel(1);
    }

}
