// Stand-in for the Windows Runtime types of Windows.Data.Json that the helper uses; System.Text.Json does the parsing.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Windows.Data.Json
{
    public class JsonValue
    {
        private readonly JsonElement element;

        private JsonValue(JsonElement element)
        {
            this.element = element;
        }

        public static JsonValue Parse(string input)
        {
            return new JsonValue(JsonDocument.Parse(input).RootElement);
        }

        public JsonArray GetArray()
        {
            var array = new JsonArray();
            array.AddRange(element.EnumerateArray().Select(item => new JsonValue(item)));
            return array;
        }

        public string GetString()
        {
            return element.GetString();
        }
    }

    /// <summary>
    /// The Windows JsonArray holds IJsonValue items; this stub holds JsonValue.
    /// </summary>
    public class JsonArray : List<JsonValue>
    {
    }
}
