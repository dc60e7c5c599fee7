/*
 * Supplies System.Text.Json metadata and direct JSON writers for several Google Calendar event
 * data types, as one part of a larger serializer context. Each public JsonTypeInfo property reads
 * its typed metadata from Options once and keeps it in a backing field. Each Create_ method builds
 * that metadata for the options instance it is given. It either keeps whatever
 * TryGetTypeInfoForRuntimeCustomConverter hands back, or it assembles object metadata from a
 * parameterless creator, a deferred property initializer and a serialize handler. The PropInit
 * methods describe each property for reading and writing, while the handlers write the same
 * members straight to a Utf8JsonWriter in the same order.
 */
#pragma warning disable CS0162
#pragma warning disable CS0219
#pragma warning disable CS1591
#pragma warning disable IDE0251
#pragma warning disable SYSLIB1223
#nullable enable annotations

namespace Seldevex.Core.Synchronizers.Mail
{
    public partial class GmailSynchronizerJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Writes an EventBirthdayProperties as a JSON object with four string members, in the
        /// order Contact, CustomTypeName, Type, ETag. The member names come from the PropName_
        /// fields rather than from any naming policy, so a rename has to be made in those fields as
        /// well.
        /// </summary>
        private void EventBirthdayPropertiesSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Google.Apis.Calendar.v3.Data.EventBirthdayProperties? value)
        {
            // A null object becomes the JSON literal null instead of an empty object, so a reader
            // sees no members at all.
            if (value == null)
            {
                writer.WriteNullValue();
                // Returning here keeps an object start from following the null token, which would
                // put two values where the writer expects one.
                return;
            }

            writer.WriteStartObject();
            // Utf8JsonWriter.WriteString writes a JSON null when the string is null, so every
            // member is always present; a missing Contact appears with a null value rather than
            // being left out, whatever ignore condition the options hold.
            writer.WriteString(PropName_Contact, value.Contact);
            writer.WriteString(PropName_CustomTypeName, value.CustomTypeName);
            writer.WriteString(PropName_Type, value.Type);
            writer.WriteString(PropName_ETag, value.ETag);
            writer.WriteEndObject();
        }

        /// <summary>
        /// The JsonTypeInfo for global::Google.Apis.Calendar.v3.Data.EventDateTime.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventDateTime> EventDateTime
        {
            // The ??= calls Options.GetTypeInfo only while the backing field is still null, then
            // casts the untyped result to the typed form; the cast throws InvalidCastException if
            // the returned info is for another type. Two threads reading at the same moment can
            // both run the lookup, and the later assignment is the one kept.
            get => _EventDateTime ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventDateTime>)Options.GetTypeInfo(typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime));
        }

        /// <summary>
        /// Uses only the options passed in, never the context's Options, so the result belongs to
        /// whichever options instance asked for it.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventDateTime> Create_EventDateTime(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When the helper returns true, its jsonTypeInfo is used as it is and none of the
            // object description below is built; only OriginatingResolver is set on it afterwards.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Calendar.v3.Data.EventDateTime>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventDateTime> jsonTypeInfo))
            {
                // Describes how to create and write an EventDateTime: a public parameterless
                // constructor for reading, no constructor parameters, properties supplied on
                // demand and a handler for writing. The initializer ignores its argument and uses
                // the captured options. The constructor lookup runs by reflection only when
                // attributes are asked for.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.EventDateTime> objectInfo = new()
                {
                    ObjectCreator = static () => new global::Google.Apis.Calendar.v3.Data.EventDateTime(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => EventDateTimePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = EventDateTimeSerializeHandler
                };

                // CreateObjectInfo joins the options and the description into a
                // JsonTypeInfo<EventDateTime>; the initializer and factories are handed over as
                // delegates, so the property list is only built when the serializer calls for it.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // A null NumberHandling sets no type-level override, so the options' own
                // NumberHandling governs this type's members.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both branches, so the metadata records this context as its resolver even when
            // it came from the helper.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Returns metadata for the six EventDateTime properties; the array order, index 0 to 5, is
        /// the member order on the metadata path and matches the order used by
        /// EventDateTimeSerializeHandler.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] EventDateTimePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The size has to equal the number of infoN entries below. Adding a property without
            // raising it throws IndexOutOfRangeException, and raising it without filling the slot
            // leaves a null entry.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

            // The static getter and setter cast obj to EventDateTime, so any other object throws
            // InvalidCastException. JsonPropertyName is null, so the JSON name is PropertyName
            // passed through the options' naming policy. For example, "Date" stays "Date" with no
            // policy and becomes "date" under camel case.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                // IsProperty, IsPublic and IsVirtual describe a public virtual property rather
                // than a field. IgnoreCondition null defers to the options' default ignore
                // condition.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime),
                Converter = null,
                Getter = static (obj) => ((global::Google.Apis.Calendar.v3.Data.EventDateTime)obj).Date,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventDateTime)obj).Date = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Date",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime).GetProperty("Date", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };

            // Index 0 makes Date the first member written on the metadata path.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            // DateTimeRaw is a string and is read and written as a member of its own, separate
            // from the two typed date properties that follow, so all three appear in the output.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime),
                Converter = null,
                Getter = static (obj) => ((global::Google.Apis.Calendar.v3.Data.EventDateTime)obj).DateTimeRaw,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventDateTime)obj).DateTimeRaw = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DateTimeRaw",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime).GetProperty("DateTimeRaw", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            // Converter is null, so the options' converter for DateTimeOffset? decides the text,
            // and a null value is written as JSON null. Under camel case the name becomes
            // "dateTimeDateTimeOffset".
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime),
                Converter = null,
                Getter = static (obj) => ((global::Google.Apis.Calendar.v3.Data.EventDateTime)obj).DateTimeDateTimeOffset,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventDateTime)obj).DateTimeDateTimeOffset = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DateTimeDateTimeOffset",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime).GetProperty("DateTimeDateTimeOffset", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.DateTimeOffset?), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset?>(options, info2);

            // AttributeProviderFactory passes typeof(DateTime?) and EmptyTypes, so it matches only
            // a non-indexed DateTime property of exactly that type; if the property type changes,
            // GetProperty returns null and no attributes are found.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTime?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime),
                Converter = null,
                Getter = static (obj) => ((global::Google.Apis.Calendar.v3.Data.EventDateTime)obj).DateTime,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventDateTime)obj).DateTime = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DateTime",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime).GetProperty("DateTime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.DateTime?), global::System.Type.EmptyTypes, modifiers: null),
            };

            // The value type in CreatePropertyInfo<DateTime?> has to match info3's type argument,
            // or the call does not compile.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTime?>(options, info3);

            // TimeZone is a plain string with no converter, so its value is written as given, with
            // no check.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime),
                Converter = null,
                Getter = static (obj) => ((global::Google.Apis.Calendar.v3.Data.EventDateTime)obj).TimeZone,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventDateTime)obj).TimeZone = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TimeZone",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime).GetProperty("TimeZone", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);

            // ETag comes last here and in the handler; keeping both orders the same keeps the
            // handler output and the metadata path output in the same member order.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime),
                Converter = null,
                Getter = static (obj) => ((global::Google.Apis.Calendar.v3.Data.EventDateTime)obj).ETag,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventDateTime)obj).ETag = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ETag",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventDateTime).GetProperty("ETag", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
            // The array goes back through PropertyMetadataInitializer. The setters fill a new
            // EventDateTime when reading, and the getters serve writing whenever the handler is
            // not used.
            return properties;
        }

        /// <summary>
        /// Writes an EventDateTime directly, always emitting all six members, nulls included, in
        /// the order Date, DateTimeRaw, DateTimeDateTimeOffset, DateTime, TimeZone, ETag.
        /// </summary>
        private void EventDateTimeSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Google.Apis.Calendar.v3.Data.EventDateTime? value)
        {
            // A null object is written as the literal null, and the early return skips the
            // members.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // A null string becomes a member with a null value rather than a missing member.
            writer.WriteString(PropName_Date, value.Date);
            writer.WriteString(PropName_DateTimeRaw, value.DateTimeRaw);
            // A nullable struct has no WriteString overload, so the name is written first and
            // JsonSerializer.Serialize, given the NullableDateTimeOffset metadata, writes the
            // value at that position. For example, a null offset gives the name followed by null.
            writer.WritePropertyName(PropName_DateTimeDateTimeOffset);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.DateTimeDateTimeOffset, NullableDateTimeOffset);
            // The name has to be written before Serialize, because a value inside an object with
            // no name in front of it is invalid JSON.
            writer.WritePropertyName(PropName_DateTime);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.DateTime, NullableDateTime);
            writer.WriteString(PropName_TimeZone, value.TimeZone);
            writer.WriteString(PropName_ETag, value.ETag);
            // Closes the object opened by WriteStartObject; every path that reaches
            // WriteStartObject also reaches this call.
            writer.WriteEndObject();
        }

        /// <summary>
        /// The JsonTypeInfo for global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties> EventFocusTimeProperties
        {
            // Same single lookup and cast as the EventDateTime property, kept in its own backing
            // field.
            get => _EventFocusTimeProperties ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties>)Options.GetTypeInfo(typeof(global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties));
        }

        /// <summary>
        /// Follows the same two branches as Create_EventDateTime: it uses the helper's info when it
        /// returns true, otherwise it describes the object with EventFocusTimePropertiesPropInit
        /// and EventFocusTimePropertiesSerializeHandler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties> Create_EventFocusTimeProperties(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties> objectInfo = new()
                {
                    ObjectCreator = static () => new global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => EventFocusTimePropertiesPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = EventFocusTimePropertiesSerializeHandler
                };

                // As before, the property list stays a delegate until the serializer needs it.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // Leaves number handling to the options.
                jsonTypeInfo.NumberHandling = null;
            }

            // Marks this context as the resolver on either branch.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Describes four string properties at indexes 0 to 3: AutoDeclineMode, ChatStatus,
        /// DeclineMessage and ETag. Each one's JSON name comes from PropertyName through the naming
        /// policy, because JsonPropertyName is null.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] EventFocusTimePropertiesPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The size of 4 has to match the info0 to info3 entries below.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

            // The getter and setter cast to EventFocusTimeProperties, so handing them an object of
            // another type throws InvalidCastException.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties),
                Converter = null,
                Getter = static (obj) => ((global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties)obj).AutoDeclineMode,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties)obj).AutoDeclineMode = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AutoDeclineMode",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties).GetProperty("AutoDeclineMode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };

            // Index 0 puts AutoDeclineMode first, the same as in the handler.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties),
                Converter = null,
                Getter = static (obj) => ((global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties)obj).ChatStatus,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties)obj).ChatStatus = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ChatStatus",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties).GetProperty("ChatStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };

            // ChatStatus sits second in both the metadata and the handler order.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties),
                Converter = null,
                Getter = static (obj) => ((global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties)obj).DeclineMessage,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties)obj).DeclineMessage = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DeclineMessage",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties).GetProperty("DeclineMessage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            // ETag is last, as it is in every property list in this file.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties),
                Converter = null,
                Getter = static (obj) => ((global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties)obj).ETag,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties)obj).ETag = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ETag",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties).GetProperty("ETag", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            // Returns a full array, since all four slots have been filled.
            return properties;
        }

        /// <summary>
        /// Writes all four string members of EventFocusTimeProperties in metadata order; null
        /// strings become null members.
        /// </summary>
        private void EventFocusTimePropertiesSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Google.Apis.Calendar.v3.Data.EventFocusTimeProperties? value)
        {
            // A null object becomes the literal null with no members.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Opens the object; the writer expects the matching WriteEndObject below.
            writer.WriteStartObject();
            writer.WriteString(PropName_AutoDeclineMode, value.AutoDeclineMode);
            writer.WriteString(PropName_ChatStatus, value.ChatStatus);
            writer.WriteString(PropName_DeclineMessage, value.DeclineMessage);
            // ETag is written last so the handler order matches index 3 of the metadata.
            writer.WriteString(PropName_ETag, value.ETag);
            writer.WriteEndObject();
        }

        /// <summary>
        /// The JsonTypeInfo for global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties> EventOutOfOfficeProperties
        {
            // Reads the metadata for EventOutOfOfficeProperties once and caches it in its own
            // field.
            get => _EventOutOfOfficeProperties ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties>)Options.GetTypeInfo(typeof(global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties));
        }

        /// <summary>
        /// Same construction as the other Create_ methods, using EventOutOfOfficePropertiesPropInit
        /// for the properties and EventOutOfOfficePropertiesSerializeHandler for direct writing.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties> Create_EventOutOfOfficeProperties(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When the helper returns true, the object description is skipped and only the
            // resolver is recorded.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties> jsonTypeInfo))
            {
                // Reading builds the object with the public parameterless constructor, and the
                // properties are described only when the serializer calls for them.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties> objectInfo = new()
                {
                    ObjectCreator = static () => new global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => EventOutOfOfficePropertiesPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = EventOutOfOfficePropertiesSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // No type-level number handling, so the options decide.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both branches, so the metadata always refers back to this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
