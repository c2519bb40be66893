/*
 * One leaderboard row: rank, score, display name, id and local-player flag.
 */
using System;

[Serializable]
public struct LeaderboardParticipant
{
    public int rank;
    public int score;
    public string displayName;
    public string id;
    public bool isLocalPlayer;
}
