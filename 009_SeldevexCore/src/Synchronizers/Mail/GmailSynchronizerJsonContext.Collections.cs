/*
 * Supplies System.Text.Json metadata and direct write routines for the Gmail message header type
 * and for the string dictionary and element-list types used by the Gmail and Calendar data models,
 * inside a serializer context that is also its own type-info resolver. Each public property caches
 * a JsonTypeInfo fetched through Options.GetTypeInfo. Each Create_ method builds that metadata,
 * using a converter registered at runtime in the options if there is one, and otherwise describing
 * the collection and attaching a serialize handler. The handlers write straight to a
 * Utf8JsonWriter: null becomes JSON null, a list becomes an array whose elements go to per-element
 * handlers, and the dictionary becomes an object with one string member per entry. The header
 * property builder lists Name, Value and ETag in the same order the header handler writes them.
 */
using System;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Calendar.v3.Data;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Collections.Generic;

namespace Seldevex.Core.Synchronizers.Mail
{
    public partial class GmailSynchronizerJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the property descriptions for MessagePartHeader, one per string property. The
        /// array index of each entry fixes its position, so entries 0, 1 and 2 are Name, Value and
        /// ETag. The same three properties, in the same order, are written by
        /// MessagePartHeaderSerializeHandler below. Adding a property here means growing the array
        /// and adding a matching block.
        /// </summary>
        private static JsonPropertyInfo[] MessagePartHeaderPropInit(JsonSerializerOptions options)
        {
            // The size must equal the number of blocks below. A fourth property written to
            // properties[3] would throw IndexOutOfRangeException.
            var properties = new JsonPropertyInfo[3];
            // Each block fills a values object typed to the property's type, here string, and then
            // turns it into a JsonPropertyInfo bound to these options.
            JsonPropertyInfoValues<string> info19 = new JsonPropertyInfoValues<string>();
            info19.IsProperty = true;
            info19.IsPublic = true;
            info19.IsVirtual = true;
            info19.DeclaringType = typeof(global::Google.Apis.Gmail.v1.Data.MessagePartHeader);
            info19.Converter = null;
            // Static lambdas that cast the boxed instance and read or assign the property
            // directly, so property access here needs no reflection.
            info19.Getter = static (obj) => ((global::Google.Apis.Gmail.v1.Data.MessagePartHeader)obj).Name;
            info19.Setter = static (obj, value) => ((global::Google.Apis.Gmail.v1.Data.MessagePartHeader)obj).Name = value;
            // A null IgnoreCondition and NumberHandling give this property no per-property
            // override, so whatever the options specify applies.
            info19.IgnoreCondition = null;
            info19.HasJsonInclude = false;
            info19.IsExtensionData = false;
            info19.NumberHandling = null;
            // PropertyName carries the member name. Because JsonPropertyName is null, no explicit
            // JSON name is attached to the property.
            info19.PropertyName = "Name";
            info19.JsonPropertyName = null;
            // Looks up the PropertyInfo for Name only when attribute data is requested. It matches
            // public or non-public instance properties of type string that take no index
            // parameters.
            info19.AttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.MessagePartHeader).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null);
            // CreatePropertyInfo combines the values with the options. The slot filled here fixes
            // Name as the first of the three entries.
            properties[0] = JsonMetadataServices.CreatePropertyInfo(
                options,
                info19);
            // Same pattern as the Name block, bound to the Value property and stored at index 1.
            JsonPropertyInfoValues<string> info20 = new JsonPropertyInfoValues<string>();
            info20.IsProperty = true;
            info20.IsPublic = true;
            info20.IsVirtual = true;
            info20.DeclaringType = typeof(global::Google.Apis.Gmail.v1.Data.MessagePartHeader);
            info20.Converter = null;
            info20.Getter = static (obj) => ((global::Google.Apis.Gmail.v1.Data.MessagePartHeader)obj).Value;
            info20.Setter = static (obj, value) => ((global::Google.Apis.Gmail.v1.Data.MessagePartHeader)obj).Value = value;
            info20.IgnoreCondition = null;
            info20.HasJsonInclude = false;
            info20.IsExtensionData = false;
            info20.NumberHandling = null;
            info20.PropertyName = "Value";
            info20.JsonPropertyName = null;
            info20.AttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.MessagePartHeader).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null);
            properties[1] = JsonMetadataServices.CreatePropertyInfo(
                options,
                info20);
            // Same pattern again, bound to ETag and stored at index 2, the last slot of the
            // three-element array.
            JsonPropertyInfoValues<string> info21 = new JsonPropertyInfoValues<string>();
            info21.IsProperty = true;
            info21.IsPublic = true;
            info21.IsVirtual = true;
            info21.DeclaringType = typeof(global::Google.Apis.Gmail.v1.Data.MessagePartHeader);
            info21.Converter = null;
            info21.Getter = static (obj) => ((global::Google.Apis.Gmail.v1.Data.MessagePartHeader)obj).ETag;
            info21.Setter = static (obj, value) => ((global::Google.Apis.Gmail.v1.Data.MessagePartHeader)obj).ETag = value;
            info21.IgnoreCondition = null;
            info21.HasJsonInclude = false;
            info21.IsExtensionData = false;
            info21.NumberHandling = null;
            info21.PropertyName = "ETag";
            info21.JsonPropertyName = null;
            info21.AttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.MessagePartHeader).GetProperty("ETag", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null);
            properties[2] = JsonMetadataServices.CreatePropertyInfo(
                options,
                info21);
            // Returns the filled array. Every slot has been assigned, so it holds no null entries.
            return properties;
        }
        /// <summary>
        /// Writes a header as an object with the three members Name, Value and ETag, passing the
        /// member names through the PropName_ fields. Each member is written even when its string
        /// is null, because WriteString with a null string writes a JSON null value. For example,
        /// Name "Subject" with no Value and no ETag gives {"Subject" under the Name key, null,
        /// null}.
        /// </summary>
        private void MessagePartHeaderSerializeHandler(Utf8JsonWriter writer, global::Google.Apis.Gmail.v1.Data.MessagePartHeader? value)
        {
            // A null header becomes the JSON literal null rather than an empty object. The early
            // return keeps the object markers from being written.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WriteString(PropName_Name, value.Name);
            writer.WriteString(PropName_Value, value.Value);
            writer.WriteString(PropName_ETag, value.ETag);
            writer.WriteEndObject();
        }
        /// <summary>
        /// Fetched on first access through Options.GetTypeInfo and cached in the backing field by
        /// ??=, so later reads skip the lookup. The cast assumes the options resolve
        /// IDictionary&lt;string, string&gt; to metadata of that exact generic type.
        /// </summary>
        public JsonTypeInfo<IDictionary<string, string>> IDictionaryStringString => _IDictionaryStringString ??= (JsonTypeInfo<IDictionary<string, string>>)Options.GetTypeInfo(typeof(IDictionary<string, string>));
        /// <summary>
        /// Produces the metadata for IDictionary&lt;string, string&gt;. A custom converter
        /// registered in the options wins. Otherwise the dictionary is described here, with a
        /// default instance factory and the direct write handler.
        /// </summary>
        private JsonTypeInfo<IDictionary<string, string>> Create_IDictionaryStringString(JsonSerializerOptions options)
        {
            // TryGetTypeInfoForRuntimeCustomConverter returns true and fills jsonTypeInfo when the
            // options already carry a converter for this type. In that case the block below is
            // skipped, and the custom converter's metadata is returned instead.
            if (!TryGetTypeInfoForRuntimeCustomConverter<IDictionary<string, string>>(options, out JsonTypeInfo<IDictionary<string, string>> jsonTypeInfo))
            {
                // An interface cannot be instantiated, so ObjectCreator supplies a concrete
                // Dictionary<string, string> for reading. The list types below pass null here
                // instead.
                JsonCollectionInfoValues<IDictionary<string, string>> info = new JsonCollectionInfoValues<IDictionary<string, string>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.Dictionary<string, string>(),
                    SerializeHandler = IDictionaryStringStringSerializeHandler,
                };
                // Builds dictionary metadata with string keys and string values from the
                // collection values and the options.
                jsonTypeInfo = JsonMetadataServices.CreateIDictionaryInfo<global::System.Collections.Generic.IDictionary<string, string>, string, string>(options, info);
                // A null NumberHandling leaves no per-type number handling set on this metadata.
                jsonTypeInfo.NumberHandling = null;
            }
            // Records this context as the resolver that produced the metadata. This applies on
            // both branches, including when a runtime converter supplied it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes the dictionary as a JSON object, one member per entry, in the dictionary's
        /// enumeration order. For example, a dictionary holding key "a" with value "1" and key "b"
        /// with value null becomes an object with "a" set to "1" and "b" set to null, and an empty
        /// dictionary becomes {}.
        /// </summary>
        private void IDictionaryStringStringSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IDictionary<string, string>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            // Enumerates the dictionary itself. Changing it from another path during the loop
            // would make the enumerator throw.
            foreach (var entry in value)
            {
                // Keys are written as property names as they stand, one pair per entry.
                // WriteStringValue then writes JSON null for a null value.
                writer.WritePropertyName(entry.Key);
                writer.WriteStringValue(entry.Value);
            }
            writer.WriteEndObject();
        }
        /// <summary>
        /// Lazily cached like IDictionaryStringString. The first access resolves the metadata
        /// through the options, and later accesses reuse the stored instance.
        /// </summary>
        public JsonTypeInfo<IList<EntryPoint>> IListEntryPoint => _IListEntryPoint ??= (JsonTypeInfo<IList<EntryPoint>>)Options.GetTypeInfo(typeof(IList<EntryPoint>));
        /// <summary>
        /// Describes IList&lt;EntryPoint&gt; with no instance factory, so only the serialize
        /// handler and the element type are supplied here. The runtime-converter check works as it
        /// does for the dictionary.
        /// </summary>
        private JsonTypeInfo<IList<EntryPoint>> Create_IListEntryPoint(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<IList<EntryPoint>>(options, out JsonTypeInfo<IList<EntryPoint>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<IList<EntryPoint>> info = new JsonCollectionInfoValues<IList<EntryPoint>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IListEntryPointSerializeHandler,
                };
                // CreateIListInfo takes the list type and its element type. The element metadata
                // is resolved through the same options when needed.
                jsonTypeInfo = JsonMetadataServices.CreateIListInfo<global::System.Collections.Generic.IList<global::Google.Apis.Calendar.v3.Data.EntryPoint>, global::Google.Apis.Calendar.v3.Data.EntryPoint>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes the list as a JSON array, passing each element in index order to
        /// EntryPointSerializeHandler. A null list gives null, and an empty list gives [].
        /// </summary>
        private void IListEntryPointSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IList<global::Google.Apis.Calendar.v3.Data.EntryPoint>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            // The index loop reads Count on each pass and uses the indexer, so a list with three
            // entries calls the element handler for indexes 0, 1 and 2 only.
            for (int i = 0; i < value.Count; i++)
            {
                EntryPointSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// Cached metadata for IList&lt;EventAttachment&gt;, resolved once through the options.
        /// </summary>
        public JsonTypeInfo<IList<EventAttachment>> IListEventAttachment => _IListEventAttachment ??= (JsonTypeInfo<IList<EventAttachment>>)Options.GetTypeInfo(typeof(IList<EventAttachment>));
        private JsonTypeInfo<IList<EventAttachment>> Create_IListEventAttachment(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<IList<EventAttachment>>(options, out JsonTypeInfo<IList<EventAttachment>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<IList<EventAttachment>> info = new JsonCollectionInfoValues<IList<EventAttachment>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IListEventAttachmentSerializeHandler,
                };
                jsonTypeInfo = JsonMetadataServices.CreateIListInfo<global::System.Collections.Generic.IList<global::Google.Apis.Calendar.v3.Data.EventAttachment>, global::Google.Apis.Calendar.v3.Data.EventAttachment>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes the attachments as an array in index order, one EventAttachmentSerializeHandler
        /// call per element. A null list is written as JSON null.
        /// </summary>
        private void IListEventAttachmentSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IList<global::Google.Apis.Calendar.v3.Data.EventAttachment>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                EventAttachmentSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// Cached metadata for IList&lt;EventAttendee&gt;, built by Create_IListEventAttendee
        /// unless a runtime converter is registered.
        /// </summary>
        public JsonTypeInfo<IList<EventAttendee>> IListEventAttendee => _IListEventAttendee ??= (JsonTypeInfo<IList<EventAttendee>>)Options.GetTypeInfo(typeof(IList<EventAttendee>));
        private JsonTypeInfo<IList<EventAttendee>> Create_IListEventAttendee(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<IList<EventAttendee>>(options, out JsonTypeInfo<IList<EventAttendee>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<IList<EventAttendee>> info = new JsonCollectionInfoValues<IList<EventAttendee>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IListEventAttendeeSerializeHandler,
                };
                jsonTypeInfo = JsonMetadataServices.CreateIListInfo<global::System.Collections.Generic.IList<global::Google.Apis.Calendar.v3.Data.EventAttendee>, global::Google.Apis.Calendar.v3.Data.EventAttendee>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Same array writer as the other lists: null gives null, and otherwise each attendee goes
        /// in index order to EventAttendeeSerializeHandler between the array markers.
        /// </summary>
        private void IListEventAttendeeSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IList<global::Google.Apis.Calendar.v3.Data.EventAttendee>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                EventAttendeeSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// Cached metadata for IList&lt;EventReminder&gt;. The cast on this line relies on the
        /// options returning that exact generic type.
        /// </summary>
        public JsonTypeInfo<IList<EventReminder>> IListEventReminder => _IListEventReminder ??= (JsonTypeInfo<IList<EventReminder>>)Options.GetTypeInfo(typeof(IList<EventReminder>));
        private JsonTypeInfo<IList<EventReminder>> Create_IListEventReminder(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<IList<EventReminder>>(options, out JsonTypeInfo<IList<EventReminder>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<IList<EventReminder>> info = new JsonCollectionInfoValues<IList<EventReminder>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IListEventReminderSerializeHandler,
                };
                jsonTypeInfo = JsonMetadataServices.CreateIListInfo<global::System.Collections.Generic.IList<global::Google.Apis.Calendar.v3.Data.EventReminder>, global::Google.Apis.Calendar.v3.Data.EventReminder>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes reminders as a JSON array, delegating each element in index order to
        /// EventReminderSerializeHandler. An empty list yields [].
        /// </summary>
        private void IListEventReminderSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IList<global::Google.Apis.Calendar.v3.Data.EventReminder>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                EventReminderSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// Cached metadata for the Gmail IList&lt;ClassificationLabelFieldValue&gt;, built the same
        /// way as the Calendar lists.
        /// </summary>
        public JsonTypeInfo<IList<ClassificationLabelFieldValue>> IListClassificationLabelFieldValue => _IListClassificationLabelFieldValue ??= (JsonTypeInfo<IList<ClassificationLabelFieldValue>>)Options.GetTypeInfo(typeof(IList<ClassificationLabelFieldValue>));
        private JsonTypeInfo<IList<ClassificationLabelFieldValue>> Create_IListClassificationLabelFieldValue(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<IList<ClassificationLabelFieldValue>>(options, out JsonTypeInfo<IList<ClassificationLabelFieldValue>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<IList<ClassificationLabelFieldValue>> info = new JsonCollectionInfoValues<IList<ClassificationLabelFieldValue>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IListClassificationLabelFieldValueSerializeHandler,
                };
                jsonTypeInfo = JsonMetadataServices.CreateIListInfo<global::System.Collections.Generic.IList<global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue>, global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes field values as an array, one ClassificationLabelFieldValueSerializeHandler call
        /// per element in index order. A null list is written as JSON null.
        /// </summary>
        private void IListClassificationLabelFieldValueSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IList<global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                ClassificationLabelFieldValueSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// Cached metadata for IList&lt;ClassificationLabelValue&gt;, resolved through the options
        /// on first read.
        /// </summary>
        public JsonTypeInfo<IList<ClassificationLabelValue>> IListClassificationLabelValue => _IListClassificationLabelValue ??= (JsonTypeInfo<IList<ClassificationLabelValue>>)Options.GetTypeInfo(typeof(IList<ClassificationLabelValue>));
        private JsonTypeInfo<IList<ClassificationLabelValue>> Create_IListClassificationLabelValue(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<IList<ClassificationLabelValue>>(options, out JsonTypeInfo<IList<ClassificationLabelValue>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<IList<ClassificationLabelValue>> info = new JsonCollectionInfoValues<IList<ClassificationLabelValue>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IListClassificationLabelValueSerializeHandler,
                };
                jsonTypeInfo = JsonMetadataServices.CreateIListInfo<global::System.Collections.Generic.IList<global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue>, global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Array writer for classification label values: null gives null, and otherwise each
        /// element goes in index order to ClassificationLabelValueSerializeHandler.
        /// </summary>
        private void IListClassificationLabelValueSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IList<global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                ClassificationLabelValueSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// Cached metadata for IList&lt;MessagePart&gt;. MessagePart metadata is reached through
        /// this list as well as directly.
        /// </summary>
        public JsonTypeInfo<IList<MessagePart>> IListMessagePart => _IListMessagePart ??= (JsonTypeInfo<IList<MessagePart>>)Options.GetTypeInfo(typeof(IList<MessagePart>));
        private JsonTypeInfo<IList<MessagePart>> Create_IListMessagePart(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<IList<MessagePart>>(options, out JsonTypeInfo<IList<MessagePart>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<IList<MessagePart>> info = new JsonCollectionInfoValues<IList<MessagePart>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IListMessagePartSerializeHandler,
                };
                jsonTypeInfo = JsonMetadataServices.CreateIListInfo<global::System.Collections.Generic.IList<global::Google.Apis.Gmail.v1.Data.MessagePart>, global::Google.Apis.Gmail.v1.Data.MessagePart>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes message parts as an array, passing each one to MessagePartSerializeHandler. Parts
        /// that hold their own part lists pass back through this list metadata, so output depth
        /// follows the depth of the part tree.
        /// </summary>
        private void IListMessagePartSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IList<global::Google.Apis.Gmail.v1.Data.MessagePart>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                MessagePartSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// Cached metadata for IList&lt;MessagePartHeader&gt;, whose elements are described by
        /// MessagePartHeaderPropInit and written by MessagePartHeaderSerializeHandler above.
        /// </summary>
        public JsonTypeInfo<IList<MessagePartHeader>> IListMessagePartHeader => _IListMessagePartHeader ??= (JsonTypeInfo<IList<MessagePartHeader>>)Options.GetTypeInfo(typeof(IList<MessagePartHeader>));
        /// <summary>
        /// Builds the header-list metadata with IListMessagePartHeaderSerializeHandler as the
        /// writer, and with no instance factory, like the other lists.
        /// </summary>
        private JsonTypeInfo<IList<MessagePartHeader>> Create_IListMessagePartHeader(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<IList<MessagePartHeader>>(options, out JsonTypeInfo<IList<MessagePartHeader>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<IList<MessagePartHeader>> info = new JsonCollectionInfoValues<IList<MessagePartHeader>>
                {
                    ObjectCreator = null,
                    SerializeHandler = IListMessagePartHeaderSerializeHandler,
                };
                jsonTypeInfo = JsonMetadataServices.CreateIListInfo<global::System.Collections.Generic.IList<global::Google.Apis.Gmail.v1.Data.MessagePartHeader>, global::Google.Apis.Gmail.v1.Data.MessagePartHeader>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
