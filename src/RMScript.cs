/*
 * Builds a scenario-driven map against computer-controlled enemy teams. Main reads the map
 * variables into the repeat, elite and legendary flags and the main player, loads the scenario,
 * places its external objects and passes them to PostInitSetup. PostInitSetup sets lighting and
 * turns each listed enemy team into a boosted AI through SetupAiEnemy, which adds DPS handlers, a
 * market manager and, on repeats, fortress, defense and age boosts. It then locks the main
 * player's units and techs, gives the transport army its dock benefits and rolls one of three
 * obstacle layouts. The two Core_MakeCamp methods place a spawner and wire timed triggers that
 * deploy units and march them to a target; they share m_CurrentCampIndex to keep object, army and
 * trigger names unique. Trigger conditions and effects are added right after the CreateTrigger
 * they go with, so the order of these calls matters.
 */
using System;
using System.Collections.Generic;

public partial class RMScript : RandomMap
{
    /// <summary>
    /// Places one strFactoryUnit in spawnArea for playerID and builds triggers that deploy
    /// strDeployUnit beside it, one unit per firing, and send it to strTargetLoc. Returns the spawn
    /// trigger's ID, or -1 without creating anything when spawnArea is null or strFactoryUnit is
    /// empty. Passing nPredefinedArmyID lets several camps feed one deploy army; -1 makes a new
    /// one.
    /// </summary>
    private int Core_MakeCampInArea(int playerID, string strFactoryUnit, string strDeployUnit, float nStartDelay, float nSpawnInterval, string strTargetLoc, bool bForceArmy, Class cSpawnerClass, Area spawnArea, float nEdgeDist, float nClassDist, string strCampGrouping, float offsetX, float offsetZ, bool bRotate, string strReqQuestVar, int MaintainCount, int nPredefinedArmyID)
    {
        if (spawnArea == null || string.IsNullOrEmpty(strFactoryUnit))
        {
            return -1;
        }
        float posX = 0f;
        float posZ = 0f;
        string name = "UtilsCA_CAMPA_";
        string locString = null;
        int loopTrigger = -1;
        int moveTrigger = -1;
        int spawnTrigger = -1;
        int spawnArmy = -1;
        // deployArmy collects the deployed units; spawnArmy, made below, holds only the factory so
        // the spawn condition can check where it stands.
        int deployArmy = nPredefinedArmyID;
        if (deployArmy == -1)
        {
            deployArmy = CreateArmy(playerID, name + m_CurrentCampIndex + "_ARMY_DEPLOY");
        }
        // Names join the prefix with m_CurrentCampIndex, so camp 3 gives
        // "UtilsCA_CAMPA_3_FACTORY"; every camp's objects, armies and triggers stay distinct until
        // the index is incremented at the end.
        ObjectDef factoryDef = new ObjectDef(name + m_CurrentCampIndex + "_FACTORY");
        factoryDef.AddItem(strFactoryUnit, 1, 0f);
        // Putting the factory in cSpawnerClass lets the class-distance constraint below keep it
        // nClassDist away from other spawners placed in the same class.
        factoryDef.AddToClass(cSpawnerClass);
        // A zero or negative distance adds no constraint, so the factory may sit anywhere in the
        // area.
        if (nEdgeDist > 0f)
        {
            Constraint edgeConstraint = new EdgeDistanceConstraint(name + m_CurrentCampIndex + "_EDGE", spawnArea, nEdgeDist);
            factoryDef.AddConstraint(edgeConstraint);
        }
        if (nClassDist > 0f)
        {
            Constraint classConstraint = new ClassDistanceConstraint(name + m_CurrentCampIndex + "_CLASS", cSpawnerClass, nClassDist);
            factoryDef.AddConstraint(classConstraint);
        }
        factoryDef.PlaceInArea(playerID, spawnArea, 1);
        // The spot where the factory actually landed, not the area, becomes locString, which both
        // the deploy effect and the distance condition use.
        GetUnitPosition(factoryDef.GetUnitPlacedOfPlayer(playerID), out posX, out posZ);
        locString = GetTriggerLocationString(posX, posZ);
        spawnArmy = CreateArmy(playerID, name + m_CurrentCampIndex + "_ARMY_SPAWN");
        AddUnitsToArmy(playerID, spawnArmy, factoryDef.mID);
        if (!string.IsNullOrEmpty(strCampGrouping))
        {
            // The grouping sits at the factory position shifted by the offsets: a factory at
            // (200,150) with offsets (10,-5) places it at (210,145).
            UtilsAH_AddGrouping(playerID, strCampGrouping, posX + offsetX, posZ + offsetZ, name, m_CurrentCampIndex, bRotate);
        }
        // With no target no move trigger is made, so deployed units stay at the camp and nothing
        // is fired after a deploy.
        if (!string.IsNullOrEmpty(strTargetLoc))
        {
            if (bForceArmy)
            {
                // Built only with bForceArmy: an inactive, repeating trigger whose 19-second timer
                // re-issues the same move order. Its ID goes to the move effect below; otherwise
                // loopTrigger stays -1 there.
                loopTrigger = CreateTrigger(name + m_CurrentCampIndex + "_TRIGGER_LOOP", isActive: false, bOnce: false, true);
                TriggerCondition_Timer(19f);
                TriggerEffect_ArmyMove(playerID, deployArmy, strTargetLoc, "true");
            }
            // The move trigger starts inactive and has no condition; the spawn trigger fires it
            // after each deploy.
            moveTrigger = CreateTrigger(name + m_CurrentCampIndex + "_TRIGGER_MOVE", isActive: false, bOnce: false);
            TriggerEffect_ArmyMove(playerID, deployArmy, strTargetLoc, "true", loopTrigger);
        }
        // The spawn trigger starts active and repeats; each firing waits nSpawnInterval and the
        // conditions below before deploying one unit at locString.
        spawnTrigger = CreateTrigger(name + m_CurrentCampIndex + "_TRIGGER_SPAWN", isActive: true, bOnce: false, true);
        TriggerCondition_Timer(nSpawnInterval);
        if (spawnArmy > -1)
        {
            // Ties spawning to the factory's army being within 10 of the placement point.
            TriggerCondition_ArmyDistanceToPoint(playerID, spawnArmy, locString, "<", 10f);
        }
        if (MaintainCount > 0)
        {
            // MaintainCount of 0 or below leaves the count uncapped; 4 stops spawning while the
            // player has 4 or more of strDeployUnit.
            TriggerCondition_PlayerUnitCount(playerID, strDeployUnit, "<", MaintainCount);
        }
        if (!string.IsNullOrEmpty(strReqQuestVar))
        {
            // A non-empty strReqQuestVar pauses this camp while that quest variable is not 0.
            TriggerCondition_QuestVarCheck(strReqQuestVar, "==", 0);
        }
        TriggerCondition_PlayerPopulation(playerID, "<", m_MaxPopAllowed);
        // Setting ATTACK_COMPLETE to any value other than 0 halts every camp built by either
        // Core_MakeCamp method.
        TriggerCondition_QuestVarCheck("ATTACK_COMPLETE", "==", 0);
        TriggerEffect_ArmyDeploy(playerID, deployArmy, strDeployUnit, locString, 1, "true");
        if (moveTrigger > -1)
        {
            // Firing the move trigger after each deploy sends the new unit, with the rest of the
            // deploy army, to strTargetLoc.
            TriggerEffect_FireEvent(moveTrigger);
        }
        if (nStartDelay > 0f)
        {
            // With a start delay the spawn trigger is switched off and a separate start trigger
            // fires it after nStartDelay seconds; a delay of 0 leaves it active at once.
            SetTriggerActive(isActive: false);
            CreateTrigger(name + m_CurrentCampIndex + "_TRIGGER_START", isActive: true, bOnce: false);
            TriggerCondition_Timer(nStartDelay);
            TriggerEffect_FireEvent(spawnTrigger);
        }
        // Only reached on success, so an early -1 return does not consume a camp index.
        m_CurrentCampIndex++;
        return spawnTrigger;
    }

    /// <summary>
    /// Same trigger setup as Core_MakeCampInArea, but the camp is anchored at a point and the
    /// factory is optional, so nothing returns early. locX/locZ go to PlaceAtLoc as given and,
    /// without a factory, through XFractionToMeters/ZFractionToMeters, so they are map fractions.
    /// The loop delay is nLoopDelay instead of a fixed 19 seconds.
    /// </summary>
    private int Core_MakeCampAtLoc(int playerID, string strFactoryUnit, string strDeployUnit, float nStartDelay, float nSpawnInterval, string strTargetLoc, bool bForceArmy, Class cSpawnerClass, float locX, float locZ, string strCampGrouping, float offsetX, float offsetZ, bool bRotate, string strReqQuestVar, int MaintainCount, List<Constraint> factoryConstraints, float minFactoryDistance, float maxFactoryDistance, float nLoopDelay, int nPredefinedArmyID)
    {
        float posX = 0f;
        float posZ = 0f;
        string name = "UtilsCA_CAMPL_";
        string locString = null;
        int loopTrigger = -1;
        int moveTrigger = -1;
        int spawnTrigger = -1;
        int spawnArmy = -1;
        int deployArmy = nPredefinedArmyID;
        if (deployArmy == -1)
        {
            deployArmy = CreateArmy(playerID, name + m_CurrentCampIndex + "_ARMY_DEPLOY");
        }
        if (!string.IsNullOrEmpty(strFactoryUnit))
        {
            // The factory is placed between minFactoryDistance and maxFactoryDistance of the
            // point, with every caller constraint added; a null list adds none.
            ObjectDef factoryDef = new ObjectDef(name + m_CurrentCampIndex + "_FACTORY");
            factoryDef.AddItem(strFactoryUnit, 1, 0f);
            factoryDef.SetMinDistance(minFactoryDistance);
            factoryDef.SetMaxDistance(maxFactoryDistance);
            factoryDef.AddToClass(cSpawnerClass);
            if (factoryConstraints != null)
            {
                foreach (Constraint factoryConstraint in factoryConstraints)
                {
                    factoryDef.AddConstraint(factoryConstraint);
                }
            }
            factoryDef.PlaceAtLoc(playerID, locX, locZ, 1);
            // locString comes from where the factory landed, which can differ from the requested
            // point.
            GetUnitPosition(factoryDef.GetUnitPlacedOfPlayer(playerID), out posX, out posZ);
            locString = GetTriggerLocationString(posX, posZ);
            spawnArmy = CreateArmy(playerID, name + m_CurrentCampIndex + "_ARMY_SPAWN");
            AddUnitsToArmy(playerID, spawnArmy, factoryDef.mID);
        }
        else
        {
            // With no factory, units deploy at the converted point itself; spawnArmy stays -1, so
            // the spawn trigger skips the distance condition.
            posX = XFractionToMeters(locX);
            posZ = ZFractionToMeters(locZ);
            locString = GetTriggerLocationString(posX, posZ);
        }
        if (!string.IsNullOrEmpty(strCampGrouping))
        {
            UtilsAH_AddGrouping(playerID, strCampGrouping, posX + offsetX, posZ + offsetZ, name, m_CurrentCampIndex, bRotate);
        }
        if (!string.IsNullOrEmpty(strTargetLoc))
        {
            if (bForceArmy)
            {
                loopTrigger = CreateTrigger(name + m_CurrentCampIndex + "_TRIGGER_LOOP", isActive: false, bOnce: false, true);
                TriggerCondition_Timer(nLoopDelay);
                TriggerEffect_ArmyMove(playerID, deployArmy, strTargetLoc, "true");
            }
            moveTrigger = CreateTrigger(name + m_CurrentCampIndex + "_TRIGGER_MOVE", isActive: false, bOnce: false);
            TriggerEffect_ArmyMove(playerID, deployArmy, strTargetLoc, "true", loopTrigger);
        }
        spawnTrigger = CreateTrigger(name + m_CurrentCampIndex + "_TRIGGER_SPAWN", isActive: true, bOnce: false, true);
        if (nSpawnInterval <= 5f)
        {
            // Spawners firing every 5 seconds or faster get trigger priority 4; slower ones keep
            // the default priority.
            SetTriggerPriority(4);
        }
        TriggerCondition_Timer(nSpawnInterval);
        if (spawnArmy > -1)
        {
            // Only added when a factory was placed and its spawn army exists.
            TriggerCondition_ArmyDistanceToPoint(playerID, spawnArmy, locString, "<", 10f);
        }
        if (MaintainCount > 0)
        {
            TriggerCondition_PlayerUnitCount(playerID, strDeployUnit, "<", MaintainCount);
        }
        if (!string.IsNullOrEmpty(strReqQuestVar))
        {
            TriggerCondition_QuestVarCheck(strReqQuestVar, "==", 0);
        }
        TriggerCondition_PlayerPopulation(playerID, "<", m_MaxPopAllowed);
        TriggerCondition_QuestVarCheck("ATTACK_COMPLETE", "==", 0);
        TriggerEffect_ArmyDeploy(playerID, deployArmy, strDeployUnit, locString, 1, "true");
        if (moveTrigger > -1)
        {
            TriggerEffect_FireEvent(moveTrigger);
        }
        if (nStartDelay > 0f)
        {
            SetTriggerActive(isActive: false);
            CreateTrigger(name + m_CurrentCampIndex + "_TRIGGER_START", isActive: true, bOnce: false);
            TriggerCondition_Timer(nStartDelay);
            TriggerEffect_FireEvent(spawnTrigger);
        }
        // Every call, factory or not, consumes one camp index.
        m_CurrentCampIndex++;
        return spawnTrigger;
    }

    /// <summary>
    /// Same lighting, enemy-team and guardian setup as the start of PostInitSetup, but with the
    /// three flags passed in instead of read from fields.
    /// </summary>
    private void CommonMapSetup(bool bIsRepeat, bool bIsElite, bool bIsLegendary)
    {
        // A day/night cycle replaces fixed lighting; the two are never both applied.
        if (VariableGet("UseDayNigthCycle", false))
        {
            SetDayNigthCycle(bIsRepeat);
        }
        else
        {
            SetMapLighting(bIsRepeat);
        }
        // EnemyTeamID holds comma-separated 1-based team numbers, each lowered by one before use;
        // "2,3" sets up team indexes 1 and 2.
        string strValue = VariableGet("EnemyTeamID", string.Empty);
        try
        {
            if (!string.IsNullOrEmpty(strValue))
            {
                string[] teamIds = strValue.Split(',');
                if (teamIds.Length != 0)
                {
                    foreach (string value in teamIds)
                    {
                        // Convert.ToInt32 throws on text that is not a number, so "3,x" sets up
                        // team index 2 from the first entry and then drops into the catch.
                        int teamId = Convert.ToInt32(value) - 1;
                        SetupAiEnemy(bIsRepeat, bIsElite, bIsLegendary, teamId);
                    }
                }
                else
                {
                    throw new Exception("Invalid EnemyTeamID");
                }
            }
            else
            {
                throw new Exception("Invalid EnemyTeamID");
            }
        }
        catch (Exception)
        {
            // An empty value or any entry that fails to parse ends here and falls back to team
            // index 1.
            Info("There wasn't a vaild EnemyTeamID");
            SetupAiEnemy(bIsRepeat, bIsElite, bIsLegendary, 1);
        }
        ModifyGuardians(bIsLegendary);
    }

    private void SetupAiEnemy(bool bIsRepeat, bool bIsElite, bool bIsLegendary, int teamId)
    {
        AddDPSHandlers(bIsRepeat, bIsElite, bIsLegendary, teamId);
        AddMarketManager(bIsRepeat, bIsLegendary, teamId);
        // Fortress, defense and age boosts are added only on repeat runs; the DPS handlers and
        // market manager are added on every run.
        if (bIsRepeat)
        {
            AddSpecialEnemyBoosts(bIsElite, bIsLegendary, teamId);
        }
    }

    /// <summary>
    /// Guardians are player 0's units. Legendary runs change only the raider chief; other runs
    /// apply a second set of values to four other guardian types.
    /// </summary>
    private void ModifyGuardians(bool bIsLegendary)
    {
        if (bIsLegendary)
        {
            UtilsCT_ModifyUnitHealth(0, "Nugget_Npc_RaiderChief", 1200f, 0f);
            UtilsCT_ModifyUnitMeleeDPS(0, "Nugget_Npc_RaiderChief", 2f, 1f, 1f, 1f);
        }
        else
        {
            UtilsCT_ModifyUnitHealth(0, "Nugget_Npc_Hippikon", 2500f, 0f);
            UtilsCT_ModifyUnitMeleeDPS(0, "Nugget_Npc_Hippikon", 2f, 2f, 2f, 1f);
            UtilsCT_ModifyUnitHealth(0, "Nugget_Npc_GuardWolf", 800f, 0f);
            UtilsCT_ModifyUnitMeleeDPS(0, "Nugget_Npc_GuardWolf", 2f, 2f, 2f, 1f);
            UtilsCT_ModifyUnitHealth(0, "Nugget_Npc_BanditArcher", 800f, 0f);
            UtilsCT_ModifyUnitMeleeDPS(0, "Nugget_Npc_BanditArcher", 2f, 2f, 2f, 1f);
            UtilsCT_ModifyUnitHealth(0, "Nugget_Npc_BadariSlinger", 800f, 0f);
            UtilsCT_ModifyUnitMeleeDPS(0, "Nugget_Npc_BadariSlinger", 2f, 2f, 2f, 1f);
        }
    }

    private void SetMapLighting(bool bIsRepeat)
    {
        // A non-empty "lighting" variable always wins; without it repeats roll one of four sets
        // and first runs set no lighting here.
        string lightSet = VariableGet("lighting", "");
        if (string.IsNullOrEmpty(lightSet))
        {
            if (bIsRepeat)
            {
                switch (RandInt(1, 4))
                {
                    case 1:
                        // Morning becomes MinoanMorning when region equals "Minoan Crete",
                        // compared ignoring case.
                        lightSet = ((string.Compare(region, "Minoan Crete", StringComparison.OrdinalIgnoreCase) != 0) ? "Morning" : "MinoanMorning");
                        break;
                    case 2:
                        lightSet = "Noon";
                        break;
                    case 3:
                        lightSet = "Afternoon";
                        break;
                    case 4:
                        lightSet = "Evening";
                        break;
                    default:
                        lightSet = "INVALID";
                        break;
                }
                Info("SetMapLighting: Random: LightSet:[" + lightSet + "]");
                SetLightingSet(lightSet);
            }
        }
        else
        {
            Info("SetMapLighting: NonRandom: LightSet:[" + lightSet + "]");
            SetLightingSet(lightSet);
        }
    }

    private void SetDayNigthCycle(bool bIsRepeat)
    {
        // Repeats start the cycle at a random point from 1 to 4; first runs always start at 1. The
        // three durations are the same either way.
        int startingTod = (bIsRepeat ? RandInt(1, 4) : 1);
        Info("SetDayNigthCycle: StartingTod:[" + startingTod + "]");
        UtilsCT_StartDayNightCycle(startingTod, 120f, 230f, 350f);
    }

    /// <summary>
    /// Every tier shares all arguments but the fifth: 350 on first runs, 500 on repeats and 800 on
    /// legendary runs, which take precedence over the repeat flag.
    /// </summary>
    private void AddMarketManager(bool bIsRepeat, bool bIsLegendary, int nTeam)
    {
        if (bIsLegendary)
        {
            UtilsEC_AddMarketManager(nTeam, 1500, 1000, -1000, 800, 20f);
        }
        else if (bIsRepeat)
        {
            UtilsEC_AddMarketManager(nTeam, 1500, 1000, -1000, 500, 20f);
        }
        else
        {
            UtilsEC_AddMarketManager(nTeam, 1500, 1000, -1000, 350, 20f);
        }
    }

    /// <summary>
    /// For each non-human player on nTeam, lowers the DPS of its melee and ranged military and
    /// registers pop-check toggles against each human player. The AI scan starts at player 1, while
    /// the human scan starts at player 0.
    /// </summary>
    private void AddDPSHandlers(bool bIsRepeat, bool bIsElite, bool bIsLegendary, int nTeam)
    {
        for (int aiPlayer = 1; aiPlayer < cNumberPlayers; aiPlayer++)
        {
            if (GetPlayerTeam(aiPlayer) != nTeam || IsPlayerHuman(aiPlayer))
            {
                continue;
            }
            Info("SetEnemyDPSHandlers: player:[" + aiPlayer + "] team: [" + nTeam + "]");
            // Unit lists are fetched once per AI player and reused for every human player.
            List<string> meleeUnits = UtilsCH_GetMilitaryByAttackType(aiPlayer, UnitAttackInfo.Melee);
            List<string> rangedUnits = UtilsCH_GetMilitaryByAttackType(aiPlayer, UnitAttackInfo.Ranged);
            for (int humanPlayer = 0; humanPlayer < cNumberPlayers; humanPlayer++)
            {
                if (!IsPlayerHuman(humanPlayer))
                {
                    continue;
                }
                // The legendary, repeat and first-run tiers are exclusive, as each earlier tier
                // ends with continue. Legendary: a -0.2 base and toggles at 30, 40 and 50 (0.1
                // each) and at 80, 120, 160 and 180 (0.2 each).
                if (bIsLegendary)
                {
                    // The base DPS changes sit inside the human loop, so they are issued once per
                    // human player; the last argument is true for melee lists and false for ranged
                    // on every call.
                    UtilsCT_ModifyUnitDPS(aiPlayer, meleeUnits, -0.2f, -0.2f, -0.2f, -0.2f, true);
                    UtilsCT_ModifyUnitDPS(aiPlayer, rangedUnits, -0.2f, -0.2f, -0.2f, -0.2f, false);
                    UtilsCT_SetDPSPopCheckToggle(0.1f, meleeUnits, aiPlayer, humanPlayer, 30, true);
                    UtilsCT_SetDPSPopCheckToggle(0.1f, meleeUnits, aiPlayer, humanPlayer, 40, true);
                    UtilsCT_SetDPSPopCheckToggle(0.1f, meleeUnits, aiPlayer, humanPlayer, 50, true);
                    UtilsCT_SetDPSPopCheckToggle(0.2f, meleeUnits, aiPlayer, humanPlayer, 80, true);
                    UtilsCT_SetDPSPopCheckToggle(0.2f, meleeUnits, aiPlayer, humanPlayer, 120, true);
                    UtilsCT_SetDPSPopCheckToggle(0.2f, meleeUnits, aiPlayer, humanPlayer, 160, true);
                    UtilsCT_SetDPSPopCheckToggle(0.2f, meleeUnits, aiPlayer, humanPlayer, 180, true);
                    UtilsCT_SetDPSPopCheckToggle(0.1f, rangedUnits, aiPlayer, humanPlayer, 30, false);
                    UtilsCT_SetDPSPopCheckToggle(0.1f, rangedUnits, aiPlayer, humanPlayer, 40, false);
                    UtilsCT_SetDPSPopCheckToggle(0.1f, rangedUnits, aiPlayer, humanPlayer, 50, false);
                    UtilsCT_SetDPSPopCheckToggle(0.2f, rangedUnits, aiPlayer, humanPlayer, 80, false);
                    UtilsCT_SetDPSPopCheckToggle(0.2f, rangedUnits, aiPlayer, humanPlayer, 120, false);
                    UtilsCT_SetDPSPopCheckToggle(0.2f, rangedUnits, aiPlayer, humanPlayer, 160, false);
                    UtilsCT_SetDPSPopCheckToggle(0.2f, rangedUnits, aiPlayer, humanPlayer, 180, false);
                    continue;
                }
                if (bIsRepeat)
                {
                    // bIsElite only counts here: it deepens the repeat base from -0.2 to -0.5,
                    // while a non-repeat elite run falls through to the first-run tier.
                    float dpsModifier = -0.2f;
                    if (bIsElite)
                    {
                        dpsModifier = -0.5f;
                    }
                    UtilsCT_ModifyUnitDPS(aiPlayer, meleeUnits, dpsModifier, dpsModifier, dpsModifier, dpsModifier, true);
                    UtilsCT_ModifyUnitDPS(aiPlayer, rangedUnits, dpsModifier, dpsModifier, dpsModifier, dpsModifier, false);
                    // Repeat toggles: 0.1 at 30, 0.05 at 40 and 50, then 0.1 at 80, 120 and 160,
                    // the same for melee and ranged.
                    UtilsCT_SetDPSPopCheckToggle(0.1f, meleeUnits, aiPlayer, humanPlayer, 30, true);
                    UtilsCT_SetDPSPopCheckToggle(0.05f, meleeUnits, aiPlayer, humanPlayer, 40, true);
                    UtilsCT_SetDPSPopCheckToggle(0.05f, meleeUnits, aiPlayer, humanPlayer, 50, true);
                    UtilsCT_SetDPSPopCheckToggle(0.1f, rangedUnits, aiPlayer, humanPlayer, 30, false);
                    UtilsCT_SetDPSPopCheckToggle(0.05f, rangedUnits, aiPlayer, humanPlayer, 40, false);
                    UtilsCT_SetDPSPopCheckToggle(0.05f, rangedUnits, aiPlayer, humanPlayer, 50, false);
                    UtilsCT_SetDPSPopCheckToggle(0.1f, meleeUnits, aiPlayer, humanPlayer, 80, true);
                    UtilsCT_SetDPSPopCheckToggle(0.1f, meleeUnits, aiPlayer, humanPlayer, 120, true);
                    UtilsCT_SetDPSPopCheckToggle(0.1f, meleeUnits, aiPlayer, humanPlayer, 160, true);
                    UtilsCT_SetDPSPopCheckToggle(0.1f, rangedUnits, aiPlayer, humanPlayer, 80, false);
                    UtilsCT_SetDPSPopCheckToggle(0.1f, rangedUnits, aiPlayer, humanPlayer, 120, false);
                    UtilsCT_SetDPSPopCheckToggle(0.1f, rangedUnits, aiPlayer, humanPlayer, 160, false);
                    continue;
                }
                // First-run tier: a -0.3 base and toggles at 40, 50, 60 and 70, starting later
                // than the repeat tier's first threshold of 30.
                UtilsCT_ModifyUnitDPS(aiPlayer, meleeUnits, -0.3f, -0.3f, -0.3f, -0.3f, true);
                UtilsCT_ModifyUnitDPS(aiPlayer, rangedUnits, -0.3f, -0.3f, -0.3f, -0.3f, false);
                UtilsCT_SetDPSPopCheckToggle(0.1f, meleeUnits, aiPlayer, humanPlayer, 40, true);
                UtilsCT_SetDPSPopCheckToggle(0.05f, meleeUnits, aiPlayer, humanPlayer, 50, true);
                UtilsCT_SetDPSPopCheckToggle(0.05f, meleeUnits, aiPlayer, humanPlayer, 60, true);
                UtilsCT_SetDPSPopCheckToggle(0.1f, meleeUnits, aiPlayer, humanPlayer, 70, true);
                UtilsCT_SetDPSPopCheckToggle(0.1f, rangedUnits, aiPlayer, humanPlayer, 40, false);
                UtilsCT_SetDPSPopCheckToggle(0.05f, rangedUnits, aiPlayer, humanPlayer, 50, false);
                UtilsCT_SetDPSPopCheckToggle(0.05f, rangedUnits, aiPlayer, humanPlayer, 60, false);
                UtilsCT_SetDPSPopCheckToggle(0.1f, rangedUnits, aiPlayer, humanPlayer, 70, false);
            }
        }
    }

    private void AddSpecialEnemyBoosts(bool bIsElite, bool bIsLegendary, int nTeam)
    {
        // Overload that always upgrades age techs; SetupAiEnemy uses this one.
        AddSpecialEnemyBoosts(bIsElite, bIsLegendary, nTeam, upgradeTech: true);
    }

    private void AddSpecialEnemyBoosts(bool bIsElite, bool bIsLegendary, int nTeam, bool upgradeTech)
    {
        for (int aiPlayer = 1; aiPlayer < cNumberPlayers; aiPlayer++)
        {
            if (GetPlayerTeam(aiPlayer) != nTeam || IsPlayerHuman(aiPlayer))
            {
                continue;
            }
            // Every AI player on the team gets the fortress health change; legendary runs add
            // fortress ranged DPS plus guard-tower health and ranged DPS.
            UtilsCT_ModifyUnitHealth(aiPlayer, UtilsCH_GetFortress(aiPlayer), 15000f, 0f);
            if (bIsLegendary)
            {
                UtilsCT_ModifyUnitRangedDPS(aiPlayer, UtilsCH_GetFortress(aiPlayer), 0f, 0.5f, 0.5f, 0.5f);
            }
            if (bIsLegendary)
            {
                UtilsCT_ModifyUnitHealth(aiPlayer, UtilsCH_GetGuardtower(aiPlayer), 5000f, 0f);
                UtilsCT_ModifyUnitRangedDPS(aiPlayer, UtilsCH_GetGuardtower(aiPlayer), 0f, 0.5f, 0.5f, 0.5f);
            }
            // The map variable takes precedence over elite and legendary; with neither, walls and
            // towers are left as they are.
            if (VariableGet("SetWallsAndTowersToAgeS", false))
            {
                SetWallsAndTowersToAgeS(aiPlayer);
            }
            else if (bIsElite || bIsLegendary)
            {
                // The player ID in the name gives each AI player its own one-shot trigger, which
                // activates the wall and tower techs for ages 1 through 4.
                CreateTrigger("p" + aiPlayer + "setWallsAndTowersToAge4", isActive: true, bOnce: true);
                for (int age = 1; age <= 4; age++)
                {
                    TriggerEffect_SetTechStatus(aiPlayer, UtilsCH_GetMiscTechByTypeAndAge(aiPlayer, MiscTechType.TechWAL, age), m_TechStatusActive);
                    TriggerEffect_SetTechStatus(aiPlayer, UtilsCH_GetMiscTechByTypeAndAge(aiPlayer, MiscTechType.TechTOW, age), m_TechStatusActive);
                }
            }
            // With upgradeTech false the player keeps the defense boosts but gets no timed age
            // upgrades.
            if (!upgradeTech)
            {
                continue;
            }
            float ageOneDelay = 480f;
            float ageTwoDelay = 900f;
            float ageThreeDelay = 1200f;
            float ageFourDelay = 1800f;
            // Legendary halves every delay: 480 becomes 240, 900 becomes 450, 1200 becomes 600 and
            // 1800 becomes 900.
            if (bIsLegendary)
            {
                ageOneDelay = 240f;
                ageTwoDelay = 450f;
                ageThreeDelay = 600f;
                ageFourDelay = 900f;
            }
            TechLevelSet ageOne = new TechLevelSet(1);
            TechLevelSet ageTwo = new TechLevelSet(2);
            TechLevelSet ageThree = new TechLevelSet(3);
            TechLevelSet ageFour = new TechLevelSet(4);
            // One upgrade per age from 1 to 4, each with its own delay, so later ages arrive
            // later.
            UtilsCH_UpgradeTech(aiPlayer, ageOne, ageOneDelay, true);
            UtilsCH_UpgradeTech(aiPlayer, ageTwo, ageTwoDelay, true);
            UtilsCH_UpgradeTech(aiPlayer, ageThree, ageThreeDelay, true);
            UtilsCH_UpgradeTech(aiPlayer, ageFour, ageFourDelay, true);
        }
    }

    /// <summary>
    /// A one-shot trigger per player activates a fixed list of tech IDs. Players whose civ matches
    /// 5 get a different three IDs in place of three others; the first three IDs and 302 are shared
    /// by both branches.
    /// </summary>
    private void SetWallsAndTowersToAgeS(int playerId)
    {
        CreateTrigger("p" + playerId + "setWallsAndTowersToAgeS", isActive: true, bOnce: true);
        TriggerEffect_SetTechStatus(playerId, 53, m_TechStatusActive);
        TriggerEffect_SetTechStatus(playerId, 54, m_TechStatusActive);
        TriggerEffect_SetTechStatus(playerId, 268, m_TechStatusActive);
        if (UtilsCH_IsCivMatching(playerId, 5))
        {
            TriggerEffect_SetTechStatus(playerId, 1502, m_TechStatusActive);
            TriggerEffect_SetTechStatus(playerId, 1503, m_TechStatusActive);
            TriggerEffect_SetTechStatus(playerId, 1504, m_TechStatusActive);
            TriggerEffect_SetTechStatus(playerId, 302, m_TechStatusActive);
        }
        else
        {
            TriggerEffect_SetTechStatus(playerId, 57, m_TechStatusActive);
            TriggerEffect_SetTechStatus(playerId, 58, m_TechStatusActive);
            TriggerEffect_SetTechStatus(playerId, 59, m_TechStatusActive);
            TriggerEffect_SetTechStatus(playerId, 302, m_TechStatusActive);
        }
    }

    /// <summary>
    /// Optionally queues the age's tech set with no delay, then builds a trigger that activates
    /// each age tech from 2 up to age. The loop condition never changes between passes, so either
    /// every age is set or none: civ 2 gets none, and civ 5 gets none when age is 2 or below. Age 3
    /// on another civ activates ages 2 and 3; age 1 leaves the trigger empty and age 0 or less
    /// builds no trigger.
    /// </summary>
    private void ForcePlayerAgeUp(int playerId, int age, bool upgradeTech)
    {
        if (upgradeTech)
        {
            TechLevelSet ageUpTech = new TechLevelSet(age);
            UtilsCH_UpgradeTech(playerId, ageUpTech, 0f);
        }
        if (age >= 1)
        {
            CreateTrigger("UtilsSelmevo_Force_Age_" + age + "_P" + playerId, true, true, false, 4, false, false);
            for (int nextAge = 2; nextAge <= age; nextAge++)
            {
                if (!UtilsCH_IsCivMatching(playerId, 2) && (age > 2 || !UtilsCH_IsCivMatching(playerId, 5)))
                {
                    TriggerEffect_SetTechStatus(playerId, UtilsCH_GetAgeTechID(playerId, nextAge), m_TechStatusActive);
                    continue;
                }
                break;
            }
        }
    }

    public override void Main()
    {
        UtilsGT_PreInit();
        SetStatusText("", 0.01f);
        // The elite flag is read from the "bIsELITE" key, unlike the other two flags.
        _bIsRepeat = VariableGet("IsREPEAT", false);
        _bIsElite = VariableGet("bIsELITE", false);
        _bIsLegendary = VariableGet("IsLEGENDARY", false);
        _mainPlayerId = VariableGet("MainPlayerID", -1);
        // -1 is the default for a missing key and falls back to player 1.
        if (_mainPlayerId == -1)
        {
            Info("No MainPlayerID specified, defaulting to 1");
            _mainPlayerId = 1;
        }
        string scenarioFile = VariableGet("scenarioFile", "");
        // Without scenarioFile only a failure status is shown and no map is built.
        if (string.IsNullOrEmpty(scenarioFile))
        {
            SetStatusText("Failed to load. Invalid _ScenarioFile.", 1f);
        }
        else
        {
            // Called before the scenario loads, so the object replacements are registered first.
            PreInitSetup();
            GetTerrain("Greek Coast");
            InitializeFromScenario(scenarioFile);
            SetSkipBeautify(skip: true);
            Class cSpawnerClass = new Class("questTargets");
            new ClassDistanceConstraint("quest target constraint", cSpawnerClass, 30f);
            // The returned set reaches PostInitSetup, which looks up the transport units in it by
            // key.
            ExternalObjectSet objSet = PlaceExternalObjects(cSpawnerClass, 0f);
            UtilsGT_Init();
            FinishMapVisuals();
            PostInitSetup(objSet);
            SetStatusText("Done.", 1f);
        }
    }

    private void PreInitSetup()
    {
        // The warship is replaced with a player 2 naval unit type, and the utility boat is matched
        // to the main player's civ.
        AddObjectReplacement("Ce_Shp_Warship", UtilsCH_GetCivUnitBuiltBy_NAV01(2, 2, 2));
        UtilsCH_ReplaceUnitToMatchPlayerCiv("Eg_civ_UtilityBoat", _mainPlayerId);
    }

    private void FinishMapVisuals()
    {
    }

    private void PostInitSetup(ExternalObjectSet objSet)
    {
        // Logs every flag, the region and the main player so a run's settings show in the output.
        Info("MAP SETTINGS: bIsREPEAT:[" + _bIsRepeat + "], bIsELITE:[" + _bIsElite + "], bIsLEGENDARY:[" + _bIsLegendary + "], region:[" + region + "], MainPlayerID:[" + _mainPlayerId + "]");
        if (VariableGet("UseDayNigthCycle", false))
        {
            SetDayNigthCycle(_bIsRepeat);
        }
        else
        {
            SetMapLighting(_bIsRepeat);
        }
        // Same parsing and team-index-1 fallback as CommonMapSetup, here using the stored flags.
        string strValue = VariableGet("EnemyTeamID", string.Empty);
        try
        {
            if (!string.IsNullOrEmpty(strValue))
            {
                string[] teamIds = strValue.Split(',');
                if (teamIds.Length != 0)
                {
                    foreach (string value in teamIds)
                    {
                        int teamId = Convert.ToInt32(value) - 1;
                        SetupAiEnemy(_bIsRepeat, _bIsElite, _bIsLegendary, teamId);
                    }
                }
                else
                {
                    throw new Exception("Invalid EnemyTeamID");
                }
            }
            else
            {
                throw new Exception("Invalid EnemyTeamID");
            }
        }
        catch (Exception)
        {
            Info("There wasn't a vaild EnemyTeamID");
            SetupAiEnemy(_bIsRepeat, _bIsElite, _bIsLegendary, 1);
        }
        ModifyGuardians(_bIsLegendary);
        // Forbids every unit and disables every civ tech for the main player, after the enemy
        // setup above.
        UtilsCH_ForbidAllUnits(_mainPlayerId);
        UtilsCH_DisableAllCivTech(_mainPlayerId);
        int transportArmy = CreateArmy(_mainPlayerId, "TRANSPORT");
        // Only external objects keyed "PlayerStartTransport" join the transport army; with none it
        // stays empty.
        foreach (KeyValuePair<string, ObjectDef> entry in objSet.ObjectList)
        {
            if (entry.Key == "PlayerStartTransport")
            {
                AddUnitsToArmy(_mainPlayerId, transportArmy, entry.Value.mID);
            }
        }
        // dockCount matches the five GiveBenefit calls below.
        int dockCount = 5;
        // Each of the five quest areas is a dock that gives the transport army a benefit. Area A
        // always gives benefit 1, B–D roll it from 1 to 5 and E from 3 to 5.
        GiveBenefit(1, dockCount, transportArmy, UtilsAH_ConvertAreaToTriggerString("Quest_Area_A"), 1, 1);
        GiveBenefit(2, dockCount, transportArmy, UtilsAH_ConvertAreaToTriggerString("Quest_Area_B"), 1, 5);
        GiveBenefit(3, dockCount, transportArmy, UtilsAH_ConvertAreaToTriggerString("Quest_Area_C"), 1, 5);
        GiveBenefit(4, dockCount, transportArmy, UtilsAH_ConvertAreaToTriggerString("Quest_Area_D"), 1, 5);
        GiveBenefit(5, dockCount, transportArmy, UtilsAH_ConvertAreaToTriggerString("Quest_Area_E"), 3, 5);
        // Player 2's age-2 and age-4 ranged unit types get a range change of 8, its ballista a
        // speed change of -3 and its guard tower a change of -2 against ships.
        _age2RangedUnitType = UtilsCH_GetCivUnitBuiltBy_ARC01(2, 2, 2);
        _age4RangedUnitType = UtilsCH_GetCivUnitBuiltBy_ARC01(2, 4, 4);
        _guardTowerUnitType = UtilsCH_GetPlayerCivUnitBySuffix(2, "Bldg_GuardTower");
        UtilsCT_ModifyUnitRange(2, _age2RangedUnitType, 8f);
        UtilsCT_ModifyUnitRange(2, _age4RangedUnitType, 8f);
        UtilsCT_ModifyUnitSpeed(2, BallistaUnitType, -3f);
        UtilsCT_ModifyUnitDPSVsShips(2, _guardTowerUnitType, -2f, false);
        // The QuestVarSet effects below are added after this one-shot OBSTACLE_MANAGER trigger, so
        // the chosen layout is applied when it fires.
        CreateTrigger("OBSTACLE_MANAGER", isActive: true, bOnce: true);
        // RandInt(1, 5) picks one of three obstacle layouts. Rolls 1–2 keep the maze patrol and
        // scatter infantry; roll 3 keeps the patrol and forces a tower spawn; rolls 4–5 keep the
        // walls and roll the spawn type.
        int obstacleRoll = RandInt(1, 5);
        if (obstacleRoll < 3)
        {
            TriggerEffect_QuestVarSet("DELETE_MAZE_WALLS", 1);
            Area spawnArea = FindArea("Player2");
            Class cSpawnerClass = new Class("spawnClass");
            Constraint edgeConstraint = new EdgeDistanceConstraint("CONSTRAIN_MAZE_EDGE", spawnArea, 10f);
            Constraint classConstraint = new ClassDistanceConstraint("CONSTRAIN_MAZE_CLASS", cSpawnerClass, 20f);
            // i runs from 0 to 12, so 13 groups are placed; the shared class and constraints keep
            // each group 10 from the Player2 area's edge and 20 from every other group.
            for (int i = 0; i <= 12; i++)
            {
                int maxAge = RandInt(1, 4);
                // Bigger units come in smaller groups: age 1 places 5 units and age 4 places 2.
                int unitCount = 6 - maxAge;
                string item = UtilsCH_GetCivUnitBuiltBy_INF01(2, 1, maxAge);
                ObjectDef objectDef = new ObjectDef("OBJ_" + i);
                objectDef.AddItem(item, unitCount, 5f);
                objectDef.AddToClass(cSpawnerClass);
                objectDef.AddConstraint(edgeConstraint);
                objectDef.AddConstraint(classConstraint);
                objectDef.PlaceInArea(2, spawnArea, 1);
            }
        }
        else if (obstacleRoll == 3)
        {
            TriggerEffect_QuestVarSet("DELETE_MAZE_WALLS", 1);
            SetupEnemySpawn("499,0,203", "507,0,188", "492,0,190", "498,0,166", "507,0,155", "517,0,165", bForceTower: true);
        }
        else
        {
            TriggerEffect_QuestVarSet("DELETE_MAZE_PATROL", 1);
            // RandInt(1, 100) > 50 splits evenly between the two location sets.
            if (RandInt(1, 100) > 50)
            {
                SetupEnemySpawn("499,0,203", "507,0,188", "492,0,190", "498,0,166", "507,0,155", "517,0,165", bForceTower: false);
            }
            else
            {
                SetupEnemySpawn("455,0,218", "507,0,173", "500,0,184", "562,0,147", "527,0,240", "493,0,102", bForceTower: false);
            }
        }
        // These three spawns are added whatever the obstacle roll.
        SetupEnemySpawn("111,0,193", "98,0,160", "117,0,143", "62,0,117", "61,0,92", "81,0,87", bForceTower: false);
        SetupEnemySpawn("163,0,143", "171,0,164", "183,0,180", "214,0,163", "204,0,146", "195,0,125", bForceTower: false);
        SetupEnemySpawn("652,0,200", "664,0,190", "672,0,181", "680,0,169", "609,0,147", "627,0,126", bForceTower: false);
    }
}
