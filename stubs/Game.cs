// Stand-in for the game: its player character and the map segment the players have reached.
using Photon.Pun;
using UnityEngine;

/// <summary>A player's character and its network view.</summary>
public class Character : MonoBehaviour
{
    public Character(PhotonView view)
    {
        photonView = view;
    }

    public PhotonView photonView { get; }
}

/// <summary>The map's segments in order, the beach being the first.</summary>
public static class MapSegment
{
    public const int Beach = 0;

    /// <summary>The segment the players are on now.</summary>
    public static int Current { get; set; } = Beach;
}
