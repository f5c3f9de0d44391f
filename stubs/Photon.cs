// Stand-in for Photon PUN and Photon Realtime: players, the room they are in, and network views
// that exist from their creation until they are destroyed. No network is involved.
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    /// <summary>A player in the room.</summary>
    public sealed class Player
    {
        public Player(int actorNumber, string nickName, string userId)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
            UserId = userId;
        }

        public int ActorNumber { get; }
        public string NickName { get; }
        public string UserId { get; }
    }

    /// <summary>The room: the players now in it, by actor number.</summary>
    public sealed class Room
    {
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

        /// <summary>The player while it is in the room, else null. findMaster is not played.</summary>
        public Player GetPlayer(int id, bool findMaster = false) =>
            Players.TryGetValue(id, out var player) ? player : null;
    }
}

namespace Photon.Pun
{
    /// <summary>A network view, findable by its ViewID from creation until PhotonNetwork.Destroy.</summary>
    public class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> _views = new Dictionary<int, PhotonView>();

        public PhotonView(int viewId, Player owner)
        {
            ViewID = viewId;
            Owner = owner;
            _views[viewId] = this;
        }

        public int ViewID { get; }
        public Player Owner { get; }

        public static PhotonView Find(int viewId) => _views.TryGetValue(viewId, out var view) ? view : null;

        internal static void Remove(PhotonView view) => _views.Remove(view.ViewID);
    }

    public static class PhotonNetwork
    {
        public static Room CurrentRoom { get; set; }

        public static void Destroy(PhotonView view) => PhotonView.Remove(view);
    }
}
