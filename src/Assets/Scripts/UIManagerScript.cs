/*
 * Runs the main menu: each button handler sets visibility flags and calls Shown, which pushes them
 * into the Animator isShown parameters of the panels and buttons. Normal and dark mode use level
 * buttons created once in InitializeButtons and paged by vertical swipes in Update, while pageLock
 * gates both swiping and level taps. The options toggles switch music, sound and language, and
 * quitting saves the Settings singleton.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Core;

public class UIManagerScript : MonoBehaviour {

	
	public Animator logo;
	public Animator normalModeButton;
	public Animator darkModeButton;
	public Animator endlessModeButton;
	public Animator shopButton;
	public Animator optionsModeButton;
	public Animator highscoresModeButton;
	public Animator creditsButton;
	public Animator quitButton;
	
	public Animator normal;
	public List<Animator> levels;
	public Animator normalBackButton;
	public Animator upgradeOneButton;
	public Animator upgradeTwoButton;
	public Animator upgradeThreeButton;
	
	public Animator shopPanel;
	public Animator shopButtonOne;
	public Animator shopButtonTwo;
	public Animator shopButtonThree;
	public Animator shopButtonFour;
	public Animator shopBackButton;
	
	public Animator optionsPanel;
	public Animator musicOnToggle;
	public Animator musicOffToggle;
	public Animator soundOnToggle;
	public Animator soundOffToggle;
	public Animator deButton;
	public Animator enButton;
	public Animator optionsBackButton;
	
	public Animator highscoresPanel;
	public Animator highscoresBackButton;
	
	public Animator creditsPanel;
	public Animator creditsBackButton;

    public bool mainShown = false;
    public bool logoShown = false;
    public bool shopShown = false;
    public bool optionsShown = false;
    public bool highscoresShown = false;
    public bool creditsShown = false;
    public bool normalShown = false;

    /// <summary>
    /// Two-state strings compared literally: lang is "DE" or "EN", music and sound "ON" or "OFF";
    /// any other value matches no branch in MusicSettings, SoundSettings or Shown.
    /// </summary>
    public string lang;
    public string music;
    public string sound;

    private Core.Game game;
    /// <summary>
    /// Indexed [page][slot], one row per entry in levels, in the order GetComponentsInChildren
    /// returns the buttons.
    /// </summary>
    private GameObject[][] levelButtons;
    /// <summary>
    /// Compared against Touch.deltaPosition, which Unity reports in screen pixels.
    /// </summary>
    private const int minSwipeDistance = 10;
    /// <summary>
    /// One-based to match the animator parameters Levels1 to LevelsN set in ChangePage.
    /// </summary>
    private int currentPage = 1;

    private AudioSource musicClip;
    /// <summary>
    /// -1 blocks swipes and level taps, 0 accepts them, and a positive value is a cooldown that
    /// grows with frame time until it reaches 1 second and falls back to 0.
    /// </summary>
    private float pageLock;
    private float swipeDistance;
    private string[] buttonTexts;


    // Use this for initialization
    void Start () {
		// Start always resets these to German with music and sound on, without reading Settings.
		lang = "DE";
		music = "ON";
		sound = "ON";

        // The outer array must exist before InitializeButtons fills each row.
        levelButtons = new GameObject[levels.Count][];

        GameObject musicPlayer = GameObject.Find("Music");
        musicClip = musicPlayer.GetComponentInChildren<AudioSource>();
        // Ignoring listener volume keeps music audible when SoundSettings sets
        // AudioListener.volume to 0, so the sound toggle mutes only other audio.
        musicClip.ignoreListenerVolume = true;

        mainShown = true;
		logoShown = true;
		shopShown = false;
		optionsShown = false;
		highscoresShown = false;
		creditsShown = false;
		normalShown = false;

		game = Core.Game.GetInstance();
        InitializeButtons();

		MusicSettings();
        LoadLanguage();

		Shown();

        // Level paging stays blocked until a mode screen calls UpdateLevelButtons.
        pageLock = -1f;
        this.darkModeButton.GetComponent<Button>().interactable = false;
    }

    void Update() {
        if (pageLock == 0f) {
            if (Input.touchCount > 0) {
                // Vertical movement adds up across frames until it passes minSwipeDistance in
                // either direction.
                swipeDistance += Input.GetTouch(0).deltaPosition.y;

                if (Math.Abs(swipeDistance) >= minSwipeDistance) {
                    // Upward movement goes to the next page and downward to the previous one,
                    // clamped to 1..levels.Count; with three pages, swiping up on page 3 stays on
                    // 3.
                    currentPage = swipeDistance > 0 ? Math.Min(currentPage + 1, levels.Count) : Math.Max(currentPage - 1, 1);
                    ChangePage();

                    swipeDistance = 0f;
                    // Adding the frame time makes pageLock positive, which starts the cooldown
                    // handled in the branch below.
                    pageLock += Time.deltaTime;
                }
            }
        } else if (pageLock > 0f) {
            pageLock += Time.deltaTime;
            if (pageLock >= 1f) {
                pageLock = 0f;
            }
        }
    }

    private void InitializeButtons() {
        IEnumerable<Core.ILevel> allLevels = new List<Core.ILevel>(game.GetAllLevels());
        for (int i = 0; i < levels.Count; i++) {
            Animator levelAnimator = levels[i];
            Button[] buttons = levelAnimator.GetComponentsInChildren<Button>();
            levelButtons[i] = new GameObject[buttons.Length];
            for (int j = 0; j < buttons.Length; j++) {
                Button button = buttons[j];
                // Relies on every page holding the same number of buttons: with six per page, page
                // index 1, slot 2 maps to the ninth level in GetAllLevels.
                int levelId = allLevels.ElementAt(i * buttons.Length + j).GetId();
                Text text = button.transform.GetComponentInChildren<Text>();
                text.text = levelId.ToString();
                // levelId is declared inside the loop, so each listener captures its own id.
                button.onClick.AddListener(() => LoadLevel(levelId));
                // Buttons start hidden; SetLevelButtonVisibility shows them when a mode is chosen.
                button.gameObject.SetActive(false);
                levelButtons[i][j] = button.gameObject;
            }
        }
    }

    private void SetLevelButtonVisibility(bool visible) {
        IEnumerable<Core.ILevel> allLevels = new List<Core.ILevel>(game.GetAllLevels());
        for (int i = 0; i < levelButtons.Length; i++) {
            for (int j = 0; j < levelButtons[i].Length; j++) {
                levelButtons[i][j].SetActive(visible);
                // Locked levels stay visible but cannot be clicked; the same index formula as
                // InitializeButtons ties each button to its level.
                levelButtons[i][j].GetComponent<Button>().interactable = allLevels.ElementAt(i * levelButtons[i].Length + j).Unlocked();
            }
        }
    }

    private void LoadLevel(int id) {
        // Taps are ignored while paging is blocked or cooling down after a swipe.
        if (pageLock == 0) {
            game.LoadLevel(id);
            Application.LoadLevel(2);
        }
    }

    private void ChangePage() {
        Debugging.Log("changing page to " + currentPage);
        if (currentPage <= levels.Count && currentPage >= 0) {
            foreach (Animator lvl in levels) {
                for (int i = 1; i < levels.Count + 1; i++) {
                    // Every page animator gets the full set of LevelsN flags with only the current
                    // one true; for page 2 of 3 that is Levels1 false, Levels2 true, Levels3
                    // false.
                    lvl.SetBool("Levels" + i, (i == currentPage));
                }
            }
        }
    }

	private void MusicSettings()
	{

		// The AudioSource is looked up again on each call and paused or played to match music.
		if(music == "OFF") {
			GameObject musicPlayer = GameObject.Find("Music");
			musicClip = musicPlayer.GetComponentInChildren<AudioSource>();
			musicClip.Pause();
		}

		if(music == "ON") {
			GameObject musicPlayer = GameObject.Find("Music");
			musicClip = musicPlayer.GetComponentInChildren<AudioSource>();
			musicClip.Play();
		}
	}
	
	private void SoundSettings()
	{
		if (sound == "OFF") {
			// AudioListener.volume is global, so this mutes or restores every source not marked to
			// ignore it.
			AudioListener.volume = 0;
		}
		
		if (sound == "ON") {
			AudioListener.volume = 1;
		}
    }

    private void LoadLanguage() {
        foreach (GameObject button in GameObject.FindGameObjectsWithTag("Button")) {
            string buttonName = button.name;
            // The object name becomes a lowercase language key, e.g. "NormalModeButton" gives
            // "normal".
            buttonName = buttonName.Replace("Button", string.Empty).Replace("Mode", string.Empty);

            string buttonText = Language.GetInstance().GetString(buttonName.ToLower());
            button.GetComponentInChildren<Text>().text = buttonText;
        }
    }

	private void Shown() {
		// mainButtons
		this.logo.SetBool("isShown", logoShown);
		this.normalModeButton.SetBool("isShown", mainShown);
		this.darkModeButton.SetBool("isShown", mainShown);
		this.endlessModeButton.SetBool("isShown", mainShown);
		this.shopButton.SetBool("isShown", mainShown);
		this.optionsModeButton.SetBool("isShown", mainShown);
		this.highscoresModeButton.SetBool("isShown", mainShown);
		this.creditsButton.SetBool("isShown", mainShown);
		this.quitButton.SetBool("isShown", mainShown);

        // normalPanel
        normal.SetBool("isShown", normalShown);
		this.normalBackButton.SetBool("isShown", normalShown);
		upgradeOneButton.SetBool("isShown", normalShown);
		upgradeTwoButton.SetBool("isShown", normalShown);
		upgradeThreeButton.SetBool("isShown", normalShown);
        
		// shopPanel
		shopPanel.SetBool("isShown", shopShown);
		shopButtonOne.SetBool("isShown", shopShown);
		shopButtonTwo.SetBool("isShown", shopShown);
		shopButtonThree.SetBool("isShown", shopShown);
		shopButtonFour.SetBool("isShown", shopShown);
		shopBackButton.SetBool("isShown", shopShown);
		
		// optionsPanel
        if(optionsShown == true){
            if(lang == "DE"){
                deButton.SetBool("isShown", true);
			    enButton.SetBool("isShown", false);
            }
			if(lang == "EN"){
				enButton.SetBool("isShown", true);
                deButton.SetBool("isShown", false);
			}
			if(music == "ON"){
				musicOnToggle.SetBool("isShown", true);
				musicOffToggle.SetBool("isShown", false);
			}
			if(music == "OFF"){
				musicOffToggle.SetBool("isShown", true);
                musicOnToggle.SetBool("isShown", false);
			}
			if(sound == "ON"){
				soundOnToggle.SetBool("isShown", true);
				soundOffToggle.SetBool("isShown", false);
			}
			if(sound == "OFF"){
				soundOffToggle.SetBool("isShown", true);
                soundOnToggle.SetBool("isShown", false);
			}
		}
        // All option toggles hide together with the options panel.
        if(optionsShown == false){
            enButton.SetBool("isShown", false);
			deButton.SetBool("isShown", false);
			soundOffToggle.SetBool("isShown", false);
			soundOnToggle.SetBool("isShown", false);
			musicOffToggle.SetBool("isShown", false);
			musicOnToggle.SetBool("isShown", false);
        }

		optionsPanel.SetBool("isShown", optionsShown);
		optionsBackButton.SetBool("isShown", optionsShown);
		
		// highscoresPanel
		highscoresPanel.SetBool("isShown", highscoresShown);
		highscoresBackButton.SetBool("isShown", highscoresShown);
		
		// creditsPanel
		creditsPanel.SetBool("isShown", creditsShown);
		creditsBackButton.SetBool("isShown", creditsShown);
	}

	public void NormalModeButtonFunction() {

        mainShown = false;
        logoShown = false;
        normalShown = true;

        Shown ();
		// UpdateLevelButtons reopens paging and shows the level buttons before ChangePage selects
		// the current page.
		UpdateLevelButtons (GameMode.Normal);
        ChangePage();
	}

    private void UpdateLevelButtons(GameMode mode) {
        pageLock = 0f;
        IEnumerable<Core.IUpgrade> upgrade = new List<Core.IUpgrade>(game.GetUpgrades());
        // Upgrade buttons appear only if the game reports an upgrade with the matching id.
        upgradeOneButton.gameObject.SetActive(upgrade.Any(u => u.Id == (int) UpgradeTypes.Path));
        upgradeTwoButton.gameObject.SetActive(upgrade.Any(u => u.Id == (int) UpgradeTypes.FMax));

        // The mode is set before SetLevelButtonVisibility reads GetAllLevels.
        game.SetGameMode(mode);
        SetLevelButtonVisibility(true);
    }

	public void DarkModeButtonFunction() {

        mainShown = false;
        logoShown = false;
        normalShown = true;

        UpdateLevelButtons(GameMode.Dark);
        Shown ();
	}

	public void EndlessModeButtonFunction() {

        // Endless mode skips the level screen: it generates a maze and loads scene index 2
        // straight away.
        game.SetGameMode(GameMode.Endless);
        game.Generate(0, MazeType.Endless);
        Application.LoadLevel(2);

        Shown ();
	}

	public void ShopButtonFunction() {

        mainShown = false;
        shopShown = true;

        Text chestText = shopButtonOne.GetComponentInChildren<Text>();
        // The first shop button's label shows the current coin count.
        chestText.text = game.GetCoins().ToString();

        Shown ();
	}

	public void OptionsButtonFunction() {

        mainShown = false;
        optionsShown = true;

        Shown ();
	}

	public void HighscoresButtonFunction() {

        mainShown = false;
        highscoresShown = true;

        List<string> createStrings = new List<string>();
        foreach( Core.IScore score in game.GetScores()) {
            bool chest = game.FoundChestInLevel(score.GetLevelId());
            int coins = game.FoundCoinsInLevel(score.GetLevelId());
            // One line per stored score, with chest and coin results looked up by level id.
            string buildString = string.Format("Level: {0} - Score: {1} - Chest: {2} - Coins: {3}",
                score.GetLevelId(), score.GetTotalScore(), chest, coins);

            
            createStrings.Add(buildString);
        }

        Text scoreText = highscoresPanel.GetComponentInChildren<Text>();
        scoreText.text = string.Empty;
        foreach (string str in createStrings) {
            // Each line, including the last, ends with a newline.
            scoreText.text += str + '\n';
        }

        Shown ();
	}

	public void CreditsButtonFunction() {

        mainShown = false;
        creditsShown = true;

        Shown ();
	}

	public void QuitButtonFunction() {
		// Blocks the main thread for 200 ms before saving and quitting.
		Thread.Sleep(200);
		// Writes the Settings singleton to its file; from this menu only the language is passed to
		// it, via SetLanguage.
		Settings.GetInstance().SaveToFile();
		
		Application.Quit ();
	}

    public void UpgradeOneButtonFunction() {
        // Selects upgrade slot 0; the two handlers below pick slots 1 and 2.
        game.SelectUpgrade(0);
    }

    public void UpgradeTwoButtonFunction() {
        game.SelectUpgrade(1);
    }

    public void UpgradeThreeButtonFunction() {
        game.SelectUpgrade(2);
    }

    public void NormalBackButtonFunction() {

        normalShown = false;
        mainShown = true;
        logoShown = true;

        // Both upgrade buttons are reactivated here; UpdateLevelButtons decides their visibility
        // again on the next visit.
        upgradeOneButton.gameObject.SetActive(true);
        upgradeTwoButton.gameObject.SetActive(true);

        Shown ();
        SetLevelButtonVisibility(false);
        // Blocks swipes and level taps again while the level list is hidden.
        pageLock = -1f;
	}

	public void ShopButtonOneFunction() {
        // Shop buttons one and two unlock upgrades 0 and 1 through the game.
        game.UnlockUpgrade(0);
	}

	public void ShopButtonTwoFunction() {
        game.UnlockUpgrade(1);
	}

	public void ShopButtonThreeFunction() {
	}

	public void ShopButtonFourFunction() {
	}

	public void ShopBackButtonFunction() {

        shopShown = false;
        mainShown = true;

        Shown ();
	}
	
	public void MusicOnToggleFunction() {

        // This toggle is shown while music is on, so pressing it turns music off;
        // MusicOffToggleFunction does the reverse.
        music = "OFF";

        MusicSettings ();
		Shown ();
	}

	public void MusicOffToggleFunction() {

        music = "ON";

        MusicSettings ();
		Shown ();
	}

	public void SoundOnToggleFunction() {

        sound = "OFF";

        // Same pattern for sound, applied through AudioListener.volume.
        SoundSettings();
		Shown ();
	}

	public void SoundOffToggleFunction() {

        sound = "ON";

        SoundSettings();
		Shown ();
	}

	public void DeButtonFunction() {

        // The DE button is shown while German is active, so pressing it switches to English,
        // stores the language index in Settings, loads the English strings and relabels every
        // tagged button.
        lang = "EN";

		Shown ();

        Settings.GetInstance ().SetLanguage(lang);
        Language.GetInstance().LoadLanguage(lang);

        LoadLanguage();
	}
	
	public void EnButtonFunction() {
        
        lang = "DE";

		Shown ();

        Settings.GetInstance ().SetLanguage(lang);
        Language.GetInstance().LoadLanguage(lang);

        LoadLanguage();
	}

	public void OptionsBackButtonFunction() {

        optionsShown = false;
        mainShown = true;

        Shown ();
	}

	public void HighscoresBackButtonFunction() {

        highscoresShown = false;
        mainShown = true;

        Shown ();
	}

	public void CreditsBackButtonFunction() {

        creditsShown = false;
        mainShown = true;

        Shown ();
	}
}
