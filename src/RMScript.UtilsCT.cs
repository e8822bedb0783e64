/*
 * Writes triggers that change unit stats, switch extra damage for an AI player's units on and off
 * with a human player's population, cycle the lighting and grant resources. Most methods open a
 * trigger through UtilsCT_CreateTrigger, which names it from m_CurrentCTTriggerIndex and adds a
 * timer when asked, and then add their effects to it. UtilsCT_AddDPSEffects makes no trigger and
 * writes to the trigger made or switched to last. The population toggle and the day-night cycle
 * make several triggers directly, then go back to earlier ones with SwitchToTrigger to add effects
 * that fire one another, so the triggers chain.
 */
using System.Collections.Generic;

public partial class RMScript : RandomMap
{
    /// <summary>
    /// The array order is the cycle order; startingTod counts into it from 1.
    /// </summary>
    private static readonly string[] m_DayNightLightSets = { "Morning", "Noon", "Afternoon", "Evening" };

    /// <summary>
    /// Creates the next UtilsCT trigger, waiting delay seconds when delay is above 0, and returns its id.
    /// </summary>
    private int UtilsCT_CreateTrigger(string suffix, float delay)
    {
        // The index is read before it is raised, so each trigger gets a new number; the timer
        // attaches to the trigger just made.
        int triggerId = CreateTrigger("UtilsCT_" + m_CurrentCTTriggerIndex++ + "_" + suffix, true, true);
        if (delay > 0f)
        {
            TriggerCondition_Timer(delay);
        }
        return triggerId;
    }

    private void UtilsCT_ModifyUnitHealth(int playerId, string unitType, float amount, float delay)
    {
        UtilsCT_CreateTrigger("HEALTH", delay);
        TriggerEffect_ModifyProtounit(playerId, unitType, RMScript.ModifyProtoUnitFields.Health, amount);
    }

    private void UtilsCT_ModifyUnitRange(int playerId, string unitType, float amount)
    {
        UtilsCT_CreateTrigger("RANGE", 0f);
        TriggerEffect_ModifyProtounit(playerId, unitType, RMScript.ModifyProtoUnitFields.Range, amount);
    }

    private void UtilsCT_ModifyUnitSpeed(int playerId, string unitType, float amount)
    {
        UtilsCT_CreateTrigger("SPEED", 0f);
        TriggerEffect_ModifyProtounit(playerId, unitType, RMScript.ModifyProtoUnitFields.Speed, amount);
    }

    /// <summary>
    /// Adds to the current trigger the damage changes against infantry, cavalry, ranged units and
    /// buildings, to the melee or the ranged attack.
    /// </summary>
    private void UtilsCT_AddDPSEffects(int playerId, string unitType, float vsInfantry, float vsCavalry, float vsRanged, float vsBuildings, bool bMelee)
    {
        // Adds to whichever trigger was made or switched to last and makes none itself, so every
        // caller opens a trigger first; bMelee picks the melee or the ranged field for all four
        // targets.
        TriggerEffect_ModifyProtounit(playerId, unitType, bMelee ? RMScript.ModifyProtoUnitFields.MeleeVsInfantry : RMScript.ModifyProtoUnitFields.RangedVsInfantry, vsInfantry);
        TriggerEffect_ModifyProtounit(playerId, unitType, bMelee ? RMScript.ModifyProtoUnitFields.MeleeVsCavalry : RMScript.ModifyProtoUnitFields.RangedVsCavalry, vsCavalry);
        TriggerEffect_ModifyProtounit(playerId, unitType, bMelee ? RMScript.ModifyProtoUnitFields.MeleeVsRanged : RMScript.ModifyProtoUnitFields.RangedVsRanged, vsRanged);
        TriggerEffect_ModifyProtounit(playerId, unitType, bMelee ? RMScript.ModifyProtoUnitFields.MeleeVsBuildings : RMScript.ModifyProtoUnitFields.RangedVsBuildings, vsBuildings);
    }

    private void UtilsCT_ModifyUnitMeleeDPS(int playerId, string unitType, float vsInfantry, float vsCavalry, float vsRanged, float vsBuildings)
    {
        UtilsCT_CreateTrigger("MELEE_DPS", 0f);
        UtilsCT_AddDPSEffects(playerId, unitType, vsInfantry, vsCavalry, vsRanged, vsBuildings, true);
    }

    private void UtilsCT_ModifyUnitRangedDPS(int playerId, string unitType, float vsInfantry, float vsCavalry, float vsRanged, float vsBuildings)
    {
        UtilsCT_CreateTrigger("RANGED_DPS", 0f);
        UtilsCT_AddDPSEffects(playerId, unitType, vsInfantry, vsCavalry, vsRanged, vsBuildings, false);
    }

    private void UtilsCT_ModifyUnitDPS(int playerId, List<string> unitTypes, float vsInfantry, float vsCavalry, float vsRanged, float vsBuildings, bool bMelee)
    {
        // One trigger takes every type, with four effects each: three types give twelve effects.
        UtilsCT_CreateTrigger("DPS", 0f);
        foreach (string unitType in unitTypes)
        {
            UtilsCT_AddDPSEffects(playerId, unitType, vsInfantry, vsCavalry, vsRanged, vsBuildings, bMelee);
        }
    }

    private void UtilsCT_ModifyUnitDPSVsShips(int playerId, string unitType, float amount, bool bMelee)
    {
        UtilsCT_CreateTrigger("DPS_VS_SHIPS", 0f);
        TriggerEffect_ModifyProtounit(playerId, unitType, bMelee ? RMScript.ModifyProtoUnitFields.MeleeVsShips : RMScript.ModifyProtoUnitFields.RangedVsShips, amount);
    }

    /// <summary>
    /// Gives the AI player's units amount more damage while the human player's population is at
    /// least nPopulation, and takes it back while it is below: ON and OFF fire each other in turn.
    /// </summary>
    private void UtilsCT_SetDPSPopCheckToggle(float amount, List<string> unitTypes, int aiPlayer, int humanPlayer, int nPopulation, bool bMelee)
    {
        // OFF is made inactive and ON active, so ON, which adds the bonus, is the one that can
        // fire first.
        int offTrigger = CreateTrigger("UtilsCT_" + m_CurrentCTTriggerIndex++ + "_DPS_POP_" + nPopulation + "_OFF", false, true);
        TriggerCondition_PlayerPopulation(humanPlayer, "<", nPopulation);
        foreach (string unitType in unitTypes)
        {
            // OFF subtracts from all four targets the same amount that ON adds.
            UtilsCT_AddDPSEffects(aiPlayer, unitType, -amount, -amount, -amount, -amount, bMelee);
        }
        int onTrigger = CreateTrigger("UtilsCT_" + m_CurrentCTTriggerIndex++ + "_DPS_POP_" + nPopulation + "_ON", true, true);
        TriggerCondition_PlayerPopulation(humanPlayer, ">=", nPopulation);
        foreach (string unitType in unitTypes)
        {
            UtilsCT_AddDPSEffects(aiPlayer, unitType, amount, amount, amount, amount, bMelee);
        }
        // ON is still the trigger being written, so this FireEvent of OFF goes on ON; switching to
        // OFF then puts the FireEvent of ON on OFF, so each fires the other.
        TriggerEffect_FireEvent(offTrigger);
        RMScript.SwitchToTrigger(offTrigger);
        TriggerEffect_FireEvent(onTrigger);
    }

    /// <summary>
    /// Sets the light set of startingTod (1 Morning to 4 Evening) now, then moves on to the next set
    /// after each stage's length, Evening lasting the night's.
    /// </summary>
    private void UtilsCT_StartDayNightCycle(int startingTod, float transition, float dayLength, float nightLength)
    {
        // startingTod must be 1 to 4; 1 indexes Morning.
        SetLightingSet(m_DayNightLightSets[startingTod - 1]);
        int[] stageTriggers = new int[m_DayNightLightSets.Length];
        for (int i = 0; i < stageTriggers.Length; i++)
        {
            // Only the starting stage's trigger is active; the others wait to be fired by the
            // stage before them.
            stageTriggers[i] = CreateTrigger("UtilsCT_" + m_CurrentCTTriggerIndex++ + "_DAY_NIGHT_" + m_DayNightLightSets[i], i == startingTod - 1, true);
            // Evening, the last stage, waits nightLength; the others wait dayLength.
            TriggerCondition_Timer(i == stageTriggers.Length - 1 ? nightLength : dayLength);
        }
        // Effects are added in a second pass because each stage fires the next stage's trigger,
        // whose id exists only once all four triggers are made.
        for (int i = 0; i < stageTriggers.Length; i++)
        {
            // The next stage wraps around: for Evening, i = 3, so (3 + 1) % 4 gives 0, which is
            // Morning.
            int next = (i + 1) % stageTriggers.Length;
            RMScript.SwitchToTrigger(stageTriggers[i]);
            TriggerEffect_SetLighting(m_DayNightLightSets[next], transition);
            TriggerEffect_FireEvent(stageTriggers[next]);
        }
    }

    private int UtilsCT_GrantResources(int playerId, float food, float wood, float gold, float stone, float favor)
    {
        // The id is returned, so a caller can switch back to this trigger to add more effects.
        int triggerId = UtilsCT_CreateTrigger("GRANT_RESOURCES", 0f);
        string[] resources = { "Food", "Wood", "Gold", "Stone", "Favor" };
        float[] amounts = { food, wood, gold, stone, favor };
        for (int i = 0; i < resources.Length; i++)
        {
            // A zero amount adds no effect; (0, 100, 0, 0, 5) gives two effects, Wood 100 and
            // Favor 5.
            if (amounts[i] != 0f)
            {
                TriggerEffect_GrantResources(playerId, resources[i], amounts[i]);
            }
        }
        return triggerId;
    }
}
