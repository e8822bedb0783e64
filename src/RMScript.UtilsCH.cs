/*
 * Maps a player's civ and an age to unit names, building names and tech ids, and writes triggers
 * that forbid units, disable age techs or raise a player's age. A name is the civ's prefix, an
 * underscore and a suffix, with GetPlayerCiv's result used as the index into m_CivPrefixes.
 * m_CivUnits holds each unit's building code, age and attack kind; the lookups by building, the
 * lookups by attack and the forbid trigger all walk it. Each trigger-writing method makes its
 * trigger, named with the next m_CurrentCHTriggerIndex, before adding conditions and effects to
 * it.
 */
using System.Collections.Generic;

public partial class RMScript : RandomMap
{
    public enum UnitAttackInfo
    {
        Melee,
        Ranged
    }

    public enum MiscTechType
    {
        TechWAL,
        TechTOW
    }

    public class TechLevelSet
    {
        public int Age;

        public TechLevelSet(int age)
        {
            Age = age;
        }
    }

    private class CivUnit
    {
        public string Code;
        public int Age;
        public string Suffix;
        public UnitAttackInfo Attack;

        public CivUnit(string code, int age, string suffix, UnitAttackInfo attack)
        {
            Code = code;
            Age = age;
            Suffix = suffix;
            Attack = attack;
        }
    }

    private const string BallistaUnitType = "Npc_Sie_Ballista";
    /// <summary>
    /// Indexed by the civ number, so civ 0 gives Gr and civ 7 gives In; a civ of 8 or above falls
    /// outside the array.
    /// </summary>
    private static readonly string[] m_CivPrefixes = { "Gr", "Eg", "Ce", "Pe", "Ba", "No", "Ro", "In" };
    /// <summary>
    /// Rows that share a building code differ by age, so lookups by code choose among them by age;
    /// INF01 has one row for each of ages 1 to 4.
    /// </summary>
    private static readonly CivUnit[] m_CivUnits =
    {
        new CivUnit("INF01", 1, "Inf_Spearman", UnitAttackInfo.Melee),
        new CivUnit("INF01", 2, "Inf_Swordsman", UnitAttackInfo.Melee),
        new CivUnit("INF01", 3, "Inf_Axeman", UnitAttackInfo.Melee),
        new CivUnit("INF01", 4, "Inf_Halberdier", UnitAttackInfo.Melee),
        new CivUnit("ARC01", 2, "Arc_Archer", UnitAttackInfo.Ranged),
        new CivUnit("ARC01", 4, "Arc_Longbowman", UnitAttackInfo.Ranged),
        new CivUnit("NAV01", 2, "Shp_Warship", UnitAttackInfo.Ranged),
        new CivUnit("NAV01", 4, "Shp_Juggernaut", UnitAttackInfo.Ranged),
        new CivUnit("SIE01", 3, "Sie_Catapult", UnitAttackInfo.Ranged)
    };
    // Wall and tower techs of ages 1 to 4, the ids that SetWallsAndTowersToAgeS sets.
    private static readonly int[] m_WallTechs = { 53, 54, 268, 302 };
    private static readonly int[] m_TowerTechs = { 57, 58, 59, 302 };
    /// <summary>
    /// Used for civ 5 players instead of m_TowerTechs; both lists end in 302, the same id as the
    /// last wall tech.
    /// </summary>
    private static readonly int[] m_TowerTechsCiv5 = { 1502, 1503, 1504, 302 };

    private string UtilsCH_GetPlayerCivUnitBySuffix(int playerId, string suffix)
    {
        // For a civ 1 player and suffix Arc_Archer this gives Eg_Arc_Archer.
        return m_CivPrefixes[GetPlayerCiv(playerId)] + "_" + suffix;
    }

    /// <summary>
    /// The unit of the building code with the highest age within minAge and maxAge, or null if none.
    /// </summary>
    private string UtilsCH_GetCivUnitBuiltBy(int playerId, string code, int minAge, int maxAge)
    {
        CivUnit best = null;
        foreach (CivUnit unit in m_CivUnits)
        {
            // Keeps the highest age in range, and a tie keeps the first row because the test is
            // strictly greater. INF01 with ages 2 to 3 passes Swordsman, then Axeman, and returns
            // Axeman; ARC01 with 3 to 3 matches no row and gives null.
            if (unit.Code == code && unit.Age >= minAge && unit.Age <= maxAge && (best == null || unit.Age > best.Age))
            {
                best = unit;
            }
        }
        return best == null ? null : UtilsCH_GetPlayerCivUnitBySuffix(playerId, best.Suffix);
    }

    private string UtilsCH_GetCivUnitBuiltBy_INF01(int playerId, int minAge, int maxAge)
    {
        return UtilsCH_GetCivUnitBuiltBy(playerId, "INF01", minAge, maxAge);
    }

    private string UtilsCH_GetCivUnitBuiltBy_ARC01(int playerId, int minAge, int maxAge)
    {
        return UtilsCH_GetCivUnitBuiltBy(playerId, "ARC01", minAge, maxAge);
    }

    private string UtilsCH_GetCivUnitBuiltBy_NAV01(int playerId, int minAge, int maxAge)
    {
        return UtilsCH_GetCivUnitBuiltBy(playerId, "NAV01", minAge, maxAge);
    }

    private string UtilsCH_GetCivUnitBuiltBy_SIE01(int playerId, int minAge, int maxAge)
    {
        return UtilsCH_GetCivUnitBuiltBy(playerId, "SIE01", minAge, maxAge);
    }

    /// <summary>
    /// Takes every row of the attack kind at every age, in table order: Ranged gives five names and
    /// Melee four.
    /// </summary>
    private List<string> UtilsCH_GetMilitaryByAttackType(int playerId, UnitAttackInfo attack)
    {
        List<string> units = new List<string>();
        foreach (CivUnit unit in m_CivUnits)
        {
            if (unit.Attack == attack)
            {
                units.Add(UtilsCH_GetPlayerCivUnitBySuffix(playerId, unit.Suffix));
            }
        }
        return units;
    }

    private string UtilsCH_GetFortress(int playerId)
    {
        return UtilsCH_GetPlayerCivUnitBySuffix(playerId, "Bldg_Fortress");
    }

    private string UtilsCH_GetGuardtower(int playerId)
    {
        return UtilsCH_GetPlayerCivUnitBySuffix(playerId, "Bldg_GuardTower");
    }

    private bool UtilsCH_IsCivMatching(int playerId, int civ)
    {
        return GetPlayerCiv(playerId) == civ;
    }

    /// <summary>
    /// Replaces unitType with the same name under the player's civ prefix, e.g. Eg_civ_UtilityBoat
    /// becomes Gr_civ_UtilityBoat for a civ 0 player.
    /// </summary>
    private void UtilsCH_ReplaceUnitToMatchPlayerCiv(string unitType, int playerId)
    {
        // The suffix is everything after the first underscore; a type with no underscore gives
        // IndexOf -1, so the whole name becomes the suffix.
        AddObjectReplacement(unitType, UtilsCH_GetPlayerCivUnitBySuffix(playerId, unitType.Substring(unitType.IndexOf('_') + 1)));
    }

    private int UtilsCH_GetAgeTechID(int playerId, int age)
    {
        int civ = GetPlayerCiv(playerId);
        // Age 1 or lower reads the start tech; ages 2 to 4 read columns 0 to 2, so age 3 reads
        // column 1.
        return age <= 1 ? m_TechData_Start[civ] : m_TechData_Age[civ, age - 2];
    }

    private int UtilsCH_GetMiscTechByTypeAndAge(int playerId, MiscTechType techType, int age)
    {
        int[] techs = techType == MiscTechType.TechWAL ? m_WallTechs : (UtilsCH_IsCivMatching(playerId, 5) ? m_TowerTechsCiv5 : m_TowerTechs);
        // Age must be 1 to 4 and is read at index age - 1; for a civ 5 player, the tower tech for
        // age 2 is 1503.
        return techs[age - 1];
    }

    private void UtilsCH_ForbidAllUnits(int playerId)
    {
        // The index is read before it is raised, so each call names its trigger with a new number.
        CreateTrigger("UtilsCH_" + m_CurrentCHTriggerIndex++ + "_FORBID", true, true);
        foreach (CivUnit unit in m_CivUnits)
        {
            TriggerEffect_ForbidUnit(playerId, UtilsCH_GetPlayerCivUnitBySuffix(playerId, unit.Suffix));
        }
        // These suffixes are not in m_CivUnits, so they are forbidden one by one in the same
        // trigger.
        foreach (string suffix in new[] { "Civ_FishingBoat", "Civ_UtilityBoat", "Bldg_GuardTower", "Bldg_Fortress" })
        {
            TriggerEffect_ForbidUnit(playerId, UtilsCH_GetPlayerCivUnitBySuffix(playerId, suffix));
        }
    }

    private void UtilsCH_DisableAllCivTech(int playerId)
    {
        int civ = GetPlayerCiv(playerId);
        CreateTrigger("UtilsCH_" + m_CurrentCHTriggerIndex++ + "_DISABLE_TECH", true, true);
        // Collects ten ids: the start tech, then for each of the three later ages its age,
        // champion age and dummy age techs.
        List<int> techs = new List<int> { m_TechData_Start[civ] };
        for (int i = 0; i < 3; i++)
        {
            techs.Add(m_TechData_Age[civ, i]);
            techs.Add(m_TechData_ChampionAge[civ, i]);
            techs.Add(m_TechData_DummyAge[civ, i]);
        }
        foreach (int techId in techs)
        {
            // Ids of -1 get no effect.
            if (techId != -1)
            {
                TriggerEffect_SetTechStatus(playerId, techId, 0);
            }
        }
    }

    /// <summary>
    /// Sets the age tech of the level, and with includeLowerLevels that of every lower level, to
    /// active once delay seconds have passed.
    /// </summary>
    private void UtilsCH_UpgradeTech(int playerId, TechLevelSet level, float delay, bool includeLowerLevels = false)
    {
        CreateTrigger("UtilsCH_" + m_CurrentCHTriggerIndex++ + "_UPGRADE_AGE_" + level.Age, true, true);
        // A delay of 0 or less adds no timer condition.
        if (delay > 0f)
        {
            TriggerCondition_Timer(delay);
        }
        // Level age 3 with includeLowerLevels sets ages 1, 2 and 3 in that order; without it, only
        // age 3.
        for (int age = includeLowerLevels ? 1 : level.Age; age <= level.Age; age++)
        {
            TriggerEffect_SetTechStatus(playerId, UtilsCH_GetAgeTechID(playerId, age), m_TechStatusActive);
        }
    }
}
