/*
 * Builds the map's scripted triggers for enemy spawns and for dock rewards. SetupEnemySpawn rolls
 * a unit type, count and set of locations, then creates one trigger per call that places those
 * units for player 2. GiveBenefit rolls a reward, avoiding an immediate repeat, and passes it to
 * Setup_GiveUnit or Setup_SpeedBoost. Each of those builds a BOOST trigger for the dock and a
 * DEBOOST trigger that undoes it; both hinge on the quest variable DOCK_n_CONVERTED. Conditions
 * and effects go to whichever trigger is current, as GiveBenefit's use of SwitchToTrigger shows,
 * so the order of calls matters.
 */
using System.Collections.Generic;

public partial class RMScript : RandomMap
{
    public Dictionary<string, TerrainData> terrainList = new Dictionary<string, TerrainData>();
    public Dictionary<TerrainPickerRegionType, AnimalCollective> animalList = new Dictionary<TerrainPickerRegionType, AnimalCollective>();
    private Class playerGroupingClass = new Class("player Grouping");
    private string m_PopupTextResourceBonus = "{61954}";
    private int m_CurrentCTTriggerIndex = 1001;
    private int m_CurrentCHTriggerIndex = 1001;
    private int m_TechStatusActive = 2;
    private int m_TechStatusObtainable = 1;
    /// <summary>
    /// Each row here lines up with the same row of the three age tables below: eight rows, and
    /// three columns per age table.
    /// </summary>
    private int[] m_TechData_Start = { 74, 113, 780, 833, 1916, 1420, 1576, 2364 };
    private int[,] m_TechData_Age = { { 0, 1, 2 }, { 110, 111, 112 }, { 773, 774, 775 }, { 830, 831, 832 }, { 1917, 1918, 1919 }, { 1483, 1418, 1419 }, { 1573, 1574, 1575 }, { 2365, 2366, 2367 } };
    private int[,] m_TechData_ChampionAge = { { 0, 1498, 1179 }, { 110, 111, 112 }, { 1777, 1499, 1181 }, { 1757, 1500, 1180 }, { 1917, 1992, 1993 }, { 1483, 1501, 1505 }, { 1744, 1646, 1648 }, { 2365, 2467, 2468 } };
    private int[,] m_TechData_DummyAge = { { -1, -1, -1 }, { 442, 443, 444 }, { -1, -1, -1 }, { -1, -1, -1 }, { -1, -1, -1 }, { 1484, -1, -1 }, { -1, -1, -1 }, { -1, -1, -1 } };
    private int _gtCurrentTrackingIndex = 1001;
    private readonly int _gtLevelsPerTier = 5;
    private readonly int _gtMaxPlayerLevel = 40;
    /// <summary>
    /// The three nugget arrays hold five values each and are read by the same index.
    /// </summary>
    private readonly float[] _gtNuggetHp = new float[] { 150f, 180f, 225f, 450f, 700f };
    private readonly float[] _gtNuggetMeleeDps = new float[] { 0.18f, 0.18f, 0.27f, 0.55f, 0.7f };
    private readonly float[] _gtNuggetRangedDps = new float[] { 0.15f, 0.15f, 0.27f, 0.55f, 0.7f };
    private readonly string _gtPlayerTier = "GT_PlayerTier";
    private readonly int _gtStartingPlayerLevel = 20;
    private int m_CurrentCampIndex = 1001;
    private int m_CurrentGroupIndex = 1001;
    private int m_CurrentForceCompleteIndex = 1;
    private int m_CurrentObjectIndex = 1;
    private int m_CurrentAreaIndex = 1;
    private int m_MaxPopAllowed = 180;
    /// <summary>
    /// Suffix for army and trigger names in SetupEnemySpawn; it goes up by one per call so names
    /// stay distinct.
    /// </summary>
    private int _currentSpawnGroup = 1001;
    /// <summary>
    /// -1 means no reward has been given yet, so GiveBenefit's repeat check is skipped on its first
    /// call.
    /// </summary>
    private int _lastBenefit = -1;
    private int _mainPlayerId = 1;
    private bool _bIsRepeat;
    private bool _bIsElite;
    private bool _bIsLegendary;
    private string _age2RangedUnitType;
    private string _age4RangedUnitType;
    private string _guardTowerUnitType;

    public class TerrainData
    {
    }

    public enum TerrainPickerRegionType
    {
    }

    public class AnimalCollective
    {
    }

    private void SetupEnemySpawn(string strLoc01, string strLoc02, string strLoc03, string strLoc04, string strLoc05, string strLoc06, bool bForceTower)
    {
        int armyId = RMScript.CreateArmy(2, "_ARMY_" + _currentSpawnGroup);
        int count = 1;
        string unitType = null;
        bool useTower = false;
        List<string> spawnLocs = new List<string>();

        // RandInt(1, 100) > 65 passes on 35 of the 100 values. Each later branch is reached only
        // when the earlier rolls fail, so ballistas come out at about 0.65 × 0.35 and age 4 ranged
        // units at about 0.65² × 0.35.
        if (bForceTower || RMScript.RandInt(1, 100) > 65)
        {
            // Towers are created with UnitCreateMulti rather than deployed into the army, at three
            // of the six locations.
            useTower = true;
            unitType = _guardTowerUnitType;
            if (RMScript.RandInt(1, 100) > 50)
            {
                spawnLocs.Add(strLoc01);
                spawnLocs.Add(strLoc02);
                spawnLocs.Add(strLoc04);
            }
            else
            {
                spawnLocs.Add(strLoc03);
                spawnLocs.Add(strLoc05);
                spawnLocs.Add(strLoc06);
            }
        }
        else if (RMScript.RandInt(1, 100) > 65)
        {
            unitType = RMScript.BallistaUnitType;
            if (RMScript.RandInt(1, 100) > 50)
            {
                spawnLocs.Add(strLoc01);
                spawnLocs.Add(strLoc02);
                spawnLocs.Add(strLoc03);
            }
            else
            {
                spawnLocs.Add(strLoc04);
                spawnLocs.Add(strLoc05);
                spawnLocs.Add(strLoc06);
            }
        }
        else if (RMScript.RandInt(1, 100) > 65)
        {
            // One age 4 ranged unit goes to each of the six locations.
            unitType = _age4RangedUnitType;
            spawnLocs.Add(strLoc01);
            spawnLocs.Add(strLoc02);
            spawnLocs.Add(strLoc03);
            spawnLocs.Add(strLoc04);
            spawnLocs.Add(strLoc05);
            spawnLocs.Add(strLoc06);
        }
        else
        {
            unitType = _age2RangedUnitType;
            if (RMScript.RandInt(1, 100) > 50)
            {
                // Age 2 ranged units come either as two at each of all six locations or as three
                // at each of four locations, so the total is 12 either way.
                count = 2;
                spawnLocs.Add(strLoc01);
                spawnLocs.Add(strLoc02);
                spawnLocs.Add(strLoc03);
                spawnLocs.Add(strLoc04);
                spawnLocs.Add(strLoc05);
                spawnLocs.Add(strLoc06);
            }
            else
            {
                count = 3;
                if (RMScript.RandInt(1, 100) > 50)
                {
                    spawnLocs.Add(strLoc01);
                    spawnLocs.Add(strLoc02);
                    spawnLocs.Add(strLoc03);
                    spawnLocs.Add(strLoc04);
                }
                else
                {
                    spawnLocs.Add(strLoc03);
                    spawnLocs.Add(strLoc04);
                    spawnLocs.Add(strLoc05);
                    spawnLocs.Add(strLoc06);
                }
            }
        }

        // Effects added in the loop below attach to this trigger.
        CreateTrigger("ENEMY_SPAWN_" + _currentSpawnGroup, true, true);

        foreach (string spawnLoc in spawnLocs)
        {
            if (useTower)
            {
                TriggerEffect_UnitCreateMulti(2, unitType, spawnLoc, count, 0);
            }
            else
            {
                TriggerEffect_ArmyDeploy(2, armyId, unitType, spawnLoc, count, "true");
            }
        }
        _currentSpawnGroup += 1;
    }

    private void GiveBenefit(int nDockIndex, int nMaxDocks, int nTransportArmyId, string strSpawnLoc, int nMinBenefit, int nMaxBenefit)
    {
        int nBenefit = RMScript.RandInt(nMinBenefit, nMaxBenefit);
        // Stops the same reward from coming twice in a row by stepping to the next value and
        // wrapping past the maximum. For example, with range 1–5, a last reward of 5 and a roll of
        // 5, the value becomes 6, which is over 5, so it wraps to 1.
        if (_lastBenefit > 0 && _lastBenefit == nBenefit)
        {
            nBenefit += 1;
            if (nBenefit > nMaxBenefit)
            {
                nBenefit = nMinBenefit;
            }
        }

        RMScript.Info("GiveBenefit: _LastBenefit[" + _lastBenefit + "] nBenefit: [" + nBenefit + "]");

        string strUnitType = null;
        string strUnitCount = null;

        // The cases are tested from highest down, so each value in the range picks exactly one
        // branch. Values of 0 or less get no reward, but are still stored as the last benefit.
        if (nBenefit > 4)
        {
            strUnitCount = "3";
            strUnitType = UtilsCH_GetCivUnitBuiltBy_SIE01(_mainPlayerId, 3, 3);
            Setup_GiveUnit(strUnitType, strUnitCount, nDockIndex, nMaxDocks, strSpawnLoc);
        }
        else if (nBenefit > 3)
        {
            strUnitCount = "1";
            strUnitType = UtilsCH_GetCivUnitBuiltBy_NAV01(_mainPlayerId, 4, 4);
            if (UtilsCH_IsCivMatching(_mainPlayerId, 2))
            {
                // When the civ check passes, four units are given instead of one.
                strUnitCount = "4";
            }
            Setup_GiveUnit(strUnitType, strUnitCount, nDockIndex, nMaxDocks, strSpawnLoc);
        }
        else if (nBenefit > 2)
        {
            strUnitCount = "2";
            strUnitType = UtilsCH_GetCivUnitBuiltBy_NAV01(_mainPlayerId, 2, 2);
            Setup_GiveUnit(strUnitType, strUnitCount, nDockIndex, nMaxDocks, strSpawnLoc);
        }
        else if (nBenefit > 1)
        {
            // The resource grant gets its own trigger but is switched off at once, so it will not
            // run by itself. The BOOST trigger returned by Setup_GiveUnit fires it instead, so the
            // 300 comes at the same moment as the boats.
            int resourceTriggerId = UtilsCT_GrantResources(_mainPlayerId, 0f, 300f, 0f, 0f, 0f);
            RMScript.SwitchToTrigger(resourceTriggerId);
            RMScript.SetTriggerActive(false);
            strUnitCount = "3";
            strUnitType = UtilsCH_GetPlayerCivUnitBySuffix(_mainPlayerId, "Civ_FishingBoat");
            // Makes the BOOST trigger current so the FireEvent below is added to it and not to the
            // resource trigger.
            RMScript.SwitchToTrigger(Setup_GiveUnit(strUnitType, strUnitCount, nDockIndex, nMaxDocks, strSpawnLoc));
            TriggerEffect_FireEvent(resourceTriggerId);
        }
        else if (nBenefit > 0)
        {
            strUnitType = UtilsCH_GetPlayerCivUnitBySuffix(_mainPlayerId, "Civ_UtilityBoat");
            Setup_SpeedBoost(strUnitType, nTransportArmyId, nDockIndex, nMaxDocks, 6f);
        }

        _lastBenefit = nBenefit;
    }

    private void Setup_SpeedBoost(string strUnitType, int nTransportArmyId, int nDockIndex, int nMaxDocks, float nBoostValue)
    {
        string triggerVar = "DOCK_" + nDockIndex + "_CONVERTED";
        // DEBOOST waits for DOCK_n_CONVERTED to be 2 and takes back exactly the speed that BOOST
        // adds, so the two together leave the unit's speed as it was.
        int triggerId = CreateTrigger("DEBOOST_DOCK_" + nDockIndex, false, true, false, 4, false, false);
        TriggerCondition_QuestVarCheck(triggerVar, "==", 2);
        TriggerEffect_ModifyProtounit(_mainPlayerId, strUnitType, RMScript.ModifyProtoUnitFields.Speed, -nBoostValue);

        // BOOST runs when this dock's variable is 1: it raises the speed, flashes the transport
        // army, and fires DEBOOST's event.
        CreateTrigger("BOOST_DOCK_" + nDockIndex, true, true, false, 4, false, false);
        TriggerEffect_ModifyProtounit(_mainPlayerId, strUnitType, RMScript.ModifyProtoUnitFields.Speed, nBoostValue);
        TriggerEffect_ArmyFlash(_mainPlayerId, nTransportArmyId, 5f);
        TriggerEffect_FireEvent(triggerId);
        TriggerCondition_QuestVarCheck(triggerVar, "==", 1);

        // Sets every other dock's variable to 2, which meets those docks' DEBOOST conditions and
        // so undoes any boost they gave.
        for (int i = 1; i <= nMaxDocks; i++)
        {
            if (i != nDockIndex)
            {
                string subTriggerVar = "DOCK_" + i + "_CONVERTED";
                TriggerEffect_QuestVarSet(subTriggerVar, 2);
            }
        }
    }

    private int Setup_GiveUnit(string strUnitType, string strUnitCount, int nDockIndex, int nMaxDocks, string strSpawnLoc)
    {
        string triggerVar = "DOCK_" + nDockIndex + "_CONVERTED";
        // One army per dock and unit type, so the DEBOOST trigger can convert exactly the units
        // this reward deployed.
        int nArmyId = RMScript.CreateArmy(_mainPlayerId, "ARMY_" + nDockIndex + "_" + strUnitType);
        int triggerId = CreateTrigger("DEBOOST_DOCK_" + nDockIndex, false, true, false, 4, false, false);
        TriggerCondition_QuestVarCheck(triggerVar, "==", 2);
        // When this dock's variable turns 2, the deployed army is converted to player 3.
        TriggerEffect_ArmyConvert(_mainPlayerId, nArmyId, 3);

        int subTriggerId = CreateTrigger("BOOST_DOCK_" + nDockIndex, true, true, false, 4, false, false);
        // The count is parsed with the invariant culture, so the digit strings from GiveBenefit
        // read the same under any locale.
        TriggerEffect_ArmyDeploy(_mainPlayerId, nArmyId, strUnitType, strSpawnLoc, int.Parse(strUnitCount, System.Globalization.CultureInfo.InvariantCulture), "true");
        TriggerEffect_FireEvent(triggerId);
        TriggerCondition_QuestVarCheck(triggerVar, "==", 1);

        for (int i = 1; i <= nMaxDocks; i++)
        {
            if (i != nDockIndex)
            {
                string subTriggerVar = "DOCK_" + i + "_CONVERTED";
                TriggerEffect_QuestVarSet(subTriggerVar, 2);
            }
        }

        // Returns the BOOST trigger's id so the caller can add more effects to it, as GiveBenefit
        // does for the resource grant.
        return subTriggerId;
    }
}
