// Plays BepInEx and the game around the plugin: loads it with example/RollOfTheScout.cfg, opens a
// room of four players and drives the room's class ledger as the plugin's host-side code would.
using System;
using Photon.Pun;
using Photon.Realtime;
using RollOfTheScout;
using UnityEngine;

// BepInEx loads the plugin: its Config is RollOfTheScout.cfg, then the engine calls Awake.
new GameObject().AddComponent<Plugin>();
// Read only after AddComponent, because Awake is what stores a fresh ClassLedger in
// HostClassManager.Ledger.
var ledger = HostClassManager.Ledger;

var room = new Room();
PhotonNetwork.CurrentRoom = room;
// Registers the player in the room under its actor number and gives its view the id 1000 plus that
// number, so actor 5 gets view 1005.
Character Join(int actor, string nick, string userId)
{
    var player = new Player(actor, nick, userId);
    room.Players[actor] = player;
    return new Character(new PhotonView(1000 + actor, player));
}
// Carol's UserId is empty, so only "n:Carol" is offered as her stable id.
var characters = new[] { Join(1, "Alice", "user-alice"), Join(2, "Bob", "user-bob"), Join(3, "Carol", ""), Join(4, "Dave", "user-dave") };

Console.WriteLine("== Assign ==");
foreach (var character in characters)
    Console.WriteLine($"{character.photonView.Owner.NickName}: {ClassLedger.DescribeBilingual(ledger.Assign(character))}");

Console.WriteLine("== Bob leaves and rejoins as actor 5 ==");
// Leaving takes both steps: the player is removed from the room and the view is destroyed. The
// rejoin keeps UserId "user-bob", so the ledger finds Bob's earlier class under actor 5.
room.Players.Remove(2);
PhotonNetwork.Destroy(characters[1].photonView);
characters[1] = Join(5, "Bob", "user-bob");
Console.WriteLine($"Bob: {ClassLedger.DescribeBilingual(ledger.GetClass(characters[1]))}");

Console.WriteLine("== TryReassign Alice ==");
// Returns false when no other class is free; the out values carry the old and new classes.
Console.WriteLine(ledger.TryReassign(characters[0], out var oldType, out var newType)
    ? $"Alice: {ClassLedger.DescribeBilingual(oldType)} -> {ClassLedger.DescribeBilingual(newType)}"
    : "Alice: no other class is free");

Console.WriteLine("== ForceAssign Carol to Mage ==");
// ForceAssign ignores caps and the Enabled flag, and reports only whether the class changed.
Console.WriteLine($"written: {ledger.ForceAssign(characters[2], ClassType.Mage)}; Carol: {ClassLedger.DescribeBilingual(ledger.GetClass(characters[2]))}");

Console.WriteLine("== The players move past the beach; Erin joins ==");
MapSegment.Current = MapSegment.Beach + 1;
Console.WriteLine($"Erin: {ClassLedger.DescribeBilingual(ledger.Assign(Join(6, "Erin", "user-erin")))} (MilesSoul is no longer offered)");

Console.WriteLine("== Room ==");
Console.WriteLine($"TotalCapacity: {ledger.TotalCapacity()}, Count: {ledger.Count}, IsFull: {ledger.IsFull()}");
Console.WriteLine($"HasClassInRoom(Mage): {ledger.HasClassInRoom(ClassType.Mage)}, HasClassInRoom(Doctor): {ledger.HasClassInRoom(ClassType.Doctor)}");

Console.WriteLine("== Clear ==");
ledger.Clear();
Console.WriteLine($"Count: {ledger.Count}, Alice: {ClassLedger.DescribeBilingual(ledger.GetClass(characters[0]))}");
