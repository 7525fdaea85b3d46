using System.Collections.Generic;

/// <summary>
/// Keeps a score for each registered player.
/// </summary>
public class ScoreBoard
{
    public Dictionary<Player, int> Scores { get; private set; } = new Dictionary<Player, int>();

    public void RegisterPlayer(Player player)
    {
        // A player is registered once, starting at zero.
        if (!Scores.ContainsKey(player))
        {
            Scores.Add(player, 0);
        }
    }
}
