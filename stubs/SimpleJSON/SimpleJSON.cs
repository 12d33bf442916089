// Stand-in for the SimpleJSON plug-in in the variant the game uses (SimpleJSON): a tree of JSON
// nodes (objects, arrays, typed values) read and written by key or index, printed as JSON text by
// ToString and read from JSON text by JSON.Parse (the text work is done by Newtonsoft.Json).
// A key that is not there reads as a node that equals null and has empty values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public enum JSONBinaryTag { Array, Class, Object, Value, IntValue, DoubleValue, BoolValue, FloatValue, NullValue }

    public abstract class JSONNode
    {
        public abstract JSONBinaryTag Tag { get; }

        public virtual JSONNode this[string aKey] { get { return JSONMissing.Instance; } set { } }
        public virtual JSONNode this[int aIndex] { get { return JSONMissing.Instance; } }

        public virtual string Value { get { return string.Empty; } set { } }
        public virtual int Count { get { return 0; } }
        public virtual IEnumerable<JSONNode> Children { get { return Enumerable.Empty<JSONNode>(); } }

        public virtual void Add(string aKey, JSONNode aItem) { }
        public void Add(JSONNode aItem) { Add(null, aItem); }
        public virtual JSONNode Remove(string aKey) { return null; }

        public int AsInt
        {
            get
            {
                int i;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
                return (int)AsDouble;
            }
        }
        public float AsFloat { get { return (float)AsDouble; } }
        public double AsDouble
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
            }
        }
        public bool AsBool
        {
            get
            {
                bool b;
                if (bool.TryParse(Value, out b)) return b;
                return AsDouble != 0.0;
            }
        }
        public virtual JSONArray AsArray { get { return this as JSONArray; } }
        public virtual JSONClass AsObject { get { return this as JSONClass; } }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal abstract void Write(StringBuilder sb);

        public static implicit operator JSONNode(string s) { return s == null ? null : new JSONData(s); }
        public static implicit operator string(JSONNode d) { return IsNull(d) ? null : d.Value; }
        public static implicit operator JSONNode(int n) { return new JSONData(n); }

        static bool IsNull(object o) { return o == null || o is JSONMissing || o is JSONData d && d.Tag == JSONBinaryTag.NullValue; }

        public static bool operator ==(JSONNode a, object b)
        {
            if (IsNull(b)) return IsNull(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    /// <summary>What a key or index that is not there reads as.</summary>
    sealed class JSONMissing : JSONNode
    {
        /// <summary>
        /// Every missing key returns this one shared node, and it has no parent. In SimpleJSON,
        /// assigning through a missing key (node["a"]["b"] = x) creates the objects that are
        /// missing. Here the write is dropped. AsArray and AsObject likewise return a fresh node
        /// that is not attached to anything.
        /// </summary>
        internal static readonly JSONMissing Instance = new JSONMissing();
        public override JSONBinaryTag Tag { get { return JSONBinaryTag.NullValue; } }
        public override JSONArray AsArray { get { return new JSONArray(); } }
        public override JSONClass AsObject { get { return new JSONClass(); } }
        internal override void Write(StringBuilder sb) { sb.Append("null"); }
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        public List<JSONNode> List = new List<JSONNode>();

        public override JSONBinaryTag Tag { get { return JSONBinaryTag.Array; } }
        public override int Count { get { return List.Count; } }
        public override IEnumerable<JSONNode> Children { get { return List; } }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < List.Count ? List[aIndex] : JSONMissing.Instance; }
        }

        public override void Add(string aKey, JSONNode aItem) { List.Add(aItem); }

        public IEnumerator<JSONNode> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < List.Count; i++)
            {
                if (i > 0) sb.Append(',');
                JSONData.WriteNode(sb, List[i]);
            }
            sb.Append(']');
        }
    }

    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        public Dictionary<string, JSONNode> Dict = new Dictionary<string, JSONNode>();

        public override JSONBinaryTag Tag { get { return JSONBinaryTag.Class; } }
        public override int Count { get { return Dict.Count; } }
        public override IEnumerable<JSONNode> Children { get { return Dict.Values; } }

        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode n;
                return aKey != null && Dict.TryGetValue(aKey, out n) ? n : JSONMissing.Instance;
            }
            set { Dict[aKey] = value; }
        }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < Dict.Count ? Dict.Values.ElementAt(aIndex) : JSONMissing.Instance; }
        }

        public override void Add(string aKey, JSONNode aItem) { Dict[aKey ?? Guid.NewGuid().ToString()] = aItem; }

        public override JSONNode Remove(string aKey)
        {
            JSONNode n;
            if (aKey == null || !Dict.TryGetValue(aKey, out n)) return null;
            Dict.Remove(aKey);
            return n;
        }

        /// <summary>Exchanges the contents of the two objects.</summary>
        public void Swap(JSONClass other)
        {
            Dictionary<string, JSONNode> d = Dict;
            Dict = other.Dict;
            other.Dict = d;
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { return Dict.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, JSONNode> kv in Dict)
            {
                if (!first) sb.Append(',');
                first = false;
                sb.Append(JsonConvert.ToString(kv.Key)).Append(':');
                JSONData.WriteNode(sb, kv.Value);
            }
            sb.Append('}');
        }
    }

    /// <summary>A single value: text, a number, a boolean, or null (the empty constructor). Data holds
    /// its text; numbers and booleans are kept in their JSON form.</summary>
    public class JSONData : JSONNode
    {
        JSONBinaryTag m_tag;
        public string Data;

        public JSONData() { m_tag = JSONBinaryTag.NullValue; Data = string.Empty; }
        public JSONData(string aData) { m_tag = JSONBinaryTag.Value; Data = aData; }
        public JSONData(bool aData) { m_tag = JSONBinaryTag.BoolValue; Data = aData ? "true" : "false"; }
        public JSONData(int aData) { m_tag = JSONBinaryTag.IntValue; Data = aData.ToString(CultureInfo.InvariantCulture); }
        public JSONData(float aData) { m_tag = JSONBinaryTag.FloatValue; Data = aData.ToString("R", CultureInfo.InvariantCulture); }
        public JSONData(double aData) { m_tag = JSONBinaryTag.DoubleValue; Data = aData.ToString("R", CultureInfo.InvariantCulture); }
        internal JSONData(string text, JSONBinaryTag tag) { m_tag = tag; Data = text; }

        public override JSONBinaryTag Tag { get { return m_tag; } }
        public override string Value { get { return Data; } set { Data = value; } }

        internal override void Write(StringBuilder sb)
        {
            switch (m_tag)
            {
                case JSONBinaryTag.Value: sb.Append(JsonConvert.ToString(Data)); break;
                case JSONBinaryTag.NullValue: sb.Append("null"); break;
                default: sb.Append(Data); break;
            }
        }

        internal static void WriteNode(StringBuilder sb, JSONNode node)
        {
            if (ReferenceEquals(node, null)) sb.Append("null");
            else node.Write(sb);
        }
    }

    public static class JSON
    {
        /// <summary>Reads JSON text into nodes; throws on text that is not JSON.</summary>
        public static JSONNode Parse(string aJSON)
        {
            using (var reader = new JsonTextReader(new System.IO.StringReader(aJSON)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
                return FromToken(JToken.ReadFrom(reader));
        }

        static JSONNode FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new JSONClass();
                    foreach (JProperty p in ((JObject)token).Properties()) obj.Add(p.Name, FromToken(p.Value));
                    return obj;
                case JTokenType.Array:
                    var arr = new JSONArray();
                    foreach (JToken t in (JArray)token) arr.Add(FromToken(t));
                    return arr;
                case JTokenType.String: return new JSONData((string)token);
                case JTokenType.Integer: return new JSONData(((JValue)token).ToString(CultureInfo.InvariantCulture), JSONBinaryTag.IntValue);
                case JTokenType.Float: return new JSONData(((JValue)token).ToString(CultureInfo.InvariantCulture), JSONBinaryTag.DoubleValue);
                case JTokenType.Boolean: return new JSONData((bool)token);
                default: return new JSONData();
            }
        }
    }
}
