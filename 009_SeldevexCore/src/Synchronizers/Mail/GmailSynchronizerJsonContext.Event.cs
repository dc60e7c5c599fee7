/*
 * Supplies JSON metadata and direct writers for a calendar Event and its nested CreatorData,
 * ExtendedPropertiesData and GadgetData types. Writing an Event emits every property in a fixed
 * order under the context's PropName_ names. Nested objects and lists go to their own per-type
 * handlers, and nullable values go through JsonSerializer with cached type info. Each public
 * type-info property asks the context's Options once and keeps the result in a backing field. Each
 * Create_ method either takes a runtime custom converter's type info or builds object metadata
 * from a parameterless constructor, a property initializer and the direct writer, and then stamps
 * this context as the originating resolver.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Event = Google.Apis.Calendar.v3.Data.Event;

namespace Seldevex.Core.Synchronizers.Mail;

public partial class GmailSynchronizerJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// Writes one Event as a JSON object by hand, without reflection, so output order is this
    /// sequence of calls. Properties are never skipped: a null string or nested value still writes
    /// its name followed by a JSON null. For example, an Event with only Id set produces an object
    /// whose other keys all hold null.
    /// </summary>
    private void EventSerializeHandler(Utf8JsonWriter writer, Event value)
    {
        // A null Event becomes a bare JSON null, not an empty object, so callers writing a
        // property value can pass a missing event straight in.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        // Each WritePropertyName below must be followed by exactly one value write, either by a
        // nested handler or by JsonSerializer. Otherwise the writer's state is left inconsistent
        // and the next property or WriteEndObject fails.
        writer.WriteStartObject();
        writer.WritePropertyName(PropName_AnyoneCanAddSelf);
        // Nullable bools, ints and dates are routed through JsonSerializer with the matching
        // cached type info. A null value then comes out as JSON null and a set value as its plain
        // JSON form.
        JsonSerializer.Serialize(writer, value.AnyoneCanAddSelf, NullableBoolean);
        writer.WritePropertyName(PropName_Attachments);
        IListEventAttachmentSerializeHandler(writer, value.Attachments);
        writer.WritePropertyName(PropName_Attendees);
        IListEventAttendeeSerializeHandler(writer, value.Attendees);
        writer.WritePropertyName(PropName_AttendeesOmitted);
        JsonSerializer.Serialize(writer, value.AttendeesOmitted, NullableBoolean);
        writer.WritePropertyName(PropName_BirthdayProperties);
        EventBirthdayPropertiesSerializeHandler(writer, value.BirthdayProperties);
        // WriteString writes both the name and the value in one call. A null string value is
        // written as JSON null, so no separate null check is needed for string properties.
        writer.WriteString(PropName_ColorId, value.ColorId);
        writer.WritePropertyName(PropName_ConferenceData);
        ConferenceDataSerializeHandler(writer, value.ConferenceData);
        writer.WriteString(PropName_CreatedRaw, value.CreatedRaw);
        writer.WritePropertyName(PropName_CreatedDateTimeOffset);
        JsonSerializer.Serialize(writer, value.CreatedDateTimeOffset, NullableDateTimeOffset);
        writer.WritePropertyName(PropName_Created);
        JsonSerializer.Serialize(writer, value.Created, NullableDateTime);
        writer.WritePropertyName(PropName_Creator);
        CreatorDataSerializeHandler(writer, value.Creator);
        writer.WriteString(PropName_Description, value.Description);
        writer.WritePropertyName(PropName_End);
        // End, OriginalStartTime and Start share one handler, so any change to EventDateTime
        // output affects all three properties at once.
        EventDateTimeSerializeHandler(writer, value.End);
        writer.WritePropertyName(PropName_EndTimeUnspecified);
        JsonSerializer.Serialize(writer, value.EndTimeUnspecified, NullableBoolean);
        writer.WriteString(PropName_ETag, value.ETag);
        writer.WriteString(PropName_EventType, value.EventType);
        writer.WritePropertyName(PropName_ExtendedProperties);
        ExtendedPropertiesDataSerializeHandler(writer, value.ExtendedProperties);
        writer.WritePropertyName(PropName_FocusTimeProperties);
        EventFocusTimePropertiesSerializeHandler(writer, value.FocusTimeProperties);
        writer.WritePropertyName(PropName_Gadget);
        GadgetDataSerializeHandler(writer, value.Gadget);
        writer.WritePropertyName(PropName_GuestsCanInviteOthers);
        JsonSerializer.Serialize(writer, value.GuestsCanInviteOthers, NullableBoolean);
        writer.WritePropertyName(PropName_GuestsCanModify);
        JsonSerializer.Serialize(writer, value.GuestsCanModify, NullableBoolean);
        writer.WritePropertyName(PropName_GuestsCanSeeOtherGuests);
        JsonSerializer.Serialize(writer, value.GuestsCanSeeOtherGuests, NullableBoolean);
        writer.WriteString(PropName_HangoutLink, value.HangoutLink);
        writer.WriteString(PropName_HtmlLink, value.HtmlLink);
        writer.WriteString(PropName_ICalUID, value.ICalUID);
        writer.WriteString(PropName_Id, value.Id);
        writer.WriteString(PropName_Kind, value.Kind);
        writer.WriteString(PropName_Location, value.Location);
        writer.WritePropertyName(PropName_Locked);
        JsonSerializer.Serialize(writer, value.Locked, NullableBoolean);
        writer.WritePropertyName(PropName_Organizer);
        OrganizerDataSerializeHandler(writer, value.Organizer);
        writer.WritePropertyName(PropName_OriginalStartTime);
        EventDateTimeSerializeHandler(writer, value.OriginalStartTime);
        writer.WritePropertyName(PropName_OutOfOfficeProperties);
        EventOutOfOfficePropertiesSerializeHandler(writer, value.OutOfOfficeProperties);
        writer.WritePropertyName(PropName_PrivateCopy);
        JsonSerializer.Serialize(writer, value.PrivateCopy, NullableBoolean);
        writer.WritePropertyName(PropName_Recurrence);
        IListStringSerializeHandler(writer, value.Recurrence);
        writer.WriteString(PropName_RecurringEventId, value.RecurringEventId);
        writer.WritePropertyName(PropName_Reminders);
        RemindersDataSerializeHandler(writer, value.Reminders);
        writer.WritePropertyName(PropName_Sequence);
        JsonSerializer.Serialize(writer, value.Sequence, NullableInt32);
        writer.WritePropertyName(PropName_Source);
        SourceDataSerializeHandler(writer, value.Source);
        writer.WritePropertyName(PropName_Start);
        EventDateTimeSerializeHandler(writer, value.Start);
        writer.WriteString(PropName_Status, value.Status);
        writer.WriteString(PropName_Summary, value.Summary);
        writer.WriteString(PropName_Transparency, value.Transparency);
        writer.WriteString(PropName_UpdatedRaw, value.UpdatedRaw);
        writer.WritePropertyName(PropName_UpdatedDateTimeOffset);
        JsonSerializer.Serialize(writer, value.UpdatedDateTimeOffset, NullableDateTimeOffset);
        writer.WritePropertyName(PropName_Updated);
        JsonSerializer.Serialize(writer, value.Updated, NullableDateTime);
        writer.WriteString(PropName_Visibility, value.Visibility);
        writer.WritePropertyName(PropName_WorkingLocationProperties);
        // Unlike the other nested objects, this property goes through JsonSerializer with its type
        // info rather than a direct handler call, so its output follows whatever that type info's
        // writer does.
        JsonSerializer.Serialize(writer, value.WorkingLocationProperties, EventWorkingLocationProperties);
        // Closing here matches the WriteStartObject above. An early return after the start would
        // leave the JSON unbalanced.
        writer.WriteEndObject();
    }

    /// <summary>
    /// Resolved once on first use: the `??` keeps the cached value, and only a null backing field
    /// triggers a lookup through Options. The cast assumes the options return typed info for
    /// exactly Event.CreatorData.
    /// </summary>
    public JsonTypeInfo<Event.CreatorData> CreatorData
    {
        get => _CreatorData ?? (_CreatorData = (JsonTypeInfo<Event.CreatorData>)Options.GetTypeInfo(typeof(Event.CreatorData)));
    }

    /// <summary>
    /// Builds the type info for Event.CreatorData against the given options. The resulting metadata
    /// can both read (via the parameterless constructor and the property setters) and write (via
    /// CreatorDataSerializeHandler).
    /// </summary>
    private JsonTypeInfo<Event.CreatorData> Create_CreatorData(JsonSerializerOptions options)
    {
        // When the options carry a custom converter for this type, that converter's type info is
        // used and none of the metadata below is built.
        if (!TryGetTypeInfoForRuntimeCustomConverter<Event.CreatorData>(options, out JsonTypeInfo<Event.CreatorData> jsonTypeInfo))
        {
            // Deserialization creates instances with `new Event.CreatorData()` and fills them
            // through the property setters, since no parameterized constructor creator is given.
            // The constructor lookup is reflected lazily and only serves attribute discovery,
            // including non-public constructors.
            JsonObjectInfoValues<Event.CreatorData> objectInfo = new JsonObjectInfoValues<Event.CreatorData>
            {
                ObjectCreator = () => new Event.CreatorData(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = (JsonSerializerContext _) => CreatorDataPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(Event.CreatorData).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, [], null),
                SerializeHandler = CreatorDataSerializeHandler
            };

            // The property list is not built here. PropertyMetadataInitializer runs
            // CreatorDataPropInit later, when the metadata needs it.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            // Null means this type sets no number handling of its own, so the behaviour configured
            // on the options applies.
            jsonTypeInfo.NumberHandling = null;
        }

        // Set on both paths, so even a converter-supplied type info is attributed to this context
        // as its resolver.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Describes the four CreatorData properties for reading and writing. Each entry pairs a static
    /// getter and setter that cast the boxed object back to Event.CreatorData, so passing any other
    /// object type would throw an InvalidCastException.
    /// </summary>
    private static JsonPropertyInfo[] CreatorDataPropInit(JsonSerializerOptions options)
    {
        // The array length must equal the number of entries filled below; an unfilled slot would
        // stay null.
        JsonPropertyInfo[] properties = new JsonPropertyInfo[4];

        // Converter null lets the options pick the default string converter. JsonPropertyName null
        // leaves the JSON name as the CLR name "DisplayName", subject to any naming policy on the
        // options.
        JsonPropertyInfoValues<string?> info0 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(Event.CreatorData),
            Converter = null,
            Getter = static (object obj) => ((Event.CreatorData)obj).DisplayName,
            Setter = static (object obj, string? value) => ((Event.CreatorData)obj).DisplayName = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "DisplayName",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(Event.CreatorData).GetProperty("DisplayName", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), [], null)
        };
        // Each descriptor is turned into a property info bound to the same options as the type, so
        // they share converters and policies.
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);

        JsonPropertyInfoValues<string?> info1 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(Event.CreatorData),
            Converter = null,
            Getter = static (object obj) => ((Event.CreatorData)obj).Email,
            Setter = static (object obj, string? value) => ((Event.CreatorData)obj).Email = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Email",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(Event.CreatorData).GetProperty("Email", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), [], null)
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info1);

        JsonPropertyInfoValues<string?> info2 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(Event.CreatorData),
            Converter = null,
            Getter = static (object obj) => ((Event.CreatorData)obj).Id,
            Setter = static (object obj, string? value) => ((Event.CreatorData)obj).Id = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Id",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(Event.CreatorData).GetProperty("Id", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), [], null)
        };
        properties[2] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);

        // Self is a nullable bool, so the descriptor is typed bool? and the reflected lookup below
        // searches for a property of type bool?, not bool.
        JsonPropertyInfoValues<bool?> info3 = new JsonPropertyInfoValues<bool?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(Event.CreatorData),
            Converter = null,
            Getter = static (object obj) => ((Event.CreatorData)obj).Self,
            Setter = static (object obj, bool? value) => ((Event.CreatorData)obj).Self = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Self",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(Event.CreatorData).GetProperty("Self", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool?), [], null)
        };
        // Slot order here is the order in which the property infos are listed for the type.
        properties[3] = JsonMetadataServices.CreatePropertyInfo<bool?>(options, info3);

        return properties;
    }

    /// <summary>
    /// Direct writer for CreatorData. It emits DisplayName, Email, Id and Self in that order, with
    /// null strings or a null Self written as JSON null rather than omitted.
    /// </summary>
    private void CreatorDataSerializeHandler(Utf8JsonWriter writer, Event.CreatorData value)
    {
        // A missing creator is written as JSON null so the parent Event still gets a complete
        // "Creator" entry.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WriteString(PropName_DisplayName, value.DisplayName);
        writer.WriteString(PropName_Email, value.Email);
        writer.WriteString(PropName_Id, value.Id);
        // Self needs a separate name and value step because a nullable bool has no WriteString
        // overload; JsonSerializer writes true, false or null.
        writer.WritePropertyName(PropName_Self);
        JsonSerializer.Serialize(writer, value.Self, NullableBoolean);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Same once-only lookup as CreatorData: the first access fills _ExtendedPropertiesData and
    /// later reads return it.
    /// </summary>
    public JsonTypeInfo<Event.ExtendedPropertiesData> ExtendedPropertiesData
    {
        get => _ExtendedPropertiesData ?? (_ExtendedPropertiesData = (JsonTypeInfo<Event.ExtendedPropertiesData>)Options.GetTypeInfo(typeof(Event.ExtendedPropertiesData)));
    }

    /// <summary>
    /// Same construction pattern as Create_CreatorData: prefer a runtime converter, otherwise build
    /// object metadata whose writer is ExtendedPropertiesDataSerializeHandler, then set the
    /// originating resolver.
    /// </summary>
    private JsonTypeInfo<Event.ExtendedPropertiesData> Create_ExtendedPropertiesData(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<Event.ExtendedPropertiesData>(options, out JsonTypeInfo<Event.ExtendedPropertiesData> jsonTypeInfo))
        {
            JsonObjectInfoValues<Event.ExtendedPropertiesData> objectInfo = new JsonObjectInfoValues<Event.ExtendedPropertiesData>
            {
                ObjectCreator = () => new Event.ExtendedPropertiesData(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = (JsonSerializerContext _) => ExtendedPropertiesDataPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(Event.ExtendedPropertiesData).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, [], null),
                SerializeHandler = ExtendedPropertiesDataSerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Declares the two string-to-string dictionaries, Private__ and Shared, as readable and
    /// writable properties.
    /// </summary>
    private static JsonPropertyInfo[] ExtendedPropertiesDataPropInit(JsonSerializerOptions options)
    {
        // Two slots, one per dictionary property filled below.
        JsonPropertyInfo[] properties = new JsonPropertyInfo[2];

        // The property keeps its CLR name Private__ as its JSON name, since JsonPropertyName is
        // null. The attribute lookup searches for the declared IDictionary<string, string> type,
        // not a concrete dictionary class.
        JsonPropertyInfoValues<IDictionary<string, string>?> info0 = new JsonPropertyInfoValues<IDictionary<string, string>?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(Event.ExtendedPropertiesData),
            Converter = null,
            Getter = static (object obj) => ((Event.ExtendedPropertiesData)obj).Private__,
            Setter = static (object obj, IDictionary<string, string>? value) => ((Event.ExtendedPropertiesData)obj).Private__ = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Private__",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(Event.ExtendedPropertiesData).GetProperty("Private__", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(IDictionary<string, string>), [], null)
        };
        properties[0] = JsonMetadataServices.CreatePropertyInfo<IDictionary<string, string>?>(options, info0);

        JsonPropertyInfoValues<IDictionary<string, string>?> info1 = new JsonPropertyInfoValues<IDictionary<string, string>?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(Event.ExtendedPropertiesData),
            Converter = null,
            Getter = static (object obj) => ((Event.ExtendedPropertiesData)obj).Shared,
            Setter = static (object obj, IDictionary<string, string>? value) => ((Event.ExtendedPropertiesData)obj).Shared = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Shared",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(Event.ExtendedPropertiesData).GetProperty("Shared", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(IDictionary<string, string>), [], null)
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo<IDictionary<string, string>?>(options, info1);

        return properties;
    }

    /// <summary>
    /// Writes both dictionaries under their property names. A null ExtendedPropertiesData becomes
    /// JSON null, and each dictionary is passed to the shared dictionary writer even when it is
    /// itself null.
    /// </summary>
    private void ExtendedPropertiesDataSerializeHandler(Utf8JsonWriter writer, Event.ExtendedPropertiesData value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // Both dictionaries use the same string-to-string writer, so its handling of keys and of a
        // null dictionary applies equally to Private__ and Shared.
        writer.WritePropertyName(PropName_Private__);
        IDictionaryStringStringSerializeHandler(writer, value.Private__);
        writer.WritePropertyName(PropName_Shared);
        IDictionaryStringStringSerializeHandler(writer, value.Shared);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Cached type info for GadgetData, filled from Options on first access and reused after that.
    /// </summary>
    public JsonTypeInfo<Event.GadgetData> GadgetData
    {
        get => _GadgetData ?? (_GadgetData = (JsonTypeInfo<Event.GadgetData>)Options.GetTypeInfo(typeof(Event.GadgetData)));
    }

    /// <summary>
    /// Builds GadgetData type info the same way as the other nested types. The property list comes
    /// from GadgetDataPropInit and writing goes through GadgetDataSerializeHandler.
    /// </summary>
    private JsonTypeInfo<Event.GadgetData> Create_GadgetData(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<Event.GadgetData>(options, out JsonTypeInfo<Event.GadgetData> jsonTypeInfo))
        {
            JsonObjectInfoValues<Event.GadgetData> objectInfo = new JsonObjectInfoValues<Event.GadgetData>
            {
                ObjectCreator = () => new Event.GadgetData(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = (JsonSerializerContext _) => GadgetDataPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(Event.GadgetData).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, [], null),
                SerializeHandler = GadgetDataSerializeHandler
            };

            // Only reached when no runtime converter exists. The metadata then creates GadgetData
            // through its parameterless constructor when reading.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        // The originating resolver is recorded before returning, whichever branch produced the
        // type info.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
