/*
 * Describes three Google Calendar data types (out-of-office properties, reminders and
 * working-location properties) to System.Text.Json, and exposes an accessor for the nested
 * custom-location type. Each property is described through static getter and setter delegates
 * rather than found at run time. For each type, a public cached property asks Options.GetTypeInfo
 * for the type, which leads to a Create_ method. That method builds a JsonTypeInfo from a
 * parameterless object creator and a deferred PropInit callback, unless the options already carry
 * a runtime custom converter for the type. Where a serialize handler is supplied, writing bypasses
 * the property list and emits fields straight to the Utf8JsonWriter, using PropName_ fields shared
 * across the partial class.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

namespace Seldevex.Core.Synchronizers.Mail;

public partial class GmailSynchronizerJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// Builds the property list for EventOutOfOfficeProperties: three string entries in the fixed
    /// order AutoDeclineMode, DeclineMessage, ETag. Each entry's PropertyName matches the CLR
    /// property, and JsonPropertyName is left null, so no attribute-supplied JSON name overrides
    /// it. This list drives reading; writing through the serialize handler further down uses its
    /// own fixed order.
    /// </summary>
    private static JsonPropertyInfo[] EventOutOfOfficePropertiesPropInit(JsonSerializerOptions options)
    {
        // The array length must equal the number of entries filled below (indices 0 to 2). A
        // larger size would leave a null slot, and a smaller one would throw on the last
        // assignment.
        var properties = new JsonPropertyInfo[3];
        // Converter is null, so the string converter comes from the options. The getter and setter
        // cast the boxed object back to the declaring type, and the setter lets deserialization
        // assign the value after the object creator has built an empty instance.
        var info0 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties)obj).AutoDeclineMode,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties)obj).AutoDeclineMode = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "AutoDeclineMode",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties).GetProperty("AutoDeclineMode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        // CreatePropertyInfo binds this description to the given options, so naming policy and
        // other option settings apply to the resulting property.
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
        var info1 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties)obj).DeclineMessage,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties)obj).DeclineMessage = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "DeclineMessage",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties).GetProperty("DeclineMessage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        // Second slot, DeclineMessage, built the same way as slot 0 with its own getter and
        // setter.
        properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
        var info2 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties)obj).ETag,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties)obj).ETag = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ETag",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties).GetProperty("ETag", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        // Last slot, ETag, filling the array exactly. The method returns the array without
        // touching it further.
        properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
        return properties;
    }

    /// <summary>
    /// Writes an EventOutOfOfficeProperties directly without consulting the property metadata. A
    /// null instance becomes the JSON literal null. Otherwise all three fields are always written
    /// in the order AutoDeclineMode, DeclineMessage, ETag, and a null string value is written as a
    /// JSON null rather than being left out.
    /// </summary>
    private void EventOutOfOfficePropertiesSerializeHandler(Utf8JsonWriter writer, global::Google.Apis.Calendar.v3.Data.EventOutOfOfficeProperties? value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        // Start and end calls must stay paired around the property writes, or the writer produces
        // an unbalanced object and throws when validation is on.
        writer.WriteStartObject();
        writer.WriteString(PropName_AutoDeclineMode, value.AutoDeclineMode);
        writer.WriteString(PropName_DeclineMessage, value.DeclineMessage);
        writer.WriteString(PropName_ETag, value.ETag);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Lazily resolves and caches the EventReminder metadata with ??=. The first read goes through
    /// Options.GetTypeInfo and casts the result to the generic type, and later reads return the
    /// cached field. Because the lookup goes through Options, the returned metadata belongs to the
    /// options instance this context is attached to.
    /// </summary>
    public JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventReminder> EventReminder => _EventReminder ??= (JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventReminder>)Options.GetTypeInfo(typeof(global::Google.Apis.Calendar.v3.Data.EventReminder));

    /// <summary>
    /// Chooses between two sources of metadata. If TryGetTypeInfoForRuntimeCustomConverter finds a
    /// converter registered in the options for EventReminder, that result is used as is. Otherwise
    /// an object description is built from the pieces below. Both paths end by stamping this
    /// context as the originating resolver.
    /// </summary>
    private JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventReminder> Create_EventReminder(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Calendar.v3.Data.EventReminder>(options, out JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventReminder> jsonTypeInfo))
        {
            var objectInfo = new JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.EventReminder>
            {
                // Deserialization first creates an empty EventReminder through the public
                // parameterless constructor, then fills it through the property setters. That is
                // why both constructor-parameter fields are null.
                ObjectCreator = static () => new global::Google.Apis.Calendar.v3.Data.EventReminder(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => EventReminderPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventReminder).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = EventReminderSerializeHandler
            };
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Google.Apis.Calendar.v3.Data.EventReminder>(options, objectInfo);
            // Null here sets no type-level number handling, so each number property follows the
            // setting from its own entry or from the options.
            jsonTypeInfo.NumberHandling = null;
        }

        // Set on both the converter path and the built path, so the returned metadata always
        // reports this context as its resolver.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Property list for EventReminder, in the order Method (string), Minutes (nullable int) and
    /// ETag (string). As above, the array size of 3 must match the three slots filled.
    /// </summary>
    private static JsonPropertyInfo[] EventReminderPropInit(JsonSerializerOptions options)
    {
        var properties = new JsonPropertyInfo[3];
        var info0 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventReminder),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventReminder)obj).Method,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventReminder)obj).Method = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Method",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventReminder).GetProperty("Method", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
        // Minutes is declared int?, so an absent or null JSON value leaves the property null
        // instead of forcing it to 0.
        var info1 = new JsonPropertyInfoValues<int?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventReminder),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventReminder)obj).Minutes,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventReminder)obj).Minutes = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Minutes",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventReminder).GetProperty("Minutes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null)
        };
        // The int? entry takes its converter from the options, because Converter is null.
        properties[1] = JsonMetadataServices.CreatePropertyInfo<int?>(options, info1);
        var info2 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventReminder),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventReminder)obj).ETag,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventReminder)obj).ETag = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ETag",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventReminder).GetProperty("ETag", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        // ETag fills the final slot, and the method returns the full array.
        properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
        return properties;
    }

    /// <summary>
    /// Direct writer for EventReminder. Null becomes a JSON null. Otherwise Method, Minutes and
    /// ETag are written in that order, each present even when null.
    /// </summary>
    private void EventReminderSerializeHandler(Utf8JsonWriter writer, global::Google.Apis.Calendar.v3.Data.EventReminder? value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WriteString(PropName_Method, value.Method);
        // Utf8JsonWriter has no single call that writes a name plus a nullable int, so the name is
        // written first and the value is then written through the NullableInt32 metadata. For
        // example, Minutes = 10 produces the number 10 after the name, and Minutes = null produces
        // null.
        writer.WritePropertyName(PropName_Minutes);
        JsonSerializer.Serialize(writer, value.Minutes, NullableInt32);
        writer.WriteString(PropName_ETag, value.ETag);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Same lazy, cached lookup as EventReminder, for EventWorkingLocationProperties.
    /// </summary>
    public JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties> EventWorkingLocationProperties => _EventWorkingLocationProperties ??= (JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties>)Options.GetTypeInfo(typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties));

    /// <summary>
    /// Follows the same converter-or-build choice as Create_EventReminder, but supplies no
    /// serialize handler, so writing this type goes through the five property entries from
    /// EventWorkingLocationPropertiesPropInit.
    /// </summary>
    private JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties> Create_EventWorkingLocationProperties(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties>(options, out JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties> jsonTypeInfo))
        {
            var objectInfo = new JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties>
            {
                // Uses the parameterless constructor, so reading fills the instance through
                // setters after creation.
                ObjectCreator = static () => new global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => EventWorkingLocationPropertiesPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = null
            };
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Five entries in the order CustomLocation, HomeOffice, OfficeLocation, Type, ETag. Two of
    /// them are nested types whose own metadata is resolved through the options when first needed,
    /// and HomeOffice is declared as object.
    /// </summary>
    private static JsonPropertyInfo[] EventWorkingLocationPropertiesPropInit(JsonSerializerOptions options)
    {
        var properties = new JsonPropertyInfo[5];
        // CustomLocation uses the nested CustomLocationData type. Its converter is left null, so
        // the options resolve it, matching the CustomLocationData accessor at the end of the
        // class.
        var info0 = new JsonPropertyInfoValues<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties)obj).CustomLocation,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties)obj).CustomLocation = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "CustomLocation",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties).GetProperty("CustomLocation", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[0] = JsonMetadataServices.CreatePropertyInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData>(options, info0);
        // HomeOffice is typed object. On reading, System.Text.Json stores an object-typed value as
        // a JsonElement, and on writing it serializes according to the value's runtime type.
        var info1 = new JsonPropertyInfoValues<object>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties)obj).HomeOffice,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties)obj).HomeOffice = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "HomeOffice",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties).GetProperty("HomeOffice", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(object), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo<object>(options, info1);
        // OfficeLocation uses the nested OfficeLocationData type, again resolved through the
        // options rather than a fixed converter.
        var info2 = new JsonPropertyInfoValues<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties)obj).OfficeLocation,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties)obj).OfficeLocation = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "OfficeLocation",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties).GetProperty("OfficeLocation", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[2] = JsonMetadataServices.CreatePropertyInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData>(options, info2);
        // Type is a plain string, read and written with the options' string converter.
        var info3 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties)obj).Type,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties)obj).Type = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Type",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
        var info4 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties)obj).ETag,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties)obj).ETag = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ETag",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties).GetProperty("ETag", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        // ETag fills index 4, the last of the five slots allocated above.
        properties[4] = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
        return properties;
    }

    /// <summary>
    /// Lazily resolves and caches the metadata for the nested CustomLocationData type, using the
    /// same ??= pattern as the other accessors.
    /// </summary>
    public JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData> CustomLocationData => _CustomLocationData ??= (JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData>)Options.GetTypeInfo(typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData));
}
