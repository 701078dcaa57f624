using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Module.DiagnosticListeners
{
    /// <summary>
    /// Lets System.Text.Json handle members typed as TBase: a value is written with the members of
    /// its runtime type, and read back as TDerived.
    /// </summary>
    public class StaticTypeMapConverter<TBase, TDerived> : JsonConverter<TBase> where TDerived : TBase
    {
        public override TBase Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return JsonSerializer.Deserialize<TDerived>(ref reader, options);
        }

        public override void Write(Utf8JsonWriter writer, TBase value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}
