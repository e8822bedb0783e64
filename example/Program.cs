// The host's part: sets the players, seed and map variables, starts the script and prints the map it made.
using System;
using System.Globalization;

public static class Program
{
    public static void Main(string[] args)
    {
        foreach (string arg in args)
        {
            // Each argument is split at its first '=', so a value may contain more; a=b=c gives
            // name a and value b=c. A repeated variable name keeps its last value.
            int eq = arg.IndexOf('=');
            string name = arg.Substring(0, eq), value = arg.Substring(eq + 1);
            if (name == "player")
            {
                // A player value is civ,team,kind, and players take ids in the order given, so the
                // first player= argument is player 0. Any kind other than human counts as not
                // human.
                string[] p = value.Split(',');
                RandomMap.Players.Add(new RandomMap.Player { Civ = int.Parse(p[0], CultureInfo.InvariantCulture), Team = int.Parse(p[1], CultureInfo.InvariantCulture), Human = p[2] == "human" });
            }
            else if (name == "seed")
            {
                RandomMap.Seed = int.Parse(value, CultureInfo.InvariantCulture);
            }
            else
            {
                RandomMap.Variables[name] = value;
            }
        }
        // The constructor clears the static record and seeds the random numbers from Seed, so the
        // settings above must come first.
        new RMScript().Main();
        Console.WriteLine("status: " + RandomMap.StatusText);
        Console.WriteLine("terrain: " + RandomMap.Terrain + "; lighting: " + RandomMap.LightingSet + "; skip beautify: " + RandomMap.SkipBeautify);
        foreach (var replacement in RandomMap.Replacements)
        {
            Console.WriteLine("replace: " + replacement.Key + " -> " + replacement.Value);
        }
        RandomMap.Log.ForEach(line => Console.WriteLine("log: " + line));
        RandomMap.Units.ForEach(Console.WriteLine);
        RandomMap.Armies.ForEach(Console.WriteLine);
        RandomMap.Triggers.ForEach(Console.WriteLine);
    }
}
