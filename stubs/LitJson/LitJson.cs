// Stand-in for LitJson's JsonMapper/JsonData, handing the work on to Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace LitJson
{
	public class JsonData
	{
		readonly JToken token;
		internal JsonData(JToken token) { this.token = token; }
		public JsonData this[string prop_name] { get { JToken t = token[prop_name]; return t == null ? null : new JsonData(t); } }
		public JsonData this[int index] { get { return new JsonData(token[index]); } }
		public int Count { get { return token is JContainer ? ((JContainer)token).Count : 0; } }
		public override string ToString() { return token.Type == JTokenType.String ? (string)token : token.ToString(Newtonsoft.Json.Formatting.None); }
	}

	public class JsonMapper
	{
		public static JsonData ToObject(string json) { return new JsonData(JToken.Parse(json)); }
	}
}
