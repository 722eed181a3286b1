// Stand-in for the Swan library's JSON formatter, handing on to System.Text.Json: public properties and fields by
// their own names, NaN and infinities as named literals; input that is not valid JSON for the type is a
// FormatException.
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Swan.Formatters
{
    public static class Json
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        public static string Serialize(object data)
        {
            return JsonSerializer.Serialize(data, data?.GetType() ?? typeof(object), Options);
        }

        public static object Deserialize(string json, Type resultType)
        {
            try
            {
                return JsonSerializer.Deserialize(json, resultType, Options);
            }
            catch (JsonException e)
            {
                throw new FormatException(e.Message, e);
            }
        }
    }
}
