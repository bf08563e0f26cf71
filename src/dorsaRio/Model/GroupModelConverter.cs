/*
 * Reads a GroupModel entry from JSON as a SaveControl when the object carries a form control's
 * keys (Name or ComponentType), otherwise as a plain GroupModel, so the form controls of a sheet's
 * control groups survive a .ckt or template load. Writing is left to Newtonsoft's default.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace dorsaRio.Model
{
    public class GroupModelConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => typeof(GroupModel).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            JObject jo = JObject.Load(reader);
            bool isControl = objectType == typeof(GroupModel) && (jo.ContainsKey("ComponentType") || jo.ContainsKey("Name"));
            object target = isControl ? new SaveControl() : Activator.CreateInstance(objectType);
            serializer.Populate(jo.CreateReader(), target);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            throw new NotSupportedException();
    }
}
