/*
 * Collects log messages and draws an IMGUI debug overlay. The overlay has a log toggle and the
 * game seed. While playerSpeed is not the -1 sentinel it also has a speed slider with pause and
 * solve buttons, and below that the most recent log lines and, once requested, the score list. All
 * state lives in static fields, so every instance shares one log, game reference and speed.
 * Register must run before the overlay reads the log, because only Register creates the list;
 * Initializer calls it right after spawning the object.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Core;

public class Debugging : MonoBehaviour
{
    private static Game game;
    private static List<string> log;
    private static float playerSpeed;
    private static float lastPlayerSpeed;
    private static bool showScores;
    private string pauseText;
    private bool showLog = true;

    public void Register()
    {
        log = new List<string>();

        game = Game.GetInstance();
        game.RegisterLogger(Log);
        // -1 is the sentinel that keeps the speed slider and the pause and solve buttons hidden in
        // OnGUI.
        playerSpeed = -1f;
        pauseText = "Pause";
    }

    public static void SetPlayerSpeed()
    {
    }

    /// <summary>
    /// Always forwards to the Unity console, but stores the text only after Register has created
    /// the list; null messages reach the console and are not stored.
    /// </summary>
    public static void Log(object message)
    {
        Debug.Log(message);
        if (log != null && message != null)
        {
            log.Add(message.ToString());
        }
    }

    private void OnGUI()
    {
        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height), new GUIContent());

        showLog = GUI.Toggle(new Rect(25, 25, 150, 25), showLog, "toggle debug log");

        if (game != null)
        {
            GUI.Label(new Rect(Screen.width - 150, 25, 150, 25), game.GetSeed().ToString());
        }

        if (playerSpeed != -1f)
        {
            playerSpeed = GUI.HorizontalSlider(new Rect(Screen.width - 250, 25, 150, 25), playerSpeed, 0.001f, 0.3f);
            GUI.Label(new Rect(Screen.width - 75, 20, 50, 25), playerSpeed.ToString());

            // Pushes the speed into the game only when the slider moved since the previous GUI
            // pass, not on every OnGUI call.
            if (lastPlayerSpeed != playerSpeed)
            {
                game.SetPlayerMovementSpeed(playerSpeed);
            }
            lastPlayerSpeed = playerSpeed;

            if (GUI.Button(new Rect(Screen.width - 250, 75, 50, 25), pauseText))
            {
                GameManager.TogglePause();
                // The label flips together with the static Pause flag, so the button always names
                // the action it will take next.
                pauseText = pauseText == "Pause" ? "Resume" : "Pause";
            }

            if (GUI.Button(new Rect(Screen.width - 175, 75, 50, 25), "Solve"))
            {
                game.Solve();
            }
        }

        if (showLog)
        {
            string output = string.Empty;
            // Keeps entries whose first index exceeds Count - 15, which is the last 14; with 20
            // entries, indices 6 to 19 pass. IndexOf returns the first match, so a repeated
            // message shows only if its first occurrence is that recent.
            foreach (string s in log.Where(m => log.IndexOf(m) > log.Count - 15))
            {
                output += s + "\n";
            }

            GUI.Label(new Rect(25, 75, 200, Screen.height - 50), output);
        }

        if (showScores)
        {
            int offset = 20;
            int i = 0;
            foreach (IScore score in game.GetScores())
            {
                // Each score gets its own row, 20 pixels below the previous one, starting at y =
                // 75.
                GUI.Label(new Rect(250, 75 + i * offset, 200, Screen.height - 50), score.GetLevelId() + " - " + score.GetTotalScore());
                i++;
            }
        }

        GUILayout.EndArea();
    }

    public static void ShowScores()
    {
        showScores = true;
    }
}
