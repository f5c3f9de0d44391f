/*
 * Keeps the room's class assignments keyed by a stable string id rather than by network view, so a
 * player's class can be found again from a later character. IdOf binds each PhotonView to one id,
 * taking the first stable-id candidate not held by another still-active actor or view. Assign,
 * TryReassign and ForceAssign write classes through SetEntry, which keeps per-class counts and
 * drops the per-view cache that GetClass fills. Caps, minimums, weights and enabled flags are read
 * from ModConfig on every call, so a config change affects the next pick directly. Clear empties
 * all five maps at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace RollOfTheScout
{
    /// <summary>
    /// 房间级职业账本：按稳定标识记录每名玩家的职业，并按 PhotonView 缓存查询结果。
    /// </summary>
    public sealed class ClassLedger
    {
        /// <summary>
        /// The ledger itself, from stable id to assigned class. Its entry count is what Count and
        /// IsFull measure.
        /// </summary>
        private readonly Dictionary<string, ClassType> _byId = new Dictionary<string, ClassType>();
        /// <summary>
        /// Maps a view to the id IdOf chose for it. Once set, the binding is reused for that view
        /// until Clear, even if the view's candidates later change.
        /// </summary>
        private readonly Dictionary<PhotonView, string> _idByView = new Dictionary<PhotonView, string>();
        /// <summary>
        /// Records which viewKey last claimed each id: a positive actor number, or a negated ViewID
        /// for a view with no owner. IdOf reads it so that one live player's entry is not handed to
        /// another.
        /// </summary>
        private readonly Dictionary<string, int> _claimById = new Dictionary<string, int>();
        /// <summary>
        /// Per-view cache of resolved classes for GetClass, None results included. It is emptied
        /// whenever SetEntry changes an entry.
        /// </summary>
        private readonly Dictionary<PhotonView, ClassType> _classByView = new Dictionary<PhotonView, ClassType>();
        /// <summary>
        /// Number of ledger entries per class, kept in step with _byId by SetEntry so
        /// HasClassInRoom, CountOf and the cap checks need not scan the ledger. None is never
        /// counted.
        /// </summary>
        private readonly Dictionary<ClassType, int> _countByType = new Dictionary<ClassType, int>();

        /// <summary>
        /// Counts ids with an entry, not players present. Entries stay until Clear, so ids whose
        /// players are gone still count toward IsFull.
        /// </summary>
        public int Count => _byId.Count;

        /// <summary>
        /// Resets all five maps together. Clearing only some would leave claims, cached classes or
        /// counts that no longer match the ledger.
        /// </summary>
        public void Clear()
        {
            _byId.Clear();
            _idByView.Clear();
            _classByView.Clear();
            _claimById.Clear();
            _countByType.Clear();
        }

        /// <summary>
        /// Single write path for the ledger. It keeps the counts and the cache consistent with
        /// _byId.
        /// </summary>
        private void SetEntry(string id, ClassType type)
        {
            // Writing the class an id already has is a no-op, which leaves the counts unchanged
            // and keeps the cache.
            if (_byId.TryGetValue(id, out var previous) && previous == type) return;
            if (_byId.TryGetValue(id, out previous) && previous != ClassType.None)
            {
                // Takes the old class off its count, floored at zero. Example: changing an id from
                // Doctor to Scout moves Doctor's count from 2 to 1 and Scout's from 0 to 1.
                _countByType[previous] = Mathf.Max(0, (_countByType.TryGetValue(previous, out var old) ? old : 0) - 1);
            }
            _byId[id] = type;
            if (type != ClassType.None)
            {
                // The count goes up only for a real class, so an entry of None adds to no count.
                _countByType[type] = (_countByType.TryGetValue(type, out var current) ? current : 0) + 1;
            }
            // Any cached per-view result may now be stale, since a view whose id had no entry
            // cached None. The whole cache is therefore dropped rather than one item.
            _classByView.Clear();
        }

        /// <summary>
        /// True when at least one ledger entry holds this class, whether or not its player is still
        /// present.
        /// </summary>
        public bool HasClassInRoom(ClassType type) =>
            _countByType.TryGetValue(type, out var count) && count > 0;

        public bool TryGet(string id, out ClassType type)
        {
            type = ClassType.None;
            // A null or empty id yields false with type None, so callers can pass IdOf's result
            // straight in even when it failed.
            return !string.IsNullOrEmpty(id) && _byId.TryGetValue(id, out type);
        }

        /// <summary>
        /// Resolves the ledger id for a character and binds it to the character's view. A view that
        /// is already bound returns its id at once. Otherwise candidates from HostApi are tried in
        /// order, and the first one that is unclaimed, claimed by this same viewKey, or claimed by
        /// someone no longer active is taken. Returns null when there is no view or no candidate.
        /// </summary>
        public string IdOf(Character character)
        {
            if (character == null) return null;
            var view = character.photonView;
            if (view == null) return null;
            // 与 view 的绑定一旦建立就沿用。
            if (_idByView.TryGetValue(view, out var cached)) return cached;
            // Identity used for claims: the owner's actor number, or the negated ViewID for an
            // ownerless view, so the two kinds stay apart. Example: owner actor 4 gives 4; no
            // owner with ViewID 1001 gives -1001.
            var viewKey = view.Owner != null ? view.Owner.ActorNumber : -view.ViewID;
            var candidates = new List<string>(4);
            HostApi.FillStableIdCandidates(character, candidates);
            // With no candidate, nothing is bound or claimed, so the next call tries again.
            if (candidates.Count == 0) return null;

            string id = null;
            // Example: candidates are [s1, s2], s1 is claimed by actor 3 who is still in the room,
            // and the caller is actor 5. s1 is skipped and s2 is taken. Had actor 3 left, s1 would
            // be taken and actor 5 would inherit its class.
            for (int i = 0; i < candidates.Count; i++)
            {
                var candidate = candidates[i];
                // 同一标识若仍属于仍在房间/场景中的另一主体，不得继承其账本项。
                if (!_claimById.TryGetValue(candidate, out var claimKey) ||
                    claimKey == viewKey || !IsClaimActive(claimKey))
                {
                    id = candidate;
                    break;
                }
            }

            if (string.IsNullOrEmpty(id))
            {
                // 所有候选都被占用时，退回到 ActorNumber / ViewID。
                id = view.Owner != null ? "a:" + view.Owner.ActorNumber
                                        : "v:" + view.ViewID;
            }
            // The binding and the claim are written together. A claim is overwritten when a
            // different view takes an id whose previous claimer is no longer active.
            _idByView[view] = id;
            _claimById[id] = viewKey;
            // The candidate list is logged only when there was more than one candidate, to show
            // which one won.
            if (candidates.Count > 1)
                Plugin.Log.LogInfo($"[ClassLedger] 稳定标识：{Nick(character)} → {id}（候选：{string.Join(" | ", candidates)}）");
            else
                Plugin.Log.LogInfo($"[ClassLedger] 稳定标识：{Nick(character)} → {id}");
            return id;
        }

        /// <summary>
        /// Decides whether an existing claim still keeps others off an id. A positive key is an
        /// actor number checked against the current room; a negative key is a negated ViewID
        /// checked with PhotonView.Find.
        /// </summary>
        private static bool IsClaimActive(int claimKey)
        {
            // A key of zero is treated as active, so such a claim keeps blocking.
            if (claimKey == 0) return true;
            if (claimKey > 0)
            {
                var room = PhotonNetwork.CurrentRoom;
                // Outside a room every actor claim counts as active, so IdOf will not move an id
                // to another player while there is no room to check against.
                return room == null || room.GetPlayer(claimKey, false) != null;
            }
            // An ownerless claim lasts as long as a view with that ViewID can still be found.
            return PhotonView.Find(-claimKey) != null;
        }

        /// <summary>优先读本地缓存；未命中时查账本一次并缓存结果。</summary>
        public ClassType GetClass(Character character)
        {
            // A null character or view gives None without caching. Because None is cached too, a
            // view with no entry keeps reading None until the next SetEntry or Clear empties the
            // cache.
            if (character == null) return ClassType.None;
            var view = character.photonView;
            if (view == null) return ClassType.None;
            if (_classByView.TryGetValue(view, out var cached)) return cached;
            // Goes through IdOf, so the first lookup for a view also binds it to an id and may
            // claim that id.
            var resolved = TryGet(IdOf(character), out var known) ? known : ClassType.None;
            // Cached under the view, not the id, so two views bound to one id each keep their own
            // entry.
            _classByView[view] = resolved;
            return resolved;
        }

        // ============ 名额上限 ============
        // 0 = 不限；任一已启用职业不限时整体不限，
        // 否则总容量 = 各已启用职业上限之和。

        public int TotalCapacity()
        {
            // Adds up MaxPlayers for each enabled class, returning int.MaxValue as soon as any
            // enabled class has a max of 0 (MaxOf turns negatives into 0). Example: with Explorer
            // 2 and Doctor 3 enabled and all else off, the total is 5; enabling Leader with max 0
            // makes it int.MaxValue. Disabled classes add nothing, whatever their max.
            int total = 0;

            if (ModConfig.Explorer.Enabled.Value)
            {
                int max = MaxOf(ClassType.Explorer);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Leader.Enabled.Value)
            {
                int max = MaxOf(ClassType.Leader);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Logistician.Enabled.Value)
            {
                int max = MaxOf(ClassType.Logistician);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Doctor.Enabled.Value)
            {
                int max = MaxOf(ClassType.Doctor);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Assassin.Enabled.Value)
            {
                int max = MaxOf(ClassType.Assassin);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Pandora.Enabled.Value)
            {
                int max = MaxOf(ClassType.Pandora);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Necromancer.Enabled.Value)
            {
                int max = MaxOf(ClassType.Necromancer);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.M.Enabled.Value)
            {
                int max = MaxOf(ClassType.M);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Savage.Enabled.Value)
            {
                int max = MaxOf(ClassType.Savage);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Scout.Enabled.Value)
            {
                int max = MaxOf(ClassType.Scout);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.StandardBearer.Enabled.Value)
            {
                int max = MaxOf(ClassType.StandardBearer);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Dancer.Enabled.Value)
            {
                int max = MaxOf(ClassType.Dancer);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Daihao.Enabled.Value)
            {
                int max = MaxOf(ClassType.Daihao);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Saint.Enabled.Value)
            {
                int max = MaxOf(ClassType.Saint);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Mage.Enabled.Value)
            {
                int max = MaxOf(ClassType.Mage);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Challenger.Enabled.Value)
            {
                int max = MaxOf(ClassType.Challenger);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.MasterChef.Enabled.Value)
            {
                int max = MaxOf(ClassType.MasterChef);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Cook.Enabled.Value)
            {
                int max = MaxOf(ClassType.Cook);
                if (max <= 0) return int.MaxValue;
                total += max;
            }

            if (ModConfig.Pacifist.Enabled.Value)
            {
                int max = MaxOf(ClassType.Pacifist);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Hamster.Enabled.Value)
            {
                int max = MaxOf(ClassType.Hamster);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Firefighter.Enabled.Value)
            {
                int max = MaxOf(ClassType.Firefighter);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Narcissist.Enabled.Value)
            {
                int max = MaxOf(ClassType.Narcissist);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.LoneWolf.Enabled.Value)
            {
                int max = MaxOf(ClassType.LoneWolf);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Gunner.Enabled.Value)
            {
                int max = MaxOf(ClassType.Gunner);
                if (max <= 0) return int.MaxValue;
                total += max;
            }
            if (ModConfig.Band.Enabled.Value)
            {
                int max = MaxOf(ClassType.Band);
                if (max <= 0) return int.MaxValue;
                total += max;
            }

            // While MilesSoul can't be drawn, only the players who already hold it count.
            if (ModConfig.MilesSoul.Enabled.Value && !MilesSoulSelectableNow())
            {
                // Example: MilesSoul is enabled with max 4 but cannot be drawn, and one player
                // holds it, so 1 is added rather than 4. In this branch a max of 0 does not make
                // the total unlimited.
                total += CountOf(ClassType.MilesSoul);
            }
            else if (ModConfig.MilesSoul.Enabled.Value)
            {
                int max = MaxOf(ClassType.MilesSoul);
                if (max <= 0) return int.MaxValue;
                total += max;
            }

            if (ModConfig.Qu.Enabled.Value)
            {
                int max = MaxOf(ClassType.Qu);
                if (max <= 0) return int.MaxValue;
                total += max;
            }

            if (ModConfig.Astronaut.Enabled.Value)
            {
                int max = MaxOf(ClassType.Astronaut);
                if (max <= 0) return int.MaxValue;
                total += max;
            }

            if (ModConfig.Langwang.Enabled.Value)
            {
                int max = MaxOf(ClassType.Langwang);
                if (max <= 0) return int.MaxValue;
                total += max;
            }

            if (ModConfig.Programmer.Enabled.Value)
            {
                int max = MaxOf(ClassType.Programmer);
                if (max <= 0) return int.MaxValue;
                total += max;
            }

            // With nothing enabled the total is 0, so IsFull returns true even for an empty
            // ledger.
            return total;
        }

        public bool IsFull()
        {
            // Compares ledger entries with the capacity derived from config. Entries that
            // ForceAssign adds past a cap raise Count the same way.
            return Count >= TotalCapacity();
        }
        /// <summary>
        /// 给角色分配一个职业并写入账本。
        /// 随机模式下优先补齐未达 MinPlayers 的职业，再按权重挑选；否则按配置顺序挑选第一个未满职业。
        /// 所有职业已满时不分配。
        /// </summary>
        public ClassType Assign(Character character)
        {
            // There is no check for an existing entry. A character that already has a class may be
            // given another, and SetEntry moves the count from the old class to the new one. Caps
            // are applied per class by the pickers, not through IsFull.
            var id = IdOf(character);
            if (string.IsNullOrEmpty(id)) return ClassType.None;

            // The enabled list is rebuilt from config on each call, so MilesSoul drops out once
            // MilesSoulSelectableNow turns false.
            var enabled = GetEnabledClasses();
            if (enabled.Count == 0) return ClassType.None;

            ClassType pick = ModConfig.General.RandomAssign.Value
                ? PickByWeight(enabled)   // 尊重各职业权重
                : PickInOrder(enabled);   // 按配置顺序分配

            // None here means every enabled class is at its cap. Nothing is written, so a later
            // call can try again once counts or config change.
            if (pick == ClassType.None)
            {
                Plugin.Log.LogInfo($"[ClassLedger] 所有职业名额已满，{Nick(character)} 本次不分配职业。");
                return ClassType.None;
            }

            SetEntry(id, pick);
            Plugin.Log.LogInfo($"[ClassLedger] 分配职业：{Nick(character)} → {Describe(pick)}");
            return pick;
        }

        /// <summary>
        /// 给单个已有职业的玩家重新随机一个职业。
        /// 排除旧职业，只在仍有名额的已启用职业中按权重挑选，因此结果必然与旧职业不同。
        /// 返回是否成功改动。
        /// </summary>
        public bool TryReassign(Character character, out ClassType oldType, out ClassType newType)
        {
            // Both outs start as None so every failure path reports no change. Only caps and
            // weights matter here; MinPlayers is not considered.
            oldType = ClassType.None;
            newType = ClassType.None;

            var id = IdOf(character);
            if (string.IsNullOrEmpty(id)) return false;
            // A character with no ledger entry cannot be reassigned; only Assign or ForceAssign
            // give a first class.
            if (!_byId.TryGetValue(id, out oldType)) return false;

            var pool = new List<ClassType>();
            foreach (var t in GetEnabledClasses())
            {
                if (t == oldType) continue;                        // 排除当前职业
                // The player's own entry is counted only under oldType, which is excluded, so it
                // never fills a candidate's cap.
                if (IsCapped(t, CountOf(t))) continue;              // 排除已满的职业
                pool.Add(t);
            }
            if (pool.Count == 0) return false;                       // 没有可用职业

            // If the pool's total weight is 0, WeightedPick falls back to a uniform pick, so a
            // pool of classes all weighted 0 still yields one.
            newType = WeightedPick(pool);
            if (newType == ClassType.None) return false;
            SetEntry(id, newType);
            return true;
        }

        /// <summary>
        /// 管理员强制指派：给 character 指定某个职业。不会顶掉其它玩家，也不受
        /// 名额上限限制。返回是否成功改动（写入）。房主调用。
        /// </summary>
        public bool ForceAssign(Character character, ClassType type)
        {
            // Ignores caps and the enabled list, so a disabled or full class can be set. The count
            // may then exceed MaxPlayers, and later pickers treat that class as capped. Returns
            // false for None, an unresolved id, or the class the entry already has.
            if (type == ClassType.None) return false;
            var id = IdOf(character);
            if (string.IsNullOrEmpty(id)) return false;
            if (_byId.TryGetValue(id, out var current) && current == type) return false;
            SetEntry(id, type);
            return true;
        }

        /// <summary>
        /// Log label of nickname and actor number, or "?" when the character, view or owner is
        /// missing.
        /// </summary>
        private static string Nick(Character character)
        {
            if (character == null || character.photonView == null || character.photonView.Owner == null) return "?";
            return $"{character.photonView.Owner.NickName}(#{character.photonView.Owner.ActorNumber})";
        }

        /// <summary>
        /// The order of this list is the order PickInOrder walks, so moving an entry changes which
        /// class fills first when random assign is off. MilesSoul is left out while it cannot be
        /// drawn, which keeps it from Assign and TryReassign but not from ForceAssign.
        /// </summary>
        private static List<ClassType> GetEnabledClasses()
        {
            var list = new List<ClassType>();
            if (ModConfig.Explorer.Enabled.Value) list.Add(ClassType.Explorer);
            if (ModConfig.Leader.Enabled.Value) list.Add(ClassType.Leader);
            if (ModConfig.Logistician.Enabled.Value) list.Add(ClassType.Logistician);
            if (ModConfig.Doctor.Enabled.Value) list.Add(ClassType.Doctor);
            if (ModConfig.Assassin.Enabled.Value) list.Add(ClassType.Assassin);
            if (ModConfig.Pandora.Enabled.Value) list.Add(ClassType.Pandora);
            if (ModConfig.Necromancer.Enabled.Value) list.Add(ClassType.Necromancer);
            if (ModConfig.M.Enabled.Value) list.Add(ClassType.M);
            if (ModConfig.Savage.Enabled.Value) list.Add(ClassType.Savage);
            if (ModConfig.Scout.Enabled.Value) list.Add(ClassType.Scout);
            if (ModConfig.StandardBearer.Enabled.Value) list.Add(ClassType.StandardBearer);
            if (ModConfig.Dancer.Enabled.Value) list.Add(ClassType.Dancer);
            if (ModConfig.Daihao.Enabled.Value) list.Add(ClassType.Daihao);
            if (ModConfig.Saint.Enabled.Value) list.Add(ClassType.Saint);
            if (ModConfig.Mage.Enabled.Value) list.Add(ClassType.Mage);
            if (ModConfig.Challenger.Enabled.Value) list.Add(ClassType.Challenger);
            if (ModConfig.MasterChef.Enabled.Value) list.Add(ClassType.MasterChef);
            if (ModConfig.Cook.Enabled.Value) list.Add(ClassType.Cook);
            if (ModConfig.Pacifist.Enabled.Value) list.Add(ClassType.Pacifist);
            if (ModConfig.Hamster.Enabled.Value) list.Add(ClassType.Hamster);
            if (ModConfig.Firefighter.Enabled.Value) list.Add(ClassType.Firefighter);
            if (ModConfig.Narcissist.Enabled.Value) list.Add(ClassType.Narcissist);
            if (ModConfig.LoneWolf.Enabled.Value) list.Add(ClassType.LoneWolf);
            if (ModConfig.Gunner.Enabled.Value) list.Add(ClassType.Gunner);
            if (ModConfig.Band.Enabled.Value) list.Add(ClassType.Band);
            if (ModConfig.MilesSoul.Enabled.Value && MilesSoulSelectableNow())
                list.Add(ClassType.MilesSoul);
            if (ModConfig.Qu.Enabled.Value) list.Add(ClassType.Qu);
            if (ModConfig.Astronaut.Enabled.Value) list.Add(ClassType.Astronaut);
            if (ModConfig.Langwang.Enabled.Value) list.Add(ClassType.Langwang);
            if (ModConfig.Programmer.Enabled.Value) list.Add(ClassType.Programmer);
            return list;
        }
        /// <summary>
        /// True when BeachOnly is off, or when it is on and HostClassManager.MilesPastBeach returns
        /// false.
        /// </summary>
        private static bool MilesSoulSelectableNow() =>
            !ModConfig.MilesSoul.BeachOnly.Value || !HostClassManager.MilesPastBeach();

        // ============ 内部：按权重或配置顺序挑选 ============

        private int CountOf(ClassType type)
        {
            // A missing key means no entries of that class and reads as 0.
            return _countByType.TryGetValue(type, out var count) ? count : 0;
        }

        /// <summary>
        /// A max of 0 means unlimited, so a class is capped only when its max is positive and
        /// current has reached it. Example: max 2 with current 2 is capped; max 0 with current 10
        /// is not.
        /// </summary>
        private static bool IsCapped(ClassType type, int current)
        {
            var max = MaxOf(type);
            return max > 0 && current >= max;
        }

        // 随机挑选：先补齐所有未达 MinPlayers 底线的职业，
        // 再在还没满员（或无上限）的职业里按 Weight 加权随机。
        // 全部满员 → 返回 None，暂不分配。
        private ClassType PickByWeight(List<ClassType> enabled)
        {
            // Example: Doctor has min 1 and no holders, and Scout has min 0, so lacking is
            // [Doctor] and Doctor is chosen whatever the weights. Once every minimum is met,
            // lacking is empty and the whole enabled list is weighed.
            var lacking = new List<ClassType>();
            foreach (var t in enabled)
            {
                int min = MinOf(t);
                int cur = CountOf(t);
                // A class whose min is above its max stops being lacking once it is capped, so
                // such a min cannot hold back the other classes forever.
                if (cur < min && !IsCapped(t, cur)) lacking.Add(t);
            }

            var pool = lacking.Count > 0 ? lacking : enabled;

            // 过滤掉已满员的职业，只留有候选资格的
            var eligible = new List<ClassType>();
            foreach (var t in pool)
            {
                // Lacking classes have already passed the cap test; this filter matters when the
                // pool falls back to the full enabled list.
                if (!IsCapped(t, CountOf(t))) eligible.Add(t);
            }
            if (eligible.Count == 0) return ClassType.None;

            return WeightedPick(eligible);
        }

        // 顺序挑选：按配置顺序依次找第一个未满职业
        private ClassType PickInOrder(List<ClassType> enabled)
        {
            // Weights and MinPlayers play no part here. The first class in GetEnabledClasses order
            // that is not capped wins, so an uncapped class early in the list takes every later
            // player.
            foreach (var type in enabled)
            {
                if (IsCapped(type, CountOf(type))) continue;   // 这类已满，顺延下一类
                return type;
            }
            return ClassType.None;
        }

        // 按各候选职业的 Weight 做加权随机；总权重为 0 时退化为均匀随机
        private ClassType WeightedPick(List<ClassType> pool)
        {
            // WeightOf clamps weights to zero or more. Example: with Explorer 1 and Doctor 3 the
            // total is 4 and r is 0 to 3; r 0 gives Explorer and r 1 to 3 give Doctor, three times
            // in four.
            int total = 0;
            foreach (var t in pool) total += WeightOf(t);
            // Unity's integer Random.Range excludes the upper bound, so the index stays inside the
            // list. The pool must be non-empty, which both callers check first.
            if (total <= 0) return pool[UnityEngine.Random.Range(0, pool.Count)];

            int r = UnityEngine.Random.Range(0, total);
            int acc = 0;
            foreach (var t in pool)
            {
                // A class with weight 0 adds nothing to acc, so its range is empty and it can
                // never be the one that holds r.
                acc += WeightOf(t);
                if (r < acc) return t;
            }
            // acc ends at total and r is below total, so the loop returns before this point
            // whenever total is positive.
            return pool[pool.Count - 1];
        }

        /// <summary>
        /// Negative configured weights count as 0. Any class without a case, None included, weighs
        /// 0.
        /// </summary>
        private static int WeightOf(ClassType type)
        {
            switch (type)
            {
                case ClassType.Explorer: return Mathf.Max(0, ModConfig.Explorer.Weight.Value);
                case ClassType.Leader: return Mathf.Max(0, ModConfig.Leader.Weight.Value);
                case ClassType.Logistician: return Mathf.Max(0, ModConfig.Logistician.Weight.Value);
                case ClassType.Doctor: return Mathf.Max(0, ModConfig.Doctor.Weight.Value);
                case ClassType.Assassin: return Mathf.Max(0, ModConfig.Assassin.Weight.Value);
                case ClassType.Pandora: return Mathf.Max(0, ModConfig.Pandora.Weight.Value);
                case ClassType.Necromancer: return Mathf.Max(0, ModConfig.Necromancer.Weight.Value);
                case ClassType.M: return Mathf.Max(0, ModConfig.M.Weight.Value);
                case ClassType.Savage: return Mathf.Max(0, ModConfig.Savage.Weight.Value);
                case ClassType.Scout: return Mathf.Max(0, ModConfig.Scout.Weight.Value);
                case ClassType.StandardBearer: return Mathf.Max(0, ModConfig.StandardBearer.Weight.Value);
                case ClassType.Dancer: return Mathf.Max(0, ModConfig.Dancer.Weight.Value);
                case ClassType.Daihao: return Mathf.Max(0, ModConfig.Daihao.Weight.Value);
                case ClassType.Saint: return Mathf.Max(0, ModConfig.Saint.Weight.Value);
                case ClassType.Mage: return Mathf.Max(0, ModConfig.Mage.Weight.Value);
                case ClassType.Challenger: return Mathf.Max(0, ModConfig.Challenger.Weight.Value);
                case ClassType.MasterChef: return Mathf.Max(0, ModConfig.MasterChef.Weight.Value);
                case ClassType.Cook: return Mathf.Max(0, ModConfig.Cook.Weight.Value);
                case ClassType.Pacifist: return Mathf.Max(0, ModConfig.Pacifist.Weight.Value);
                case ClassType.Hamster: return Mathf.Max(0, ModConfig.Hamster.Weight.Value);
                case ClassType.Firefighter: return Mathf.Max(0, ModConfig.Firefighter.Weight.Value);
                case ClassType.Narcissist: return Mathf.Max(0, ModConfig.Narcissist.Weight.Value);
                case ClassType.LoneWolf: return Mathf.Max(0, ModConfig.LoneWolf.Weight.Value);
                case ClassType.Gunner: return Mathf.Max(0, ModConfig.Gunner.Weight.Value);
                case ClassType.Band: return Mathf.Max(0, ModConfig.Band.Weight.Value);
                case ClassType.MilesSoul: return Mathf.Max(0, ModConfig.MilesSoul.Weight.Value);
                case ClassType.Qu: return Mathf.Max(0, ModConfig.Qu.Weight.Value);
                case ClassType.Astronaut: return Mathf.Max(0, ModConfig.Astronaut.Weight.Value);
                case ClassType.Langwang: return Mathf.Max(0, ModConfig.Langwang.Weight.Value);
                case ClassType.Programmer: return Mathf.Max(0, ModConfig.Programmer.Weight.Value);
                default: return 0;
            }
        }

        /// <summary>
        /// A negative MaxPlayers becomes 0, which everywhere in this class means no cap; unknown
        /// types also get 0.
        /// </summary>
        private static int MaxOf(ClassType type)
        {
            switch (type)
            {
                case ClassType.Explorer: return Mathf.Max(0, ModConfig.Explorer.MaxPlayers.Value);
                case ClassType.Leader: return Mathf.Max(0, ModConfig.Leader.MaxPlayers.Value);
                case ClassType.Logistician: return Mathf.Max(0, ModConfig.Logistician.MaxPlayers.Value);
                case ClassType.Doctor: return Mathf.Max(0, ModConfig.Doctor.MaxPlayers.Value);
                case ClassType.Assassin: return Mathf.Max(0, ModConfig.Assassin.MaxPlayers.Value);
                case ClassType.Pandora: return Mathf.Max(0, ModConfig.Pandora.MaxPlayers.Value);
                case ClassType.Necromancer: return Mathf.Max(0, ModConfig.Necromancer.MaxPlayers.Value);
                case ClassType.M: return Mathf.Max(0, ModConfig.M.MaxPlayers.Value);
                case ClassType.Savage: return Mathf.Max(0, ModConfig.Savage.MaxPlayers.Value);
                case ClassType.Scout: return Mathf.Max(0, ModConfig.Scout.MaxPlayers.Value);
                case ClassType.StandardBearer: return Mathf.Max(0, ModConfig.StandardBearer.MaxPlayers.Value);
                case ClassType.Dancer: return Mathf.Max(0, ModConfig.Dancer.MaxPlayers.Value);
                case ClassType.Daihao: return Mathf.Max(0, ModConfig.Daihao.MaxPlayers.Value);
                case ClassType.Saint: return Mathf.Max(0, ModConfig.Saint.MaxPlayers.Value);
                case ClassType.Mage: return Mathf.Max(0, ModConfig.Mage.MaxPlayers.Value);
                case ClassType.Challenger: return Mathf.Max(0, ModConfig.Challenger.MaxPlayers.Value);
                case ClassType.MasterChef: return Mathf.Max(0, ModConfig.MasterChef.MaxPlayers.Value);
                case ClassType.Cook: return Mathf.Max(0, ModConfig.Cook.MaxPlayers.Value);
                case ClassType.Pacifist: return Mathf.Max(0, ModConfig.Pacifist.MaxPlayers.Value);
                case ClassType.Hamster: return Mathf.Max(0, ModConfig.Hamster.MaxPlayers.Value);
                case ClassType.Firefighter: return Mathf.Max(0, ModConfig.Firefighter.MaxPlayers.Value);
                case ClassType.Narcissist: return Mathf.Max(0, ModConfig.Narcissist.MaxPlayers.Value);
                case ClassType.LoneWolf: return Mathf.Max(0, ModConfig.LoneWolf.MaxPlayers.Value);
                case ClassType.Gunner: return Mathf.Max(0, ModConfig.Gunner.MaxPlayers.Value);
                case ClassType.Band: return Mathf.Max(0, ModConfig.Band.MaxPlayers.Value);
                case ClassType.MilesSoul: return Mathf.Max(0, ModConfig.MilesSoul.MaxPlayers.Value);
                case ClassType.Qu: return Mathf.Max(0, ModConfig.Qu.MaxPlayers.Value);
                case ClassType.Astronaut: return Mathf.Max(0, ModConfig.Astronaut.MaxPlayers.Value);
                case ClassType.Langwang: return Mathf.Max(0, ModConfig.Langwang.MaxPlayers.Value);
                case ClassType.Programmer: return Mathf.Max(0, ModConfig.Programmer.MaxPlayers.Value);
                default: return 0;
            }
        }

        /// <summary>
        /// Clamped at 0 so that a negative MinPlayers never marks a class as lacking.
        /// </summary>
        private static int MinOf(ClassType type)
        {
            switch (type)
            {
                case ClassType.Explorer: return Mathf.Max(0, ModConfig.Explorer.MinPlayers.Value);
                case ClassType.Leader: return Mathf.Max(0, ModConfig.Leader.MinPlayers.Value);
                case ClassType.Logistician: return Mathf.Max(0, ModConfig.Logistician.MinPlayers.Value);
                case ClassType.Doctor: return Mathf.Max(0, ModConfig.Doctor.MinPlayers.Value);
                case ClassType.Assassin: return Mathf.Max(0, ModConfig.Assassin.MinPlayers.Value);
                case ClassType.Pandora: return Mathf.Max(0, ModConfig.Pandora.MinPlayers.Value);
                case ClassType.Necromancer: return Mathf.Max(0, ModConfig.Necromancer.MinPlayers.Value);
                case ClassType.M: return Mathf.Max(0, ModConfig.M.MinPlayers.Value);
                case ClassType.Savage: return Mathf.Max(0, ModConfig.Savage.MinPlayers.Value);
                case ClassType.Scout: return Mathf.Max(0, ModConfig.Scout.MinPlayers.Value);
                case ClassType.StandardBearer: return Mathf.Max(0, ModConfig.StandardBearer.MinPlayers.Value);
                case ClassType.Dancer: return Mathf.Max(0, ModConfig.Dancer.MinPlayers.Value);
                case ClassType.Daihao: return Mathf.Max(0, ModConfig.Daihao.MinPlayers.Value);
                case ClassType.Saint: return Mathf.Max(0, ModConfig.Saint.MinPlayers.Value);
                case ClassType.Mage: return Mathf.Max(0, ModConfig.Mage.MinPlayers.Value);
                case ClassType.Challenger: return Mathf.Max(0, ModConfig.Challenger.MinPlayers.Value);
                case ClassType.MasterChef: return Mathf.Max(0, ModConfig.MasterChef.MinPlayers.Value);
                case ClassType.Cook: return Mathf.Max(0, ModConfig.Cook.MinPlayers.Value);
                case ClassType.Pacifist: return Mathf.Max(0, ModConfig.Pacifist.MinPlayers.Value);
                case ClassType.Hamster: return Mathf.Max(0, ModConfig.Hamster.MinPlayers.Value);
                case ClassType.Firefighter: return Mathf.Max(0, ModConfig.Firefighter.MinPlayers.Value);
                case ClassType.Narcissist: return Mathf.Max(0, ModConfig.Narcissist.MinPlayers.Value);
                case ClassType.LoneWolf: return Mathf.Max(0, ModConfig.LoneWolf.MinPlayers.Value);
                case ClassType.Gunner: return Mathf.Max(0, ModConfig.Gunner.MinPlayers.Value);
                case ClassType.Band: return Mathf.Max(0, ModConfig.Band.MinPlayers.Value);
                case ClassType.MilesSoul: return Mathf.Max(0, ModConfig.MilesSoul.MinPlayers.Value);
                case ClassType.Qu: return Mathf.Max(0, ModConfig.Qu.MinPlayers.Value);
                case ClassType.Astronaut: return Mathf.Max(0, ModConfig.Astronaut.MinPlayers.Value);
                case ClassType.Langwang: return Mathf.Max(0, ModConfig.Langwang.MinPlayers.Value);
                case ClassType.Programmer: return Mathf.Max(0, ModConfig.Programmer.MinPlayers.Value);
                default: return 0;
            }
        }

        /// <summary>
        /// Chinese display name. Any value without a case, None included, gets the default label.
        /// </summary>
        public static string Describe(ClassType type)
        {
            switch (type)
            {
                case ClassType.Explorer: return "先驱";
                case ClassType.Leader: return "领袖";
                case ClassType.Logistician: return "后勤";
                case ClassType.Doctor: return "医生";
                case ClassType.Assassin: return "刺客";
                case ClassType.Pandora: return "潘多拉之子";
                case ClassType.Necromancer: return "死灵法师";
                case ClassType.M: return "M";
                case ClassType.Savage: return "野人";
                case ClassType.Scout: return "童军";
                case ClassType.StandardBearer: return "旗手";
                case ClassType.Dancer: return "舞王";
                case ClassType.Daihao: return "待皓";
                case ClassType.Saint: return "圣人";
                case ClassType.Mage: return "法师";
                case ClassType.Challenger: return "挑战者";
                case ClassType.MasterChef: return "特级厨师";
                case ClassType.Cook: return "炊事员";
                case ClassType.Pacifist: return "和平主义者";
                case ClassType.Hamster: return "仓鼠";
                case ClassType.Firefighter: return "救火队员";
                case ClassType.Narcissist: return "自恋狂";
                case ClassType.LoneWolf: return "独狼";
                case ClassType.Gunner: return "炮手";
                case ClassType.Band: return "乐队成员";
                case ClassType.MilesSoul: return "迈尔斯残魂";
                case ClassType.Qu: return "区";
                case ClassType.Astronaut: return "太空人";
                case ClassType.Langwang: return "榔王";
                case ClassType.Programmer: return "程序员";
                default: return "无职业";
            }
        }

        /// <summary>
        /// English display name, with "None" as the default for any value without a case.
        /// </summary>
        public static string DescribeEnglish(ClassType type)
        {
            switch (type)
            {
                case ClassType.Explorer: return "Explorer";
                case ClassType.Leader: return "Leader";
                case ClassType.Logistician: return "Logistician";
                case ClassType.Doctor: return "Doctor";
                case ClassType.Assassin: return "Assassin";
                case ClassType.Pandora: return "Pandora's Child";
                case ClassType.Necromancer: return "Necromancer";
                case ClassType.M: return "M";
                case ClassType.Savage: return "Savage";
                case ClassType.Scout: return "Scout";
                case ClassType.StandardBearer: return "StandardBearer";
                case ClassType.Dancer: return "Dancer";
                case ClassType.Daihao: return "Daihao";
                case ClassType.Saint: return "Saint";
                case ClassType.Mage: return "Mage";
                case ClassType.Challenger: return "Challenger";
                case ClassType.MasterChef: return "MasterChef";
                case ClassType.Cook: return "Cook";
                case ClassType.Pacifist: return "Pacifist";
                case ClassType.Hamster: return "Hamster";
                case ClassType.Firefighter: return "Firefighter";
                case ClassType.Narcissist: return "Narcissist";
                case ClassType.LoneWolf: return "LoneWolf";
                case ClassType.Gunner: return "Gunner";
                case ClassType.Band: return "Band";
                case ClassType.MilesSoul: return "MilesSoul";
                case ClassType.Qu: return "Qu";
                case ClassType.Astronaut: return "Astronaut";
                case ClassType.Langwang: return "Langwang";
                case ClassType.Programmer: return "Programmer";
                default: return "None";
            }
        }

        /// <summary>
        /// Cache indexed by the enum's integer value; only values 1 to 63 are ever stored.
        /// </summary>
        private static readonly string[] _bilingualNames = new string[64];
        // 双语名称只在首次显示时组合并缓存。
        public static string DescribeBilingual(ClassType type)
        {
            // Non-positive values return the fixed None label without caching, and values of 64 or
            // more are rebuilt on each call and never stored. Any value in between is built once
            // from DescribeEnglish and Describe joined by " · ", then served from the array.
            int i = (int)type;
            if (i > 0 && i < _bilingualNames.Length && _bilingualNames[i] != null)
                return _bilingualNames[i];
            string name = i <= 0 ? "None · 无职业"
                                 : DescribeEnglish(type) + " · " + Describe(type);
            if (i > 0 && i < _bilingualNames.Length) _bilingualNames[i] = name;
            return name;
        }
    }
}
