/*
 * Exercises the plugin end to end: each test writes a cfg, runs Plugin.Awake through Start, joins
 * Photon players and checks what the new ClassLedger assigns. Start resets the room and map
 * segment because PhotonNetwork, MapSegment, ModConfig and HostClassManager are static and would
 * otherwise carry state over from the previous test. Join and Leave model a player entering and
 * disconnecting, which the stable-id tests rely on.
 */
using System;
using System.IO;
using System.Text;
using BepInEx;
using Photon.Pun;
using Photon.Realtime;
using RollOfTheScout;
using UnityEngine;
using Xunit;

/// <summary>
/// The plugin as BepInEx and the game join it: Plugin.Awake with a cfg the test writes, then
/// HostClassManager.Ledger over the Photon and game stand-ins. One class, so the tests run one at a time.
/// </summary>
public class LedgerTests
{
    /// <summary>Loads the plugin with a cfg that enables only the given classes (all when none), then cfg.</summary>
    private static ClassLedger Start(string cfg, params ClassType[] enabled)
    {
        // Every non-None class missing from enabled gets an Enabled = false section placed ahead
        // of cfg. With Doctor and Scout enabled, that disables 28 of the 30 classes; an empty
        // enabled list disables none.
        var text = new StringBuilder();
        foreach (var type in Enum.GetValues<ClassType>())
        {
            if (enabled.Length > 0 && type != ClassType.None && Array.IndexOf(enabled, type) < 0)
                text.Append($"[{type}]\nEnabled = false\n");
        }
        // BepInEx reads the plugin cfg from Paths.ConfigPath, so pointing it at a temp folder
        // makes Awake load the file written on the next line.
        Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "RollOfTheScout.Tests")).FullName;
        File.WriteAllText(Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg"), text + cfg);
        PhotonNetwork.CurrentRoom = new Room();
        MapSegment.Current = MapSegment.Beach;
        new GameObject().AddComponent<Plugin>();
        return HostClassManager.Ledger;
    }

    private static Character Join(int actor, string nick, string userId = null)
    {
        // The ?? operator replaces only null, so passing an empty string keeps the UserId empty.
        var player = new Player(actor, nick, userId ?? "user-" + nick);
        PhotonNetwork.CurrentRoom.Players[actor] = player;
        return new Character(new PhotonView(1000 + actor, player));
    }

    private static void Leave(Character character)
    {
        // Both steps are needed to model a disconnect: the player leaves the room and the view is
        // destroyed.
        PhotonNetwork.CurrentRoom.Players.Remove(character.photonView.Owner.ActorNumber);
        PhotonNetwork.Destroy(character.photonView);
    }

    [Fact]
    public void AwakeBindsTheCfgWithDefaultsAndCreatesTheLedger()
    {
        var before = HostClassManager.Ledger;
        // Only some keys are given, so the asserts below also check the defaults for the rest.
        Start("# comment\n[General]\nRandomAssign = false\n[Doctor]\nWeight = 7\nMaxPlayers = 3\n[MilesSoul]\nBeachOnly = false\n");

        Assert.False(ModConfig.General.RandomAssign.Value);
        Assert.Equal(7, ModConfig.Doctor.Weight.Value);
        Assert.Equal(3, ModConfig.Doctor.MaxPlayers.Value);
        Assert.Equal(0, ModConfig.Doctor.MinPlayers.Value);
        Assert.True(ModConfig.Doctor.Enabled.Value);
        Assert.Equal(1, ModConfig.Scout.MaxPlayers.Value);
        Assert.False(ModConfig.MilesSoul.BeachOnly.Value);
        Assert.NotNull(Plugin.Log);
        Assert.NotNull(HostClassManager.Ledger);
        // Each Awake builds a new ledger rather than reusing the old one.
        Assert.NotSame(before, HostClassManager.Ledger);
    }

    [Fact]
    public void RandomAssignFillsMinimumsThenWeightsAndStopsAtTheCaps()
    {
        // Trace: A goes to Doctor, which is still below its minimum of 1. B goes to Scout because
        // Doctor weighs 0. C goes to Doctor because Scout has hit its cap of 1. D finds Doctor at
        // 2 of 2 and gets None. Running ten rounds means a single lucky random pick cannot pass
        // the test.
        var ledger = Start("[Doctor]\nMinPlayers = 1\nWeight = 0\nMaxPlayers = 2\n[Scout]\nWeight = 1\nMaxPlayers = 1\n",
            ClassType.Doctor, ClassType.Scout);
        for (int round = 0; round < 10; round++)
        {
            ledger.Clear();
            Assert.Equal(ClassType.Doctor, ledger.Assign(Join(1, "A")));   // below its minimum
            Assert.Equal(ClassType.Scout, ledger.Assign(Join(2, "B")));    // Doctor weighs 0
            Assert.Equal(ClassType.Doctor, ledger.Assign(Join(3, "C")));   // Scout is capped
            var late = Join(4, "D");
            Assert.Equal(ClassType.None, ledger.Assign(late));             // all capped
            Assert.Equal(3, ledger.Count);
            Assert.Equal(ClassType.None, ledger.GetClass(late));
        }
    }

    [Fact]
    public void InOrderAssignTakesTheFirstUncappedClassInConfigOrder()
    {
        // Scout has no cap, and the order follows the enum (Leader, Doctor, Scout), not the
        // argument order. The first two stop at the default cap of 1.
        var ledger = Start("[General]\nRandomAssign = false\n[Scout]\nMaxPlayers = 0\n",
            ClassType.Scout, ClassType.Leader, ClassType.Doctor);

        Assert.Equal(ClassType.Leader, ledger.Assign(Join(1, "A")));
        Assert.Equal(ClassType.Doctor, ledger.Assign(Join(2, "B")));
        Assert.Equal(ClassType.Scout, ledger.Assign(Join(3, "C")));
        Assert.Equal(ClassType.Scout, ledger.Assign(Join(4, "D")));
    }

    [Fact]
    public void StableIdsSurviveARejoinAndAreNotTakenWhileClaimed()
    {
        var ledger = Start("");
        var ann = Join(1, "Ann", "uid");
        var type = ledger.Assign(ann);
        Leave(ann);
        var back = Join(5, "Ann", "uid");
        // The rejoining player gets the same "u:uid" id, so the class follows her to actor 5.
        Assert.Equal("u:uid", ledger.IdOf(back));
        Assert.Equal(type, ledger.GetClass(back));

        // Ann's "u:uid" claim still holds, so Ben gets his next candidate.
        Assert.Equal("n:Ben", ledger.IdOf(Join(2, "Ben", "uid")));
        // Both "u:uid" and "n:Ben" are now claimed, so the id falls back to "a:" plus the actor
        // number.
        Assert.Equal("a:3", ledger.IdOf(Join(3, "Ben", "uid")));

        // Empty strings yield no candidate, and the test expects a null id and no class rather
        // than an "a:" fallback.
        var nameless = Join(4, "", "");
        Assert.Null(ledger.IdOf(nameless));
        Assert.Equal(ClassType.None, ledger.Assign(nameless));
        Assert.Null(ledger.IdOf(new Character(new PhotonView(2001, null))));
    }

    [Fact]
    public void GetClassIsNoneBeforeAssignAndTheClassAfter()
    {
        var ledger = Start("");
        var ann = Join(1, "Ann");
        Assert.Equal(ClassType.None, ledger.GetClass(ann));
        var type = ledger.Assign(ann);
        Assert.NotEqual(ClassType.None, type);
        Assert.Equal(type, ledger.GetClass(ann));
    }

    [Fact]
    public void TryReassignMovesToAFreeClassOnly()
    {
        var ledger = Start("[General]\nRandomAssign = false\n", ClassType.Doctor, ClassType.Scout);
        var ann = Join(1, "Ann");
        var ben = Join(2, "Ben");
        ledger.Assign(ann);

        // In order mode Ann holds Doctor, so the only free class is Scout, and her Doctor slot
        // becomes free for Ben.
        Assert.True(ledger.TryReassign(ann, out var oldType, out var newType));
        Assert.Equal((ClassType.Doctor, ClassType.Scout), (oldType, newType));
        Assert.Equal(ClassType.Scout, ledger.GetClass(ann));
        Assert.Equal(ClassType.Doctor, ledger.Assign(ben));   // the slot Ann left

        // Ben cannot move because Scout is at its cap of 1. Cid has no class, so oldType comes
        // back None.
        Assert.False(ledger.TryReassign(ben, out _, out _));
        Assert.False(ledger.TryReassign(Join(3, "Cid"), out oldType, out _));
        Assert.Equal(ClassType.None, oldType);
    }

    [Fact]
    public void ForceAssignIgnoresCapsAndWritesOnlyAChange()
    {
        var ledger = Start("[General]\nRandomAssign = false\n", ClassType.Doctor, ClassType.Scout);
        var ann = Join(1, "Ann");
        var ben = Join(2, "Ben");
        ledger.Assign(ann);

        // Ann already fills Doctor's cap of 1, yet Ben is written and Count becomes 2.
        Assert.True(ledger.ForceAssign(ben, ClassType.Doctor));
        Assert.Equal(2, ledger.Count);
        // Repeating the same class and passing None both leave the entry unchanged and return
        // false.
        Assert.False(ledger.ForceAssign(ben, ClassType.Doctor));
        Assert.False(ledger.ForceAssign(ben, ClassType.None));
        Assert.True(ledger.ForceAssign(ann, ClassType.Mage));   // disabled, still written
        Assert.True(ledger.ForceAssign(ben, ClassType.Scout));
        Assert.True(ledger.HasClassInRoom(ClassType.Mage));
        Assert.False(ledger.HasClassInRoom(ClassType.Doctor));
        Assert.Equal(ClassType.Mage, ledger.GetClass(ann));
    }

    [Fact]
    public void CapacityIsTheSumOfEnabledCapsUnlessOneIsUnlimited()
    {
        var ledger = Start("[Doctor]\nMaxPlayers = 2\n[Mage]\nMaxPlayers = 0\n", ClassType.Doctor, ClassType.Scout);
        // Doctor's 2 plus Scout's default of 1 make 3. Mage is unlimited but disabled, so it adds
        // nothing.
        Assert.Equal(3, ledger.TotalCapacity());
        ledger.Assign(Join(1, "A"));
        ledger.Assign(Join(2, "B"));
        Assert.False(ledger.IsFull());
        ledger.Assign(Join(3, "C"));
        Assert.True(ledger.IsFull());

        ledger = Start("[Scout]\nMaxPlayers = 0\n", ClassType.Doctor, ClassType.Scout);
        Assert.Equal(int.MaxValue, ledger.TotalCapacity());
    }

    [Fact]
    public void MilesSoulIsOfferedOnTheBeachOnlyWhenBeachOnly()
    {
        // MilesSoul is the only enabled class and is uncapped, so the None after the beach comes
        // from BeachOnly alone.
        var ledger = Start("[MilesSoul]\nMaxPlayers = 0\n", ClassType.MilesSoul);
        Assert.Equal(ClassType.MilesSoul, ledger.Assign(Join(1, "A")));
        MapSegment.Current = MapSegment.Beach + 1;
        Assert.Equal(ClassType.None, ledger.Assign(Join(2, "B")));

        ledger = Start("[MilesSoul]\nMaxPlayers = 0\nBeachOnly = false\n", ClassType.MilesSoul);
        MapSegment.Current = MapSegment.Beach + 1;
        Assert.Equal(ClassType.MilesSoul, ledger.Assign(Join(1, "A")));
    }

    [Fact]
    public void NamesAreChineseEnglishAndBilingual()
    {
        Assert.Equal("医生", ClassLedger.Describe(ClassType.Doctor));
        Assert.Equal("Doctor", ClassLedger.DescribeEnglish(ClassType.Doctor));
        // The English name comes first, then the Chinese one, joined by " · ".
        Assert.Equal("Doctor · 医生", ClassLedger.DescribeBilingual(ClassType.Doctor));
        Assert.Equal("Doctor · 医生", ClassLedger.DescribeBilingual(ClassType.Doctor));
        Assert.Equal("None · 无职业", ClassLedger.DescribeBilingual(ClassType.None));
    }

    [Fact]
    public void ClearEmptiesEntriesCountsAndBindings()
    {
        var ledger = Start("");
        var ann = Join(1, "Ann", "uid");
        var type = ledger.Assign(ann);
        ledger.Clear();

        Assert.Equal(0, ledger.Count);
        Assert.False(ledger.HasClassInRoom(type));
        // Ben shares Ann's UserId but still gets "u:uid", so Clear also dropped her claim.
        Assert.Equal("u:uid", ledger.IdOf(Join(2, "Ben", "uid")));   // Ann's claim is gone
        Assert.Equal(ClassType.None, ledger.GetClass(ann));
    }

    [Fact]
    public void NegativeWeightsMinimumsAndCapsCountAsZero()
    {
        var ledger = Start("[Doctor]\nWeight = -5\nMinPlayers = -1\nMaxPlayers = -1\n[Scout]\nMaxPlayers = -1\n",
            ClassType.Doctor, ClassType.Scout);
        for (int actor = 1; actor <= 10; actor++)
        {
            // Doctor's negative cap counts as unlimited and its weight as 0, so Scout, weighing 1,
            // wins every pick. With both classes unlimited, TotalCapacity is int.MaxValue.
            Assert.Equal(ClassType.Scout, ledger.Assign(Join(actor, "P" + actor)));
        }
        Assert.Equal(int.MaxValue, ledger.TotalCapacity());
    }
}
