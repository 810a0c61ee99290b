/*
 * Reads the game's current score when the results screen starts, turns it into zero to three stars
 * and enables or disables the follow-up buttons accordingly. Next and retry both tell the
 * GameManager to wait for a level, queue a level id with the game and then load scene index 2.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class ScoreScreen : MonoBehaviour {

    public GameObject[] Stars;
    public GameObject NextLevelButton;
    public GameObject RetryLevelButton;
    public GameObject WinText;

    private ILevel level;
    private IScore score;
    private Core.Game game;
    private int stars = 0;
    private bool failed = true;
    private int totalScore = 0;
    private int levelId = 0;
    private bool foundChest = false;
    private int foundCoins = 0;
    private double timeNeeded = 0.0;
    private bool foundBestPath = false;
    private bool foundAdequatPath = false;

    void Start() {
        game = Core.Game.GetInstance();
        score = game.GetCurrentScore();
        // With no score, failed stays true, so the screen shows the death text and no stars.
        if (score != null) {
            totalScore = score.GetTotalScore();
            levelId = score.GetLevelId();
            foundChest = score.FoundChest;
            failed = score.Failed;
            timeNeeded = score.TimeNeeded;
            foundCoins = score.FoundCoins;
            foundBestPath = score.FoundBestPath;
            foundAdequatPath = score.FoundAdequatPath;
        }
        // One star each for the chest, an adequate path and the best path, counted only on
        // success; chest plus adequate path gives 2, so Stars[0] and Stars[1] are shown and the
        // rest hidden.
        if (!failed) {
            if (foundChest)
                stars++;
            if (foundAdequatPath)
                stars++;
            if (foundBestPath)
                stars++;
        } else {
            WinText.GetComponent<Text>().text = "You died!";
        }
        for (int i = 0; i < Stars.Length; i++) {
            Stars[i].SetActive((i < stars));
        }

        // Zero stars, which includes every failed run, blocks advancing to the next level.
        if(stars == 0) {
            Button b = NextLevelButton.GetComponent<Button>();
            b.interactable = false;
        }
        
        if(game.Mode == GameMode.Endless) {
            Button b = RetryLevelButton.GetComponent<Button>();
            b.interactable = false;
            WinText.GetComponent<Text>().text = "You died!";
        }
    }

    public void LoadNextLevel() {
        GameObject lvlMgr = GameObject.Find("GameManager");
        lvlMgr.GetComponent<GameManager>().WaitForLevel();

        game.LoadLevel(levelId + 1);
        Application.LoadLevel(2);
    }

    public void RetryLevel() {
        GameObject lvlMgr = GameObject.Find("GameManager");
        lvlMgr.GetComponent<GameManager>().WaitForLevel();

        game.LoadLevel(levelId);
        Application.LoadLevel(2);
    }

    public void ReturnToMenu() {
        Application.LoadLevel(1);
    }

}
