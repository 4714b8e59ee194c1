// Part of the stand-in for the shop's REST API: the in-memory store of JSON records.
using System.Text.Json.Nodes;

namespace ApiStub
{
    public class Store
    {
        private readonly Dictionary<string, List<JsonObject>> _collections = new(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new();

        public void Load(string path)
        {
            var seed = JsonNode.Parse(File.ReadAllText(path))!.AsObject();
            foreach (var (name, records) in seed)
            {
                foreach (var record in records!.AsArray())
                {
                    Add(name, record!.AsObject());
                }
            }
        }

        public JsonArray List(string collection)
        {
            lock (_lock)
            {
                return new JsonArray(Records(collection).Select(r => (JsonNode)WithDetails(collection, r)).ToArray());
            }
        }

        public JsonObject? Find(string collection, string id)
        {
            lock (_lock)
            {
                var record = Records(collection).FirstOrDefault(r => SameId(IdOf(r), id));
                return record == null ? null : WithDetails(collection, record);
            }
        }

        public JsonObject? Add(string collection, JsonObject record)
        {
            lock (_lock)
            {
                var records = Records(collection);
                var id = IdOf(record);
                if (string.IsNullOrEmpty(id) || id == Guid.Empty.ToString())
                {
                    record["id"] = Guid.NewGuid().ToString();
                }
                else if (records.Any(r => SameId(IdOf(r), id)))
                {
                    return null;
                }
                var stored = (JsonObject)record.DeepClone();
                records.Add(stored);
                return (JsonObject)stored.DeepClone();
            }
        }

        public bool Replace(string collection, JsonObject record)
        {
            lock (_lock)
            {
                var records = Records(collection);
                var index = records.FindIndex(r => SameId(IdOf(r), IdOf(record)));
                if (index < 0)
                {
                    return false;
                }
                records[index] = (JsonObject)record.DeepClone();
                return true;
            }
        }

        private List<JsonObject> Records(string collection)
        {
            if (!_collections.TryGetValue(collection, out var records))
            {
                _collections[collection] = records = new List<JsonObject>();
            }
            return records;
        }

        // A dish is served with its details, each detail with its brand
        private JsonObject WithDetails(string collection, JsonObject record)
        {
            var copy = (JsonObject)record.DeepClone();
            if (string.Equals(collection, "MonAn", StringComparison.OrdinalIgnoreCase))
            {
                var details = Records("ChiTietMonAn")
                    .Where(ct => SameId(ct["monAnId"]?.ToString(), IdOf(record)))
                    .Select(ct =>
                    {
                        var detail = (JsonObject)ct.DeepClone();
                        var brand = Records("ThuongHieu").FirstOrDefault(th => SameId(IdOf(th), ct["thuongHieuId"]?.ToString()));
                        detail["thuongHieu"] = brand?.DeepClone();
                        return (JsonNode)detail;
                    });
                copy["chiTietMonAns"] = new JsonArray(details.ToArray());
            }
            return copy;
        }

        private static string? IdOf(JsonObject record) => record["id"]?.ToString();

        private static bool SameId(string? a, string? b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
