using System;
using System.Collections.Generic;

public partial class RMScript : RandomMap
{
    private int _gtPlayerTierValue;

    /// <summary>
    /// The main player's level, from the PlayerLevel map variable and held within the starting and
    /// the maximum level, gives the guardian tier: one tier for each _gtLevelsPerTier levels.
    /// </summary>
    private void UtilsGT_PreInit()
    {
        int playerLevel = Math.Min(Math.Max(VariableGet("PlayerLevel", _gtStartingPlayerLevel), _gtStartingPlayerLevel), _gtMaxPlayerLevel);
        _gtPlayerTierValue = (playerLevel - _gtStartingPlayerLevel) / _gtLevelsPerTier;
        Info("UtilsGT_PreInit: PlayerLevel:[" + playerLevel + "] Tier:[" + _gtPlayerTierValue + "]");
    }

    /// <summary>
    /// Stores the tier in its quest variable and gives player 0's nugget guardians the tier's health
    /// and damage.
    /// </summary>
    private void UtilsGT_Init()
    {
        CreateTrigger("UtilsGT_" + _gtCurrentTrackingIndex++ + "_PLAYER_TIER", true, true);
        TriggerEffect_QuestVarSet(_gtPlayerTier, _gtPlayerTierValue);
        List<string> guardians = new List<string> { "Nugget_Npc_RaiderChief", "Nugget_Npc_Hippikon", "Nugget_Npc_GuardWolf", "Nugget_Npc_BanditArcher", "Nugget_Npc_BadariSlinger" };
        foreach (string guardian in guardians)
        {
            UtilsCT_ModifyUnitHealth(0, guardian, _gtNuggetHp[_gtPlayerTierValue], 0f);
        }
        float melee = _gtNuggetMeleeDps[_gtPlayerTierValue];
        float ranged = _gtNuggetRangedDps[_gtPlayerTierValue];
        UtilsCT_ModifyUnitDPS(0, guardians, melee, melee, melee, melee, true);
        UtilsCT_ModifyUnitDPS(0, guardians, ranged, ranged, ranged, ranged, false);
    }
}
