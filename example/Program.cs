// The game's start: builds the game and plays a short session as two gamepads, printing what the game does.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Each line is prefixed with the game clock, padded to six characters with two decimals, such
    /// as "[  1.20s]".
    /// </summary>
    static void Say(string line) => Console.WriteLine($"[{Time.time,6:F2}s] {line}");

    /// <summary>
    /// Reads AudioManager.Instance, so it only works once the first MainMenu load has built the
    /// managers.
    /// </summary>
    static string Music => AudioManager.Instance.Source.clip.name;

    public static void Main()
    {
        GameHost.Start();
        Say($"Scene {GameHost.Scene}, music \"{Music}\" (loop {AudioManager.Instance.Source.loop})");

        GameHost.Click("Credits");
        // Newlines in the credits text are swapped for " / " to keep the printed line whole.
        Say($"Scene {GameHost.Scene}: {GameObject.Find("CreditGrabber").GetComponent<Text>().text.Replace("\n", " / ")}");
        GameHost.Click("Main menu");
        GameHost.Click("Options");
        Slider slider = GameObject.Find("VolumeSlider").GetComponent<Slider>();
        Say($"Scene {GameHost.Scene}: volume slider at {slider.value}");
        // Setting the value fires the slider's onValueChanged, which Options wired to
        // VolumeSlider.FireEvent.
        slider.value = 5;
        Say($"Slider moved to 5: music volume {AudioManager.Instance.Source.volume:F1}");
        GameHost.Click("Main menu");
        Say($"Scene {GameHost.Scene}, music \"{Music}\"");

        GameHost.Click("Play");
        Say($"Scene {GameHost.Scene}, music \"{Music}\"");
        var pads = new[] { new InputDevice("Gamepad 1"), new InputDevice("Gamepad 2") };
        foreach (InputDevice pad in pads)
        {
            // Each pad joins by pressing start, then 0.1 runs before the player and box counts are
            // read.
            GameHost.Press(pad, "start");
            Host.Run(0.1f);
            int boxes = GameObject.FindGameObjectWithTag("PlayerSpaceContainer").GetComponentsInChildren<Outline>().Length;
            Say($"{pad} pressed start: {PlayerManager.Instance.Players.Count} player(s), {boxes} player box(es) shown");
        }
        Text ready = GameObject.Find("ReadyPlayersDisplay").GetComponent<Text>();
        Say($"Lobby shows \"{ready.text}\"");
        foreach (InputDevice pad in pads) GameHost.Press(pad, "buttonNorth");
        Host.Run(0.1f);
        Say($"Both pressed ready: \"{ready.text}\" in {(ready.color == Color.green ? "green" : "white")}");

        // 1.2 more seconds pass before the minigame is read; which one loads is drawn at random by
        // StateManager.
        Host.Run(1.2f);
        Say($"Minigame {GameHost.Scene} (knockouts kill: {StateManager.Instance.NextMinigame.knockoutKills}), music \"{Music}\"");
        PlayerController attacker = PlayerManager.Instance.Players[0].PlayerController;
        PlayerController victim = PlayerManager.Instance.Players[1].PlayerController;
        foreach (Player p in PlayerManager.Instance.Players)
            Say($"Player {p.ID + 1} spawned at {p.Character.position}, hips at {p.PlayerController.Position}");

        Host.Run(3f);
        GameHost.WalkTo(pads[0], attacker, victim.Position);
        Say($"Player 1 walked up to player 2: hips at {attacker.Position}, {Vector3.Distance(attacker.Position, victim.Position):F2} apart");

        // At most ten punches, stopping early once player 2's ragdoll is no longer active.
        for (int punches = 1; punches <= 10 && victim.Ragdoll.IsActive; punches++)
        {
            // The attacker walks back in when more than 1.2 apart, a little beyond WalkTo's
            // default reach of 1.1.
            if (Vector3.Distance(attacker.Position, victim.Position) > 1.2f) GameHost.WalkTo(pads[0], attacker, victim.Position);
            GameHost.Press(pads[0], "rightTrigger");
            Host.Run(0.8f);
            // Hit effects are found as untagged objects named "HitParticles(Clone)", the name
            // Instantiate gives copies of the prefab.
            GameObject[] effects = GameObject.FindGameObjectsWithTag("Untagged").Where(g => g.name == "HitParticles(Clone)").ToArray();
            Say($"Punch {punches}: {effects.Length} hit effect(s), last \"{effects.LastOrDefault()?.GetComponent<ParticleSystemRenderer>().material.name}\", player 2 active {victim.Ragdoll.IsActive}");
        }
        Say(victim.Ragdoll.IsActive
            ? "Player 2 is still standing"
            : $"Player 2 knocked out (dead {victim.PlayerData.IsDead})");
        Host.Run(6f);
        Say($"Six seconds later: player 2 active {victim.Ragdoll.IsActive}, dead {victim.PlayerData.IsDead}");
    }
}
