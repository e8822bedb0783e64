// Stand-in for the game engine's map API, which is not part of this project. It records the map that
// the script asks for (status, log, units, armies, triggers) and places objects by their constraints;
// it builds no playable map.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

public abstract class RandomMap
{
    public enum ModifyProtoUnitFields
    {
        Speed, Health, Range,
        MeleeVsInfantry, MeleeVsCavalry, MeleeVsRanged, MeleeVsBuildings, MeleeVsShips,
        RangedVsInfantry, RangedVsCavalry, RangedVsRanged, RangedVsBuildings, RangedVsShips
    }

    public class Player
    {
        public int Civ, Team;
        public bool Human;
    }

    public class Unit
    {
        public int Id, Player, DefId;
        public string Type;
        public float X, Z;
        public override string ToString() => "unit " + Id + ": player " + Player + " " + Type + " at " + GetTriggerLocationString(X, Z);
    }

    public class Army
    {
        public int Id, Player;
        public string Name;
        public List<int> UnitIds = new List<int>();
        public override string ToString() => "army " + Id + ": player " + Player + " " + Name + " [" + string.Join(", ", UnitIds) + "]";
    }

    public class Trigger
    {
        public int Id, Priority;
        public string Name;
        public bool IsActive, Once, RunImmediately, Minimized, Temporary;
        public List<string> Conditions = new List<string>(), Effects = new List<string>();
        public override string ToString() => "trigger " + Id + " " + Name + ": active=" + IsActive + " once=" + Once + " runImmediately=" + RunImmediately
            + " priority=" + Priority + " minimized=" + Minimized + " temporary=" + Temporary
            + string.Concat(Conditions.Select(c => "\n  if " + c)) + string.Concat(Effects.Select(e => "\n  do " + e));
    }

    // Host settings, set before the script is made.
    public static Dictionary<string, string> Variables = new Dictionary<string, string>();
    public static List<Player> Players = new List<Player>();
    public static int Seed;

    // The record of the map.
    public static string StatusText, Terrain, LightingSet;
    public static bool SkipBeautify;
    public static List<string> Log;
    public static Dictionary<string, string> Replacements;
    public static List<Unit> Units;
    public static List<Army> Armies;
    public static List<Trigger> Triggers;
    public static string region;
    internal static List<Area> Areas;
    internal static List<KeyValuePair<string, Unit>> ScenarioObjects;
    internal static float Width, Height;
    internal static Random Rng = new Random(0);
    private static Trigger current;

    protected RandomMap()
    {
        StatusText = Terrain = LightingSet = region = null;
        SkipBeautify = false;
        Log = new List<string>();
        Replacements = new Dictionary<string, string>();
        Units = new List<Unit>();
        Armies = new List<Army>();
        Triggers = new List<Trigger>();
        Areas = new List<Area>();
        ScenarioObjects = new List<KeyValuePair<string, Unit>>();
        Width = Height = 0f;
        current = null;
        ObjectDef.NextId = 0;
        Rng = new Random(Seed);
    }

    public abstract void Main();

    public static int cNumberPlayers => Players.Count;

    internal static string Fmt(string name, params object[] args) =>
        name + "(" + string.Join(", ", args.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture))) + ")";

    public static T VariableGet<T>(string name, T defaultValue)
    {
        try
        {
            return Variables.TryGetValue(name, out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public static int RandInt(int min, int max) => Rng.Next(min, max + 1);
    public static void Info(string text) => Log.Add(text);
    public static void SetStatusText(string text, float progress) => StatusText = text;
    public static void GetTerrain(string name) => Terrain = name;
    public static void SetSkipBeautify(bool skip) => SkipBeautify = skip;
    public static void SetLightingSet(string lightSet) => LightingSet = lightSet;
    public static void AddObjectReplacement(string from, string to) => Replacements[from] = to;
    public static int GetPlayerCiv(int player) => Players[player].Civ;
    public static int GetPlayerTeam(int player) => Players[player].Team;
    public static bool IsPlayerHuman(int player) => Players[player].Human;
    public static Area FindArea(string name) => Areas.Find(a => a.Name == name);
    public static float XFractionToMeters(float fraction) => fraction * Width;
    public static float ZFractionToMeters(float fraction) => fraction * Height;

    public static string GetTriggerLocationString(float x, float z) =>
        (int)Math.Round(x) + ",0," + (int)Math.Round(z);

    public static void GetUnitPosition(int unitId, out float x, out float z)
    {
        x = Units[unitId].X;
        z = Units[unitId].Z;
    }

    /// <summary>Reads the scenario: size, region, areas and objects, one a line.</summary>
    public static void InitializeFromScenario(string file)
    {
        foreach (string line in File.ReadAllLines(file))
        {
            string[] f = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length == 0 || f[0].StartsWith("#"))
            {
                continue;
            }
            Func<int, float> num = i => float.Parse(f[i], CultureInfo.InvariantCulture);
            switch (f[0])
            {
                case "size":
                    Width = num(1);
                    Height = num(2);
                    break;
                case "region":
                    region = string.Join(" ", f.Skip(1));
                    break;
                case "area":
                    Areas.Add(new Area(f[1], num(2), num(3), num(4)));
                    break;
                case "object":
                    string type = Replacements.TryGetValue(f[3], out string to) ? to : f[3];
                    ScenarioObjects.Add(new KeyValuePair<string, Unit>(f[1], new Unit { Player = int.Parse(f[2], CultureInfo.InvariantCulture), Type = type, X = num(4), Z = num(5) }));
                    break;
            }
        }
    }

    public static ExternalObjectSet PlaceExternalObjects(Class objectClass, float clusterDistance)
    {
        ExternalObjectSet set = new ExternalObjectSet();
        foreach (KeyValuePair<string, Unit> entry in ScenarioObjects)
        {
            ObjectDef def = new ObjectDef(entry.Key);
            def.AddItem(entry.Value.Type, 1, clusterDistance);
            def.AddToClass(objectClass);
            def.Put(entry.Value.Player, entry.Value.X, entry.Value.Z);
            set.ObjectList.Add(new KeyValuePair<string, ObjectDef>(entry.Key, def));
        }
        return set;
    }

    public static int CreateArmy(int player, string name)
    {
        Armies.Add(new Army { Id = Armies.Count, Player = player, Name = name });
        return Armies.Count - 1;
    }

    public static void AddUnitsToArmy(int player, int army, int objectDefId) =>
        Armies[army].UnitIds.AddRange(Units.Where(u => u.DefId == objectDefId && u.Player == player).Select(u => u.Id));

    public static int CreateTrigger(string name, bool isActive = true, bool bOnce = true, bool bRunImmediately = false, int priority = 0, bool bMinimized = false, bool bTemporary = false)
    {
        current = new Trigger { Id = Triggers.Count, Name = name, IsActive = isActive, Once = bOnce, RunImmediately = bRunImmediately, Priority = priority, Minimized = bMinimized, Temporary = bTemporary };
        Triggers.Add(current);
        return current.Id;
    }

    public static void SwitchToTrigger(int triggerId) => current = Triggers[triggerId];
    public static void SetTriggerActive(bool isActive) => current.IsActive = isActive;
    public static void SetTriggerPriority(int priority) => current.Priority = priority;

    private static void Condition(string name, params object[] args) => current.Conditions.Add(Fmt(name, args));
    private static void Effect(string name, params object[] args) => current.Effects.Add(Fmt(name, args));

    public static void TriggerCondition_Timer(float seconds) => Condition("Timer", seconds);
    public static void TriggerCondition_ArmyDistanceToPoint(int player, int army, string loc, string op, float distance) => Condition("ArmyDistanceToPoint", player, army, loc, op, distance);
    public static void TriggerCondition_PlayerUnitCount(int player, string type, string op, int count) => Condition("PlayerUnitCount", player, type, op, count);
    public static void TriggerCondition_QuestVarCheck(string name, string op, int value) => Condition("QuestVarCheck", name, op, value);
    public static void TriggerCondition_PlayerPopulation(int player, string op, int population) => Condition("PlayerPopulation", player, op, population);
    public static void TriggerCondition_PlayerResource(int player, string resource, string op, float amount) => Condition("PlayerResource", player, resource, op, amount);

    public static void TriggerEffect_ArmyMove(int player, int army, string loc, string cond, int loopTrigger = -1) => Effect("ArmyMove", player, army, loc, cond, loopTrigger);
    public static void TriggerEffect_ArmyDeploy(int player, int army, string type, string loc, int count, string cond) => Effect("ArmyDeploy", player, army, type, loc, count, cond);
    public static void TriggerEffect_FireEvent(int triggerId) => Effect("FireEvent", triggerId);
    public static void TriggerEffect_QuestVarSet(string name, int value) => Effect("QuestVarSet", name, value);
    public static void TriggerEffect_SetTechStatus(int player, int techId, int status) => Effect("SetTechStatus", player, techId, status);
    public static void TriggerEffect_UnitCreateMulti(int player, string type, string loc, int count, float heading) => Effect("UnitCreateMulti", player, type, loc, count, heading);
    public static void TriggerEffect_ModifyProtounit(int player, string type, ModifyProtoUnitFields field, float amount) => Effect("ModifyProtounit", player, type, field, amount);
    public static void TriggerEffect_ArmyFlash(int player, int army, float seconds) => Effect("ArmyFlash", player, army, seconds);
    public static void TriggerEffect_ArmyConvert(int player, int army, int newPlayer) => Effect("ArmyConvert", player, army, newPlayer);
    public static void TriggerEffect_ForbidUnit(int player, string type) => Effect("ForbidUnit", player, type);
    public static void TriggerEffect_SetLighting(string lightSet, float transitionSeconds) => Effect("SetLighting", lightSet, transitionSeconds);
    public static void TriggerEffect_GrantResources(int player, string resource, float amount) => Effect("GrantResources", player, resource, amount);
}

public class Class
{
    public string Name;
    internal List<float[]> Points = new List<float[]>();
    public Class(string name) => Name = name;
}

public class Area
{
    public string Name;
    public float X, Z, Radius;
    public Area(string name, float x, float z, float radius)
    {
        Name = name;
        X = x;
        Z = z;
        Radius = radius;
    }
}

public abstract class Constraint
{
    public string Name;
    protected readonly float distance;
    protected Constraint(string name, float distance)
    {
        Name = name;
        this.distance = distance;
    }
    public abstract bool Allows(float x, float z);
    protected static double Distance(float x, float z, float toX, float toZ) => Math.Sqrt((x - toX) * (x - toX) + (z - toZ) * (z - toZ));
}

/// <summary>At least that far inside the area's edge.</summary>
public class EdgeDistanceConstraint : Constraint
{
    private readonly Area area;
    public EdgeDistanceConstraint(string name, Area area, float distance) : base(name, distance) => this.area = area;
    public override bool Allows(float x, float z) => Distance(x, z, area.X, area.Z) <= area.Radius - distance;
}

/// <summary>At least that far from every point placed in the class.</summary>
public class ClassDistanceConstraint : Constraint
{
    private readonly Class cls;
    public ClassDistanceConstraint(string name, Class cls, float distance) : base(name, distance) => this.cls = cls;
    public override bool Allows(float x, float z) => cls.Points.All(p => Distance(x, z, p[0], p[1]) >= distance);
}

public class ExternalObjectSet
{
    public List<KeyValuePair<string, ObjectDef>> ObjectList = new List<KeyValuePair<string, ObjectDef>>();
}

public class ObjectDef
{
    internal static int NextId;
    public int mID = NextId++;
    public string Name;
    public bool RandomRotation;
    private float minDistance, maxDistance;
    private readonly List<Tuple<string, int, float>> items = new List<Tuple<string, int, float>>();
    private readonly List<Class> classes = new List<Class>();
    private readonly List<Constraint> constraints = new List<Constraint>();

    public ObjectDef(string name) => Name = name;
    public void AddItem(string type, int count, float clusterDistance) => items.Add(Tuple.Create(type, count, clusterDistance));
    public void AddToClass(Class c) => classes.Add(c);
    public void AddConstraint(Constraint c) => constraints.Add(c);
    public void SetMinDistance(float distance) => minDistance = distance;
    public void SetMaxDistance(float distance) => maxDistance = distance;
    public void SetRandomRotation(bool rotate) => RandomRotation = rotate;

    public int GetUnitPlacedOfPlayer(int player) => RandomMap.Units.Where(u => u.DefId == mID && u.Player == player).Select(u => u.Id).DefaultIfEmpty(-1).First();

    public void PlaceInArea(int player, Area area, int count) =>
        Place(player, count, area.X, area.Z, 0f, area.Radius, true);

    public void PlaceAtLoc(int player, float xFraction, float zFraction, int count) =>
        Place(player, count, RandomMap.XFractionToMeters(xFraction), RandomMap.ZFractionToMeters(zFraction), minDistance, maxDistance, false);

    /// <summary>Each copy takes the first of up to 100 random points around x, z that every constraint allows.</summary>
    private void Place(int player, int count, float x, float z, float min, float max, bool inCircle)
    {
        for (int copy = 0; copy < count; copy++)
        {
            float[] point = null;
            for (int attempt = 0; attempt < 100 && point == null; attempt++)
            {
                double angle = RandomMap.Rng.NextDouble() * 2 * Math.PI;
                double r = inCircle ? max * Math.Sqrt(RandomMap.Rng.NextDouble()) : min + (max - min) * RandomMap.Rng.NextDouble();
                float px = x + (float)(r * Math.Cos(angle)), pz = z + (float)(r * Math.Sin(angle));
                if (constraints.All(c => c.Allows(px, pz)))
                {
                    point = new[] { px, pz };
                }
            }
            if (point == null)
            {
                RandomMap.Info("ObjectDef " + Name + ": no point allowed for player " + player);
                continue;
            }
            Put(player, point[0], point[1]);
        }
    }

    internal void Put(int player, float x, float z)
    {
        classes.ForEach(c => c.Points.Add(new[] { x, z }));
        foreach (Tuple<string, int, float> item in items)
        {
            for (int i = 0; i < item.Item2; i++)
            {
                double angle = RandomMap.Rng.NextDouble() * 2 * Math.PI, r = item.Item3 * RandomMap.Rng.NextDouble();
                RandomMap.Units.Add(new RandomMap.Unit { Id = RandomMap.Units.Count, Player = player, DefId = mID, Type = item.Item1, X = x + (float)(r * Math.Cos(angle)), Z = z + (float)(r * Math.Sin(angle)) });
            }
        }
    }
}
