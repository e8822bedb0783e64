/*
 * Tests that drive Program.Main with command-line style arguments (four players, the quest.scn
 * scenario and a seed) and then inspect the static state left on RandomMap: triggers, units,
 * armies, replacements, lighting, status text and log. Because every run writes to that shared
 * static state, test parallelization is turned off assembly-wide, and Run clears Players and
 * Variables before each call. The helpers find triggers either by exact name or by a "_name"
 * suffix. Several tests loop over many seeds so that random draws are seen in more than one
 * outcome.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class QuestMapTests
{
    // Player 0 gaia, 1 human (civ 0), 2 and 3 AI of team index 1 (civs 6 and 5).
    private static readonly string[] FourPlayers = { "player=0,0,ai", "player=0,0,human", "player=6,1,ai", "player=5,1,ai" };

    /// <summary>Runs the host example with the four players, the sample scenario and the given arguments.</summary>
    private static void Run(params string[] args)
    {
        // Players and Variables are cleared before each run so players or variables from an
        // earlier run are not carried into this one; Triggers, Units, Armies and Log are read
        // afterwards without being cleared here.
        RandomMap.Players.Clear();
        RandomMap.Variables.Clear();
        // The defaults scenarioFile=quest.scn and seed=1 come before the caller's arguments, so a
        // test passing "scenarioFile=" or "seed=7" adds a second value after the default, and
        // these tests rely on that later value taking effect.
        Program.Main(FourPlayers.Concat(new[] { "scenarioFile=quest.scn", "seed=1" }).Concat(args).ToArray());
    }

    /// <summary>
    /// Matches "BOOST_DOCK_1" or "ANY_BOOST_DOCK_1", but not "BOOST_DOCK_10", because the suffix
    /// must begin with an underscore.
    /// </summary>
    private static bool Named(RandomMap.Trigger t, string name) => t.Name == name || t.Name.EndsWith("_" + name);

    /// <summary>
    /// Single throws when no trigger or more than one trigger matches, so each lookup also asserts
    /// that the name is unique.
    /// </summary>
    private static RandomMap.Trigger Trigger(string name) => RandomMap.Triggers.Single(t => Named(t, name));

    /// <summary>
    /// Effects from every matching trigger are merged in trigger order, so the same effect can
    /// appear more than once.
    /// </summary>
    private static List<string> Effects(string name) => RandomMap.Triggers.Where(t => Named(t, name)).SelectMany(t => t.Effects).ToList();

    [Fact]
    public void GeneratesTheQuestMap()
    {
        Run();
        Assert.Equal("Done.", RandomMap.StatusText);
        Assert.Equal("Greek Coast", RandomMap.Terrain);
        Assert.True(RandomMap.SkipBeautify);
        Assert.Equal("Ro_Shp_Warship", RandomMap.Replacements["Ce_Shp_Warship"]);
        Assert.Equal("Gr_civ_UtilityBoat", RandomMap.Replacements["Eg_civ_UtilityBoat"]);
        // The boats are matched under the Gr_ name that the replacement above maps the Eg_ boat
        // to, and they must belong to player 1.
        List<int> boats = RandomMap.Units.Where(u => u.Type == "Gr_civ_UtilityBoat" && u.Player == 1).Select(u => u.Id).ToList();
        Assert.Equal(2, boats.Count);
        Assert.Contains(RandomMap.Units, u => u.Type == "Ro_Shp_Warship" && u.Player == 2 && u.X == 470f);
        // The TRANSPORT army must hold exactly those boat ids, in the same order.
        Assert.Equal(boats, RandomMap.Armies.Single(a => a.Name == "TRANSPORT").UnitIds);
        Assert.Contains("No MainPlayerID specified, defaulting to 1", RandomMap.Log);
        Assert.Contains("MAP SETTINGS: bIsREPEAT:[False], bIsELITE:[False], bIsLEGENDARY:[False], region:[Aegean Sea], MainPlayerID:[1]", RandomMap.Log);
    }

    [Fact]
    public void WithoutScenarioFileNothingIsMade()
    {
        // The empty value follows the default scenarioFile, so no scenario is loaded and nothing
        // may be generated.
        Run("scenarioFile=");
        Assert.Equal("Failed to load. Invalid _ScenarioFile.", RandomMap.StatusText);
        Assert.Empty(RandomMap.Triggers);
        Assert.Empty(RandomMap.Armies);
        Assert.Empty(RandomMap.Units);
    }

    [Fact]
    public void LocksDownTheMainPlayer()
    {
        Run("MainPlayerID=3");
        List<string> forbidden = Effects("FORBID");
        // With MainPlayerID=3, every forbid effect targets player 3 and only No_ unit names,
        // thirteen in all.
        Assert.Equal(13, forbidden.Count);
        Assert.All(forbidden, e => Assert.StartsWith("ForbidUnit(3, No_", e));
        Assert.Contains("ForbidUnit(3, No_Civ_UtilityBoat)", forbidden);
        // Civ 5's rows: 1420, then 1483, 1418, 1419, 1501, 1505 and the dummy 1484.
        int[] techs = { 1420, 1483, 1418, 1419, 1501, 1505, 1484 };
        // The effects are compared as sorted, distinct sets, because several DISABLE_TECH triggers
        // may repeat the same tech.
        Assert.Equal(techs.Select(t => "SetTechStatus(3, " + t + ", 0)").OrderBy(e => e), Effects("DISABLE_TECH").Distinct().OrderBy(e => e));
    }

    [Theory]
    [InlineData("SetWallsAndTowersToAgeS=true", "setWallsAndTowersToAgeS")]
    [InlineData("bIsELITE=true", "setWallsAndTowersToAge4")]
    public void WallAndTowerTechsFollowTheCiv(string variable, string triggerEnd)
    {
        // Both variables expect the same tech ids; only the trigger name suffix differs. Player 2
        // gets 57 but not 1502, and player 3 gets 1502 and 1504 but not 57.
        Run("IsREPEAT=true", variable);
        Assert.Contains("SetTechStatus(2, 57, 2)", Trigger("p2" + triggerEnd).Effects);
        Assert.DoesNotContain("SetTechStatus(2, 1502, 2)", Trigger("p2" + triggerEnd).Effects);
        Assert.Contains("SetTechStatus(3, 1502, 2)", Trigger("p3" + triggerEnd).Effects);
        Assert.Contains("SetTechStatus(3, 1504, 2)", Trigger("p3" + triggerEnd).Effects);
        Assert.DoesNotContain("SetTechStatus(3, 57, 2)", Trigger("p3" + triggerEnd).Effects);
    }

    [Theory]
    [InlineData("IsLEGENDARY=false", new[] { 480, 900, 1200, 1800 })]
    [InlineData("IsLEGENDARY=true", new[] { 240, 450, 600, 900 })]
    public void ForcedAgeUpsWaitLessOnLegendary(string variable, int[] delays)
    {
        Run("IsREPEAT=true", variable);
        // Only forced age-up triggers whose first effect targets player 2 are kept, in trigger
        // order, so index 3 is the fourth, last step.
        List<RandomMap.Trigger> upgrades = RandomMap.Triggers.Where(t => t.Name.Contains("_UPGRADE_AGE_") && t.Effects[0].StartsWith("SetTechStatus(2,")).ToList();
        // Legendary halves every wait: 480, 900, 1200 and 1800 become 240, 450, 600 and 900
        // seconds.
        Assert.Equal(delays.Select(d => "Timer(" + d + ")"), upgrades.Select(t => t.Conditions.Single()));
        // Civ 6 ages 1 to 4: 1576, then 1573, 1574 and 1575, each level with the lower ones.
        Assert.Equal(new[] { "SetTechStatus(2, 1576, 2)", "SetTechStatus(2, 1573, 2)", "SetTechStatus(2, 1574, 2)", "SetTechStatus(2, 1575, 2)" }, upgrades[3].Effects);
    }

    [Theory]
    [InlineData(0, 1)]
    [InlineData(2, 4)]
    public void RewardsAndGroupsTakeTheHighestAgeWithinBounds(int mainCiv, int warships)
    {
        // The index is the group size: a group of 3 must be all axemen. Groups of size 0 or 1
        // would fail against null, and sizes above 5 would throw.
        string[] infantryByGroupSize = { null, null, "Ro_Inf_Halberdier", "Ro_Inf_Axeman", "Ro_Inf_Swordsman", "Ro_Inf_Spearman" };
        bool sawWarship = false, sawGroups = false;
        // Rewards and group sizes are drawn at random, so thirty seeds are run and the flags below
        // confirm that each case was seen at least once.
        for (int seed = 1; seed <= 30; seed++)
        {
            RandomMap.Players.Clear();
            RandomMap.Variables.Clear();
            Program.Main(new[] { "player=0,0,ai", "player=" + mainCiv + ",0,human", "player=6,1,ai", "player=5,1,ai", "scenarioFile=quest.scn", "seed=" + seed });
            List<string> rewards = RandomMap.Triggers.Where(t => t.Name.StartsWith("BOOST_DOCK_")).SelectMany(t => t.Effects).ToList();
            foreach (string deploy in rewards.Where(e => e.Contains("_Shp_Juggernaut")))
            {
                // Juggernaut reward counts follow the main player's civ: 1 for civ 0 and 4 for civ
                // 2. Warship rewards are always 2.
                Assert.EndsWith(", " + warships + ", true)", deploy);
                sawWarship = true;
            }
            Assert.DoesNotContain(rewards, e => e.Contains("_Shp_Warship") && !e.EndsWith(", 2, true)"));
            // Units that share a DefId form one group, and every unit in the group must have the
            // type that matches the group's size.
            foreach (IGrouping<int, RandomMap.Unit> group in RandomMap.Units.Where(u => u.Type.Contains("_Inf_")).GroupBy(u => u.DefId))
            {
                Assert.All(group, u => Assert.Equal(infantryByGroupSize[group.Count()], u.Type));
                sawGroups = true;
            }
        }
        Assert.True(sawWarship && sawGroups);
    }

    [Theory]
    [InlineData(new string[0], "-0.3", "350")]
    [InlineData(new[] { "IsREPEAT=true" }, "-0.2", "500")]
    [InlineData(new[] { "IsREPEAT=true", "bIsELITE=true" }, "-0.5", "500")]
    [InlineData(new[] { "IsREPEAT=true", "IsLEGENDARY=true" }, "-0.2", "800")]
    public void EnemyStrengthFollowsDifficulty(string[] variables, string baseCut, string bought)
    {
        Run(variables.Concat(new[] { "EnemyTeamID=2" }).ToArray());
        foreach (int ai in new[] { 2, 3 })
        {
            // Player 2 (civ 6) gets Ro_ names and player 3 (civ 5) gets No_ names. The axeman
            // melee cut is -0.3 without repeat, -0.2 on repeat or legendary and -0.5 on elite.
            Assert.Contains(RandomMap.Triggers, t => t.Name.EndsWith("_DPS") && t.Effects.Contains("ModifyProtounit(" + ai + ", " + (ai == 2 ? "Ro" : "No") + "_Inf_Axeman, MeleeVsInfantry, " + baseCut + ")"));
            RandomMap.Trigger trade = Trigger("MARKET_P" + ai + "_Gold_Stone");
            // The gold-for-stone trade is not Once, so it can fire again each time its timer and
            // resource conditions hold.
            Assert.False(trade.Once);
            Assert.Equal(new[] { "Timer(20)", "PlayerResource(" + ai + ", Gold, >, 1500)", "PlayerResource(" + ai + ", Stone, <, 1000)" }, trade.Conditions);
            Assert.Equal(new[] { "GrantResources(" + ai + ", Gold, -1000)", "GrantResources(" + ai + ", Stone, " + bought + ")" }, trade.Effects);
        }
        // The fortress health buff appears exactly when the cut is not -0.3, which means in every
        // IsREPEAT case here. The tower buff appears only in the legendary case, where 800 stone
        // is bought.
        Assert.Equal(baseCut != "-0.3", RandomMap.Triggers.Any(t => t.Effects.Contains("ModifyProtounit(2, Ro_Bldg_Fortress, Health, 15000)")));
        Assert.Equal(bought == "800", RandomMap.Triggers.Any(t => t.Effects.Contains("ModifyProtounit(3, No_Bldg_GuardTower, Health, 5000)")));
    }

    [Fact]
    public void PopulationToggleGivesAndTakesBack()
    {
        Run("EnemyTeamID=2");
        // First is used because more than one trigger matches this name. The "off" partner must be
        // the trigger created just before it, with an id one lower.
        RandomMap.Trigger on = RandomMap.Triggers.First(t => Named(t, "DPS_POP_40_ON"));
        RandomMap.Trigger off = RandomMap.Triggers.Single(t => t.Id == on.Id - 1);
        Assert.True(on.IsActive);
        Assert.False(off.IsActive);
        Assert.Equal("PlayerPopulation(1, >=, 40)", on.Conditions.Single());
        Assert.Equal("PlayerPopulation(1, <, 40)", off.Conditions.Single());
        Assert.Contains("ModifyProtounit(2, Ro_Inf_Spearman, MeleeVsInfantry, 0.1)", on.Effects);
        Assert.Contains("ModifyProtounit(2, Ro_Inf_Spearman, MeleeVsInfantry, -0.1)", off.Effects);
        // Each trigger fires the other as its last effect. Only "on" starts active, so crossing 40
        // population adds +0.1 and falling below it takes the 0.1 back.
        Assert.Equal("FireEvent(" + off.Id + ")", on.Effects.Last());
        Assert.Equal("FireEvent(" + on.Id + ")", off.Effects.Last());
    }

    [Fact]
    public void ForcedAreaCampMoveStartsTheLoop()
    {
        Run();
        RMScript script = new RMScript();
        // The eighteen arguments must match the private method's parameters in count, order and
        // type exactly, or Invoke throws.
        object[] args = { 2, "Factory", "Ro_Inf_Spearman", 0f, 10f, "300,0,200", true, new Class("camps"), new Area("Camp", 100f, 100f, 30f), 0f, 0f, null, 0f, 0f, false, null, 0, -1 };
        typeof(RMScript).GetMethod("Core_MakeCampInArea", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(script, args);
        // The single move effect must end by naming the loop trigger's id.
        Assert.EndsWith(", true, " + Trigger("TRIGGER_LOOP").Id + ")", Trigger("TRIGGER_MOVE").Effects.Single());
    }

    [Fact]
    public void InvalidEnemyTeamFallsBackToTeamIndexOne()
    {
        // A non-numeric EnemyTeamID is logged with the message spelled as it stands, and player
        // 2's handlers then use team 1.
        Run("EnemyTeamID=abc");
        Assert.Contains("There wasn't a vaild EnemyTeamID", RandomMap.Log);
        Assert.Contains("SetEnemyDPSHandlers: player:[2] team: [1]", RandomMap.Log);
    }

    [Fact]
    public void DayNightCycleStepsThroughTheLightSets()
    {
        // The variable name is spelled exactly as the code reads it.
        Run("UseDayNigthCycle=true");
        Assert.Equal("Morning", RandomMap.LightingSet);
        string[] sets = { "Morning", "Noon", "Afternoon", "Evening" };
        List<RandomMap.Trigger> stages = sets.Select(s => Trigger("DAY_NIGHT_" + s)).ToList();
        for (int i = 0; i < 4; i++)
        {
            Assert.Equal(i == 0, stages[i].IsActive);
            // The Evening stage waits 350 seconds and the others wait 230. Only Morning starts
            // active.
            Assert.Equal(i == 3 ? "Timer(350)" : "Timer(230)", stages[i].Conditions.Single());
            // The modulo wraps the chain: for i=3, Evening sets Morning lighting over 120 and
            // fires the Morning trigger, which closes the cycle.
            Assert.Equal(new[] { "SetLighting(" + sets[(i + 1) % 4] + ", 120)", "FireEvent(" + stages[(i + 1) % 4].Id + ")" }, stages[i].Effects);
        }
    }

    [Fact]
    public void MapLightingComesFromTheVariableOrARepeatDraw()
    {
        Run("lighting=Dusk");
        Assert.Equal("Dusk", RandomMap.LightingSet);
        Run();
        // Without a lighting variable and without repeat, no lighting set is chosen.
        Assert.Null(RandomMap.LightingSet);
        // Writes a copy of the scenario to the working directory with the region line changed, so
        // that the Crete lighting draw can be tested.
        File.WriteAllText("crete.scn", File.ReadAllText("quest.scn").Replace("region Aegean Sea", "region minoan crete"));
        HashSet<string> drawn = new HashSet<string>();
        for (int seed = 1; seed <= 20; seed++)
        {
            Run("IsREPEAT=true", "scenarioFile=crete.scn", "seed=" + seed);
            drawn.Add(RandomMap.LightingSet);
        }
        // Across twenty seeds the draws must cover exactly these four sets and no others.
        Assert.Equal(new[] { "Afternoon", "Evening", "MinoanMorning", "Noon" }, drawn.OrderBy(s => s));
    }

    [Fact]
    public void DockRewardsStandAtTheQuestAreas()
    {
        Run();
        string[] centres = { "120,0,60", "250,0,100", "380,0,60", "560,0,60", "660,0,260" };
        int transport = RandomMap.Armies.Single(a => a.Name == "TRANSPORT").Id;
        // Dock 1's reward starts with a +6 speed boost for the boats and a flash of the TRANSPORT
        // army; its debooster takes the 6 back.
        Assert.Equal(new[] { "ModifyProtounit(1, Gr_Civ_UtilityBoat, Speed, 6)", "ArmyFlash(1, " + transport + ", 5)" }, Trigger("BOOST_DOCK_1").Effects.Take(2));
        Assert.Equal("ModifyProtounit(1, Gr_Civ_UtilityBoat, Speed, -6)", Trigger("DEBOOST_DOCK_1").Effects.Single());
        for (int dock = 1; dock <= 5; dock++)
        {
            RandomMap.Trigger boost = Trigger("BOOST_DOCK_" + dock);
            Assert.Equal("QuestVarCheck(DOCK_" + dock + "_CONVERTED, ==, 1)", boost.Conditions.Single());
            Assert.Equal("QuestVarCheck(DOCK_" + dock + "_CONVERTED, ==, 2)", Trigger("DEBOOST_DOCK_" + dock).Conditions.Single());
            Assert.Contains("FireEvent(" + Trigger("DEBOOST_DOCK_" + dock).Id + ")", boost.Effects);
            // Each boost marks every other dock as 2, in ascending order. For dock 3 that gives
            // docks 1, 2, 4 and 5.
            Assert.Equal(Enumerable.Range(1, 5).Where(d => d != dock).Select(d => "QuestVarSet(DOCK_" + d + "_CONVERTED, 2)"), boost.Effects.Where(e => e.StartsWith("QuestVarSet")));
            // Every army deploy of a reward must be placed at the centre of that dock's quest
            // area.
            Assert.All(boost.Effects.Where(e => e.StartsWith("ArmyDeploy")), e => Assert.Contains(", " + centres[dock - 1] + ", ", e));
        }
    }

    [Fact]
    public void NoRewardComesTwiceInARow()
    {
        for (int seed = 1; seed <= 30; seed++)
        {
            Run("seed=" + seed);
            // Each roll is the text from the last '[' in a GiveBenefit log line to the end of that
            // line.
            List<string> rolls = RandomMap.Log.Where(l => l.StartsWith("GiveBenefit")).Select(l => l.Substring(l.LastIndexOf('['))).ToList();
            Assert.Equal(5, rolls.Count);
            Assert.Equal("[1]", rolls[0]);
            // The five rolls must start with [1], never repeat the previous roll, and end on
            // neither [1] nor [2].
            Assert.All(Enumerable.Range(1, 4), i => Assert.NotEqual(rolls[i - 1], rolls[i]));
            Assert.NotEqual("[1]", rolls[4]);
            Assert.NotEqual("[2]", rolls[4]);
        }
    }

    [Theory]
    [InlineData(null, 0)]
    [InlineData("PlayerLevel=5", 0)]
    [InlineData("PlayerLevel=33", 2)]
    [InlineData("PlayerLevel=99", 4)]
    public void GuardianTierFollowsThePlayerLevel(string variable, int tier)
    {
        // Passing no level behaves like level 5, tier 0; level 33 gives tier 2 and level 99 gives
        // tier 4.
        Run(variable == null ? new string[0] : new[] { variable });
        float[] hp = { 150f, 180f, 225f, 450f, 700f };
        float[] melee = { 0.18f, 0.18f, 0.27f, 0.55f, 0.7f };
        Assert.Equal("QuestVarSet(GT_PlayerTier, " + tier + ")", Trigger("PLAYER_TIER").Effects.Single());
        foreach (string guardian in new[] { "RaiderChief", "Hippikon", "GuardWolf", "BanditArcher", "BadariSlinger" })
        {
            // The invariant culture makes 0.18 print as "0.18" rather than with a comma, and 150f
            // prints as "150".
            Assert.Contains(RandomMap.Triggers, t => t.Effects.Contains("ModifyProtounit(0, Nugget_Npc_" + guardian + ", Health, " + hp[tier].ToString(System.Globalization.CultureInfo.InvariantCulture) + ")"));
            Assert.Contains(RandomMap.Triggers, t => t.Effects.Contains("ModifyProtounit(0, Nugget_Npc_" + guardian + ", MeleeVsCavalry, " + melee[tier].ToString(System.Globalization.CultureInfo.InvariantCulture) + ")"));
        }
    }
}
