// Stand-in for System.Json of the Silverlight SDK (not served here): hands on to System.Text.Json.Nodes.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using JsonObject_ = System.Text.Json.Nodes.JsonObject;

namespace System.Json
{
    public abstract class JsonValue : IEnumerable
    {
        internal abstract JsonNode Node { get; }

        public static JsonValue Parse(string jsonString)
        {
            return Wrap(JsonNode.Parse(jsonString));
        }

        internal static JsonValue Wrap(JsonNode node)
        {
            var obj = node as JsonObject_;
            if (obj != null) return new JsonObject(obj);
            // Arrays and JSON null also become a JsonPrimitive here. System.Json gives a JsonArray
            // for an array.
            return new JsonPrimitive(node);
        }

        /// <summary>The members of an object, as name and value pairs.</summary>
        public IEnumerator GetEnumerator()
        {
            var obj = Node as JsonObject_;
            var pairs = obj == null ? Enumerable.Empty<KeyValuePair<string, JsonValue>>()
                : obj.Select(p => new KeyValuePair<string, JsonValue>(p.Key, Wrap(p.Value)));
            return pairs.ToList().GetEnumerator();
        }

        public static explicit operator string(JsonValue value)
        {
            if (value == null || value.Node == null) return null;
            var primitive = value.Node as System.Text.Json.Nodes.JsonValue;
            string text;
            return primitive != null && primitive.TryGetValue(out text) ? text : value.Node.ToJsonString();
        }

        public override string ToString()
        {
            return Node == null ? "null" : Node.ToJsonString();
        }
    }

    public class JsonPrimitive : JsonValue
    {
        private readonly JsonNode node;

        internal JsonPrimitive(JsonNode node) { this.node = node; }

        public JsonPrimitive(string value) { node = value == null ? null : System.Text.Json.Nodes.JsonValue.Create(value); }

        public JsonPrimitive(int value) { node = System.Text.Json.Nodes.JsonValue.Create(value); }

        public JsonPrimitive(bool value) { node = System.Text.Json.Nodes.JsonValue.Create(value); }

        internal override JsonNode Node { get { return node; } }
    }

    public class JsonObject : JsonValue
    {
        private readonly JsonObject_ node;

        internal JsonObject(JsonObject_ node) { this.node = node; }

        public JsonObject(IEnumerable<KeyValuePair<string, JsonValue>> items)
        {
            node = new JsonObject_();
            foreach (var item in items) Add(item);
        }

        internal override JsonNode Node { get { return node; } }

        public void Add(KeyValuePair<string, JsonValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Add(string key, JsonValue value)
        {
            node.Add(key, value == null || value.Node == null ? null : value.Node.DeepClone());
        }
    }
}
