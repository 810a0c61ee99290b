/*
 * Bootstraps the app in order. It loads the level and upgrade overview texts, spawns and registers
 * the persistent debugging object, loads settings, and loads the language the settings name. It
 * then initializes the Game singleton and loads scene 1.
 */
using Core;
using UnityEngine;

public class Initializer : MonoBehaviour
{
    public GameObject DataObject;
    public GameObject Debugging;
    private string levelOverviewPath;
    private string saveGamePath;
    private string settingsPath;
    private string upgradeOverviewPath;

    private void Start()
    {
        levelOverviewPath = "levelOverview";
        upgradeOverviewPath = "upgradeOverview";
        settingsPath = Application.persistentDataPath + "/settings.txt";
        saveGamePath = Application.persistentDataPath + "/save.bin";

        var textAssetLevelOverview = Resources.Load<TextAsset>(levelOverviewPath);
        string levelOverview = textAssetLevelOverview.text;
        var textAssetUpgradeOverview = Resources.Load<TextAsset>(upgradeOverviewPath);
        string upgradeOverview = textAssetUpgradeOverview.text;

        Debugging = Instantiate(Debugging) as GameObject;
        Debugging.name = "debugging";

        Debugging.GetComponent<Debugging>().Register();
        DontDestroyOnLoad(Debugging);

        Settings settings = Settings.GetInstance(Log);
        settings.Initialize(settingsPath);
        settings.LoadFromFile();

        Language lang = Language.GetInstance(Log);
        string language = lang.GetLanguageString(settings.GetLanguage());
        lang.LoadLanguage(language);

        var game = Game.GetInstance();
        game.Initialize(saveGamePath, levelOverview, upgradeOverview);
        Application.LoadLevel(1);
    }

    private void Log(object message)
    {
        // global:: is needed because the Debugging field hides the Debugging class inside this
        // class.
        global::Debugging.Log(message);
    }
}
