// Stand-in for the SimpleJSON script (not served by any registry): the members the project calls,
// handing the parsing on to Newtonsoft.Json. A key that is absent reads as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return null;
            using (var lector = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None })
                return JSONNode.Envolver(JToken.ReadFrom(lector));
        }
    }

    public class JSONNode
    {
        protected readonly JToken token;

        protected JSONNode(JToken token) => this.token = token;

        internal static JSONNode Envolver(JToken t)
        {
            switch (t)
            {
                case null: return null;
                case JObject _: return new JSONObject(t);
                case JArray _: return new JSONArray(t);
                default: return new JSONNode(t);
            }
        }

        /// <summary>
        /// A missing key gives a plain null here. SimpleJSON instead returns a placeholder node
        /// that compares equal to null and can be indexed again, so a chained read such as
        /// node[a][b] with a absent throws here but not in SimpleJSON.
        /// </summary>
        public JSONNode this[string aKey] => token is JObject o ? Envolver(o[aKey]) : null;

        public bool IsNull => token.Type == JTokenType.Null;
        public bool IsArray => token is JArray;

        public string Value
        {
            get
            {
                switch (token.Type)
                {
                    case JTokenType.Null: return "null";
                    case JTokenType.Boolean: return (bool)token ? "true" : "false";
                    case JTokenType.Object:
                    case JTokenType.Array: return token.ToString(Formatting.None);
                    default: return Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
                }
            }
        }

        public double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0.0;
        public int AsInt => (int)AsDouble;
        public float AsFloat => (float)AsDouble;

        public bool AsBool
        {
            get
            {
                if (token.Type == JTokenType.Boolean) return (bool)token;
                if (IsNull) return false;
                return bool.TryParse(Value, out bool v) ? v : !string.IsNullOrEmpty(Value);
            }
        }

        public DateTime AsDateTime => DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime v) ? v : default(DateTime);

        public JSONArray AsArray => this as JSONArray;

        public static implicit operator string(JSONNode d) => d == null || d.IsNull ? null : d.Value;

        public override string ToString() => token.ToString(Formatting.None);
    }

    public class JSONObject : JSONNode
    {
        internal JSONObject(JToken token) : base(token) { }
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        internal JSONArray(JToken token) : base(token) { }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            foreach (JToken t in (JArray)token) yield return Envolver(t);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
