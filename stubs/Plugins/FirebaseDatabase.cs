// Stand-in for the Firebase Realtime Database SDK: one in-memory tree (thread-safe), with real
// multi-path updates, removals and OrderByValue/StartAt/EndAt/LimitToLast queries; tasks complete at once.
// With GAME_DATABASE naming a JSON file, the tree is read from it at start and written to it on each change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase.Database;

public sealed class FirebaseDatabase
{
    static readonly string file = Environment.GetEnvironmentVariable("GAME_DATABASE");
    static readonly FirebaseDatabase instance = new FirebaseDatabase();
    internal static readonly object gate = new object();
    internal object root = file != null && System.IO.File.Exists(file) ? ToStored(Facebook.MiniJSON.Json.Deserialize(System.IO.File.ReadAllText(file))) : null; // null, a scalar, or a Node

    public static FirebaseDatabase DefaultInstance => instance;
    public DatabaseReference RootReference => new DatabaseReference(this, new string[0]);

    internal void Save()
    {
        if (file != null) System.IO.File.WriteAllText(file, Facebook.MiniJSON.Json.Serialize(ToPlain(root)));
    }

    // Host/test-facing: forget every stored value.
    public void Reset() { lock (gate) root = null; }

    internal sealed class Node : SortedDictionary<string, object>
    {
        public Node() : base(KeyComparer.Instance) { }
    }

    // Firebase key order: integer-like keys first, numerically, then the others as strings.
    internal sealed class KeyComparer : IComparer<string>
    {
        public static readonly KeyComparer Instance = new KeyComparer();
        public int Compare(string a, string b)
        {
            bool ia = long.TryParse(a, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long x);
            bool ib = long.TryParse(b, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long y);
            if (ia != ib) return ia ? -1 : 1;
            return ia && x != y ? x.CompareTo(y) : string.CompareOrdinal(a, b);
        }
    }

    internal static string[] Split(string path) => path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

    // A given value as stored: scalars as given, dictionaries and lists as nodes; empty ones vanish.
    internal static object ToStored(object value)
    {
        if (value == null || value is string || value is bool || value.GetType().IsPrimitive || value is decimal) return value;
        var node = new Node();
        if (value is IDictionary dict)
            foreach (DictionaryEntry e in dict) Put(node, Convert.ToString(e.Key, CultureInfo.InvariantCulture), e.Value);
        else if (value is IList list)
            for (int i = 0; i < list.Count; i++) Put(node, i.ToString(CultureInfo.InvariantCulture), list[i]);
        else throw new ArgumentException("Unsupported value type " + value.GetType().Name);
        return node.Count == 0 ? null : node;
    }

    static void Put(Node node, string key, object value)
    {
        object v = ToStored(value);
        if (v != null) node[key] = v;
    }

    // A copy callers may keep: nodes become Dictionary<string, object> in key order.
    internal static object ToPlain(object stored)
    {
        if (!(stored is Node node)) return stored;
        var d = new Dictionary<string, object>();
        foreach (var kv in node) d[kv.Key] = ToPlain(kv.Value);
        return d;
    }

    internal object Get(string[] path)
    {
        object cur = root;
        foreach (string seg in path)
            if (!(cur is Node node) || !node.TryGetValue(seg, out cur)) return null;
        return cur;
    }

    internal void Set(string[] path, object stored)
    {
        if (path.Length == 0) { root = stored; return; }
        if (stored == null)
        {
            var parents = new List<Node>();
            object cur = root;
            foreach (string seg in path)
            {
                if (!(cur is Node n)) return;
                parents.Add(n);
                if (!n.TryGetValue(seg, out cur)) return;
            }
            // Remove the value, then the parents it leaves empty: Firebase keeps no empty nodes.
            for (int i = parents.Count - 1; i >= 0; i--)
            {
                parents[i].Remove(path[i]);
                if (parents[i].Count > 0) return;
            }
            root = null;
            return;
        }
        if (!(root is Node)) root = new Node();
        var node = (Node)root;
        for (int i = 0; i < path.Length - 1; i++)
        {
            if (!node.TryGetValue(path[i], out object next) || !(next is Node)) node[path[i]] = next = new Node();
            node = (Node)next;
        }
        node[path[path.Length - 1]] = stored;
    }
}

/// <summary>
/// Reads go only through GetValueAsync. This stub has no ValueChanged or ChildAdded events, which
/// in the SDK notify listeners of each change.
/// </summary>
public class Query
{
    internal readonly FirebaseDatabase db;
    internal readonly string[] path;
    bool orderByValue;
    double? startAt, endAt;
    int? limitToLast;

    internal Query(FirebaseDatabase db, string[] path) { this.db = db; this.path = path; }

    Query With(Action<Query> change)
    {
        var q = new Query(db, path) { orderByValue = orderByValue, startAt = startAt, endAt = endAt, limitToLast = limitToLast };
        change(q);
        return q;
    }

    public Query OrderByValue() => With(q => q.orderByValue = true);
    public Query StartAt(double value) => With(q => q.startAt = value);
    public Query EndAt(double value) => With(q => q.endAt = value);
    public Query LimitToLast(int limit) => limit > 0 ? With(q => q.limitToLast = limit) : throw new ArgumentException("Limit must be positive");

    public Task<DataSnapshot> GetValueAsync()
    {
        string key = path.Length == 0 ? null : path[path.Length - 1];
        lock (FirebaseDatabase.gate)
        {
            object stored = db.Get(path);
            if (!(stored is FirebaseDatabase.Node node) || (!orderByValue && startAt == null && endAt == null && limitToLast == null))
                return Task.FromResult(new DataSnapshot(key, FirebaseDatabase.ToPlain(stored), null));
            var list = orderByValue ? node.OrderBy(kv => kv, ValueOrder.Instance).ToList() : node.ToList();
            if (startAt != null) list = list.Where(kv => ValueOrder.Compare(kv.Value, startAt.Value) >= 0).ToList();
            if (endAt != null) list = list.Where(kv => ValueOrder.Compare(kv.Value, endAt.Value) <= 0).ToList();
            if (limitToLast != null) list = list.Skip(Math.Max(0, list.Count - limitToLast.Value)).ToList();
            var result = list.ToDictionary(kv => kv.Key, kv => FirebaseDatabase.ToPlain(kv.Value));
            return Task.FromResult(new DataSnapshot(key, result.Count == 0 ? null : result, list.Select(kv => kv.Key).ToList()));
        }
    }

    // Firebase value order: null, false, true, numbers ascending, strings, objects; ties by key.
    sealed class ValueOrder : IComparer<KeyValuePair<string, object>>
    {
        public static readonly ValueOrder Instance = new ValueOrder();

        static int Rank(object v) => v == null ? 0 : v is bool b ? (b ? 2 : 1) : v is string ? 4 : v is IDictionary ? 5 : 3;
        static double Num(object v) => Convert.ToDouble(v, CultureInfo.InvariantCulture);

        public static int Compare(object a, object b)
        {
            int ra = Rank(a), rb = Rank(b);
            if (ra != rb) return ra.CompareTo(rb);
            return ra == 3 ? Num(a).CompareTo(Num(b)) : ra == 4 ? string.CompareOrdinal((string)a, (string)b) : 0;
        }

        public int Compare(KeyValuePair<string, object> a, KeyValuePair<string, object> b)
        {
            int c = Compare(a.Value, b.Value);
            return c != 0 ? c : FirebaseDatabase.KeyComparer.Instance.Compare(a.Key, b.Key);
        }
    }
}

/// <summary>
/// Writes go only through UpdateChildrenAsync and RemoveValueAsync; the SDK's DatabaseReference
/// also offers SetValueAsync and Push, which this stub lacks.
/// </summary>
public class DatabaseReference : Query
{
    internal DatabaseReference(FirebaseDatabase db, string[] path) : base(db, path) { }

    public DatabaseReference Child(string pathString)
    {
        var segs = FirebaseDatabase.Split(pathString);
        if (segs.Length == 0) throw new ArgumentException("Invalid path: \"" + pathString + "\"");
        return new DatabaseReference(db, path.Concat(segs).ToArray());
    }

    public Task RemoveValueAsync() => UpdateChildrenAsync(null, null);

    // Keys are paths relative to this reference; one may not lie inside another.
    public Task UpdateChildrenAsync(IDictionary<string, object> update)
    {
        if (update == null) return Task.FromException(new ArgumentNullException(nameof(update)));
        return UpdateChildrenAsync(update, null);
    }

    Task UpdateChildrenAsync(IDictionary<string, object> update, object single)
    {
        try
        {
            List<(string[] path, object value)> writes = update == null ? new List<(string[], object)> { (path, FirebaseDatabase.ToStored(single)) }
                : update.Select(kv => (path.Concat(FirebaseDatabase.Split(kv.Key)).ToArray(), FirebaseDatabase.ToStored(kv.Value))).ToList();
            foreach (var a in writes)
                foreach (var b in writes)
                    if (!ReferenceEquals(a.path, b.path) && a.path.Length <= b.path.Length && a.path.SequenceEqual(b.path.Take(a.path.Length)))
                        throw new ArgumentException("Path /" + string.Join("/", a.path) + " overlaps /" + string.Join("/", b.path) + " in one update");
            lock (FirebaseDatabase.gate)
            {
                foreach (var w in writes) db.Set(w.path, w.value);
                db.Save();
            }
            return Task.CompletedTask;
        }
        catch (Exception e) { return Task.FromException(e); }
    }
}

public class DataSnapshot
{
    readonly List<string> order; // child keys in query order, when a query ordered them

    internal DataSnapshot(string key, object value, List<string> order) { Key = key; Value = value; this.order = order; }

    public string Key { get; }
    public object Value { get; }
    public long ChildrenCount => Value is Dictionary<string, object> d ? d.Count : 0;

    public IEnumerable<DataSnapshot> Children
    {
        get
        {
            if (!(Value is Dictionary<string, object> d)) yield break;
            foreach (string k in order ?? d.Keys.OrderBy(k => k, FirebaseDatabase.KeyComparer.Instance).ToList())
                yield return new DataSnapshot(k, d[k], null);
        }
    }

    public DataSnapshot Child(string path)
    {
        var segs = FirebaseDatabase.Split(path);
        object cur = Value;
        foreach (string seg in segs)
            if (!(cur is Dictionary<string, object> d) || !d.TryGetValue(seg, out cur)) { cur = null; break; }
        return new DataSnapshot(segs.Length == 0 ? Key : segs[segs.Length - 1], cur, null);
    }
}
