/*
 * Derives stable-id candidates from the Photon player that owns a character's view. UserId goes
 * before NickName, so when a player's "u:" id is already claimed, the ledger can still fall back
 * to "n:", as the tests expect.
 */
using System.Collections.Generic;

namespace RollOfTheScout
{
    /// <summary>
    /// 对游戏与 Photon 的查询。
    /// </summary>
    public static class HostApi
    {
        /// <summary>
        /// 依次加入角色所属玩家在重连后仍不变的稳定标识，优先者在前："u:" + UserId，然后 "n:" + NickName，
        /// 为空者跳过。view 无所属玩家时不加入任何标识。
        /// </summary>
        public static void FillStableIdCandidates(Character character, List<string> candidates)
        {
            if (character == null || character.photonView == null || character.photonView.Owner == null) return;
            var owner = character.photonView.Owner;
            if (!string.IsNullOrEmpty(owner.UserId)) candidates.Add("u:" + owner.UserId);
            if (!string.IsNullOrEmpty(owner.NickName)) candidates.Add("n:" + owner.NickName);
        }
    }
}
