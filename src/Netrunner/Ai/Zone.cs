using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;

namespace Netrunner.Ai
{
    /// <summary>
    /// One tracked Corporation zone: its slots in order, each slot holding the titles it may be.
    /// </summary>
    public class Zone
    {
        public CardInstanceZoneType Type;
        public Server Server;
        public ZoneRestriction Restriction;
        public List<Entries> Data = new List<Entries>();

        public Zone(CardInstanceZoneType type, Server server, ZoneRestriction restriction)
        {
            Type = type;
            Server = server;
            Restriction = restriction;
        }

        public override string ToString()
        {
            return Type + " " + Server + " " + Restriction + " (" + Data.Count + " slots)\n" +
                   string.Join("\n", Data.Select((entries, i) => i + ": " + entries));
        }
    }

    /// <summary>
    /// One hidden slot: for each title it may be, one probability per copy of that title. The lists
    /// handed out are the stored ones, so callers may change the values in place.
    /// </summary>
    public class Entries
    {
        private readonly Dictionary<string, List<float>> mProbabilities = new Dictionary<string, List<float>>();

        public int Count => mProbabilities.Count;

        public IEnumerable<string> Keys => mProbabilities.Keys;

        public IEnumerable<string> GetTitles() => mProbabilities.Keys;

        public bool Has(string title) => mProbabilities.ContainsKey(title);

        public void Add(string title, float probability) => mProbabilities[title].Add(probability);

        public void Set(string title, List<float> perCopyProbabilities) => mProbabilities[title] = perCopyProbabilities;

        public List<float> Get(string title) => mProbabilities[title];

        public List<float> Probabilities(string title) => mProbabilities[title];

        public void Remove(string title) => mProbabilities.Remove(title);

        public void Clear() => mProbabilities.Clear();

        public override string ToString()
        {
            return string.Join(", ", mProbabilities.Select(pair =>
                pair.Key + " " + pair.Value.Sum().ToString("F3")));
        }
    }
}
