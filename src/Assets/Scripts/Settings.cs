/*
 * Holds global settings in a lazily created singleton and persists them as a three-line text file:
 * language index, then music and sound flags written as 1 or 0. Initialize must set the path
 * before LoadFromFile or SaveToFile are used.
 */
using System;
using System.IO;

class Settings {

    private static Settings instance;

    private readonly Action<String> log;
    private string path;

    private int selectedLanguage = 0;
    private bool music;
    private bool sounds;

    private Settings(Action<String> log = null) {
        this.log = log;
    }

    public void Initialize(string path) {
        this.path = path;
    }

    public static Settings GetInstance(Action<String> log = null) {
        // Only the first call creates the instance, so a log callback passed on a later call is
        // ignored.
        return instance ?? (instance = new Settings(log));
    }

    public int GetLanguage() {
        return selectedLanguage;
    }

    public void LoadFromFile() {
        Log("loading global settings");
        if (File.Exists(path)) {
            var file = new FileStream(path, FileMode.Open);
            string[] content;
            using (var reader = new StreamReader(file)) {
                var contentString = reader.ReadToEnd();
                content = contentString.Split('\n');
            }
            // For the content "1\n0\n1" this gives language 1, music off and sounds on; a file
            // with fewer than three lines or a non-numeric line makes these lines throw.
            selectedLanguage = int.Parse(content[0]);
            music = int.Parse(content[1]) == 1;
            sounds = int.Parse(content[2]) == 1;
        } else {
            // With no file, the language follows the device's system language and a default file
            // is written at once.
            var lang = Language.GetInstance().GetLanguageIndex(UnityEngine.Application.systemLanguage.ToString());
            selectedLanguage = lang;
            music = true;
            sounds = true;
            SaveToFile(); // initial default generation
        }
    }

    public void SaveToFile() {
        Log("saving global settings");
        var content = new[] { selectedLanguage.ToString(), music?"1":"0", sounds?"1":"0" };
        var contentString = string.Format("{0}\n{1}\n{2}", content[0], content[1], content[2]);
        var file = new FileStream(path, FileMode.Create);
        using (var writer = new StreamWriter(file)) {
            writer.Write(contentString);
        }
    }

    private void Log(object message) {
        if (log != null && message != null) {
            log(message.ToString());
        }
    }

    public void SetLanguage(string lang) {
        selectedLanguage = Language.GetInstance().GetLanguageIndex(lang);
    }
}
