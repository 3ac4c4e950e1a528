// Stand-in for the vendor's web services: the in-memory records, loaded from the data file (one
// JSON array per record kind) and never written back, with the $filter rules of the services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PublicationsServer
{
    public class RecordStore
    {
        private readonly Dictionary<string, List<JObject>> _records = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);

        public RecordStore(string dataFile)
        {
            if (string.IsNullOrEmpty(dataFile))
                return;
            foreach (var kind in JObject.Parse(File.ReadAllText(dataFile)).Properties())
                _records[kind.Name] = kind.Value.Children<JObject>().ToList();
        }

        public List<JObject> All(string kind)
        {
            if (!_records.TryGetValue(kind, out var list))
                _records[kind] = list = new List<JObject>();
            return list;
        }

        public JObject Find(string kind, string idField, int id)
        {
            return All(kind).FirstOrDefault(r => (int?)r[idField] == id);
        }

        public int NextId(string kind, string idField)
        {
            return All(kind).Select(r => (int?)r[idField] ?? 0).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// "Field eq|ne value" clauses joined by "and" / "or" ("and" binds first); strings in single
        /// quotes. No filter keeps every record.
        /// </summary>
        public IEnumerable<JObject> Where(string kind, string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
                return All(kind);
            var alternatives = Split(filter.Trim(), "or")
                .Select(a => Split(a, "and").Select(Clause).ToList())
                .ToList();
            return All(kind).Where(r => alternatives.Any(all => all.All(test => test(r))));
        }

        private static IEnumerable<string> Split(string text, string word)
        {
            return System.Text.RegularExpressions.Regex.Split(text, $@"\s+{word}\s+(?=(?:[^']*'[^']*')*[^']*$)",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        private static Func<JObject, bool> Clause(string clause)
        {
            var match = System.Text.RegularExpressions.Regex.Match(clause.Trim(), @"^(\w+)\s+(eq|ne)\s+(.+)$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new FormatException("Unsupported filter: " + clause);
            string field = match.Groups[1].Value, value = match.Groups[3].Value.Trim();
            bool quoted = value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'");
            if (quoted)
                value = value.Substring(1, value.Length - 2).Replace("''", "'");
            bool equal = match.Groups[2].Value.Equals("eq", StringComparison.OrdinalIgnoreCase);
            return record =>
            {
                var token = record.GetValue(field, StringComparison.OrdinalIgnoreCase);
                string actual = token == null || token.Type == JTokenType.Null ? "null" : token.ToString();
                bool same = quoted ? actual == value : actual.Equals(value, StringComparison.OrdinalIgnoreCase);
                return same == equal;
            };
        }
    }
}
