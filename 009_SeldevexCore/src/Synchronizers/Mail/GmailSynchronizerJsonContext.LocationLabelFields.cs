/*
 * Supplies System.Text.Json metadata for CustomLocationData, OfficeLocationData and
 * ClassificationLabelFieldValue, and exposes cached type-info properties for OfficeLocationData,
 * ClassificationLabelFieldValue and ClassificationLabelValue. Each Create_ method first lets
 * TryGetTypeInfoForRuntimeCustomConverter supply the type info. Only when that returns false does
 * it build object metadata from three parts: a parameterless creator, a PropInit method that
 * describes each string property, and a SerializeHandler that writes the same properties directly.
 * Each PropInit list and its handler must name the same properties in the same order, because the
 * handler writes without reading the metadata. The public properties ask Options.GetTypeInfo once
 * and keep the result in a backing field.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Seldevex.Core.Synchronizers.Mail;

public partial class GmailSynchronizerJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// Builds the type info for CustomLocationData against the given options. The property
    /// initializer lambda captures that same options instance, so the Label property info is bound
    /// to the options that own this object info.
    /// </summary>
    private JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData> Create_CustomLocationData(JsonSerializerOptions options)
    {
        // When the out call succeeds, jsonTypeInfo comes from a converter resolved at run time and
        // none of the object metadata below is built. Only the resolver assignment after the if
        // block still applies to it.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData>(options, out JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData> jsonTypeInfo))
        {
            // ObjectCreator gives deserialization an empty instance to fill, so the type's
            // parameterless constructor is required. Both constructor-parameter members stay null,
            // so no values are ever passed through a constructor.
            JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData> objectInfo = new()
            {
                ObjectCreator = static () => new global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => CustomLocationDataPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = CustomLocationDataSerializeHandler,
            };

            // CreateObjectInfo binds the description to options. Building the property array is
            // left to PropertyMetadataInitializer, which runs when the properties are needed
            // rather than at this call.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData>(options, objectInfo);
            // A null NumberHandling leaves number handling to the options. The only member is a
            // string, so no number rule affects it anyway.
            jsonTypeInfo.NumberHandling = null;
        }

        // This runs on both branches, so the info names this context as its resolver even when the
        // runtime-converter path produced it.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    /// <summary>
    /// Describes the single Label property. The array length must match the number of slots filled,
    /// because an unfilled slot would stay null.
    /// </summary>
    private static JsonPropertyInfo[] CustomLocationDataPropInit(JsonSerializerOptions options)
    {
        JsonPropertyInfo[] properties = new JsonPropertyInfo[1];

        // Converter is null, so the string converter comes from the options. JsonPropertyName is
        // null, so the JSON name is PropertyName passed through the options' naming policy:
        // "Label" stays "Label" with no policy and becomes "label" under camel case. The
        // null-forgiving operator in Setter only silences a warning, so a JSON null still stores
        // null in Label.
        var info0 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData)obj).Label,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData)obj).Label = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Label",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData).GetProperty("Label", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        // CreatePropertyInfo ties the description to options. The reflection lookup in
        // AttributeProviderFactory runs only when attributes are requested.
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);

        return properties;
    }
    /// <summary>
    /// Writes the object without going through the property array. The member name is the fixed
    /// text held in PropName_Label, so the options' naming policy is not applied on this path.
    /// </summary>
    private void CustomLocationDataSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.CustomLocationData value)
    {
        // A null instance becomes the JSON literal null, and no braces are written.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // WriteString with a null string writes a JSON null, so Label is always emitted and never
        // skipped.
        writer.WriteString(PropName_Label, value.Label);
        writer.WriteEndObject();
    }

    /// <summary>
    /// The JsonTypeInfo for <see cref="global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData"/>.
    /// </summary>
    public JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData> OfficeLocationData
    {
        // The first read asks Options for the type info and stores the cast result in
        // _OfficeLocationData. Later reads return the stored instance without another lookup. The
        // cast holds because the request uses typeof of the same type.
        get => _OfficeLocationData ??= (JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData>)Options.GetTypeInfo(typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData));
    }

    /// <summary>
    /// Follows the same steps as Create_CustomLocationData. Only the type and the property
    /// initializer differ.
    /// </summary>
    private JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData> Create_OfficeLocationData(JsonSerializerOptions options)
    {
        // A successful runtime-converter lookup skips the object metadata for OfficeLocationData
        // entirely.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData>(options, out JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData> jsonTypeInfo))
        {
            JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData> objectInfo = new()
            {
                ObjectCreator = static () => new global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => OfficeLocationDataPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = OfficeLocationDataSerializeHandler,
            };

            // OfficeLocationDataPropInit is deferred here as well, so its five property infos are
            // not created by this call.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        // Set after the if block so both ways of obtaining the info name this context.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    /// <summary>
    /// Builds the five string properties of OfficeLocationData. Each entry shares its shape with
    /// the one before, so adding a property means growing the array, adding an entry and adding the
    /// matching write in the handler.
    /// </summary>
    private static JsonPropertyInfo[] OfficeLocationDataPropInit(JsonSerializerOptions options)
    {
        // The slots are filled in the order BuildingId, DeskId, FloorId, FloorSectionId, Label.
        // The handler writes them in that same order, so both paths produce the same member order.
        JsonPropertyInfo[] properties = new JsonPropertyInfo[5];

        // BuildingId gets no per-property converter, ignore condition or custom JSON name. Its
        // settings come from options, and its setter stores a JSON null unchanged.
        var info0 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData)obj).BuildingId,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData)obj).BuildingId = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "BuildingId",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData).GetProperty("BuildingId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);

        // DeskId differs from the BuildingId entry only in its getter, setter, names and
        // reflection lookup.
        var info1 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData)obj).DeskId,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData)obj).DeskId = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "DeskId",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData).GetProperty("DeskId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info1);

        // FloorId uses the same layout, and AttributeProviderFactory looks up a string-typed
        // instance property of that name.
        var info2 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData)obj).FloorId,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData)obj).FloorId = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "FloorId",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData).GetProperty("FloorId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[2] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);

        // For FloorSectionId, PropertyName must match the CLR property, because the reflection
        // lookup searches for it by that text.
        var info3 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData)obj).FloorSectionId,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData)obj).FloorSectionId = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "FloorSectionId",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData).GetProperty("FloorSectionId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[3] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info3);

        // Label fills the last slot, index 4, which is the final index the array of length five
        // allows.
        var info4 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData)obj).Label,
            Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData)obj).Label = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Label",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData).GetProperty("Label", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[4] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info4);

        return properties;
    }
    /// <summary>
    /// Writes all five members unconditionally. For example, an instance with only BuildingId set
    /// produces one string value followed by four JSON nulls.
    /// </summary>
    private void OfficeLocationDataSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Google.Apis.Calendar.v3.Data.EventWorkingLocationProperties.OfficeLocationData value)
    {
        // A null instance becomes null, and none of the five names is written.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        // The member order here must stay aligned with OfficeLocationDataPropInit so that both
        // serialization paths agree.
        writer.WriteStartObject();
        writer.WriteString(PropName_BuildingId, value.BuildingId);
        writer.WriteString(PropName_DeskId, value.DeskId);
        writer.WriteString(PropName_FloorId, value.FloorId);
        writer.WriteString(PropName_FloorSectionId, value.FloorSectionId);
        writer.WriteString(PropName_Label, value.Label);
        writer.WriteEndObject();
    }

    /// <summary>
    /// The JsonTypeInfo for <see cref="global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue"/>.
    /// </summary>
    public JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue> ClassificationLabelFieldValue
    {
        // Caches the type info in _ClassificationLabelFieldValue on first read, then returns the
        // stored instance.
        get => _ClassificationLabelFieldValue ??= (JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue>)Options.GetTypeInfo(typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue));
    }
    /// <summary>
    /// Same steps as the two Create_ methods above. This type has three string properties.
    /// </summary>
    private JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue> Create_ClassificationLabelFieldValue(JsonSerializerOptions options)
    {
        // If a runtime custom converter supplies the info, ClassificationLabelFieldValuePropInit
        // is never used.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue>(options, out JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue> jsonTypeInfo))
        {
            JsonObjectInfoValues<global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue> objectInfo = new()
            {
                ObjectCreator = static () => new global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => ClassificationLabelFieldValuePropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = ClassificationLabelFieldValueSerializeHandler,
            };

            // The property infos are again created later through the initializer, using the
            // options captured here.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        // Runs on both branches, like the assignments in the other Create_ methods.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    /// <summary>
    /// Describes FieldId, Selection and ETag, filled into slots 0, 1 and 2.
    /// </summary>
    private static JsonPropertyInfo[] ClassificationLabelFieldValuePropInit(JsonSerializerOptions options)
    {
        JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

        // FieldId takes its converter and ignore behaviour from options, and a JSON null is stored
        // as null.
        var info0 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue)obj).FieldId,
            Setter = static (obj, value) => ((global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue)obj).FieldId = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "FieldId",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue).GetProperty("FieldId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);

        // Selection is declared as string here, so AttributeProviderFactory matches only a
        // string-typed property named Selection.
        var info1 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue)obj).Selection,
            Setter = static (obj, value) => ((global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue)obj).Selection = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Selection",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue).GetProperty("Selection", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info1);

        // ETag keeps its mixed-case CLR name as PropertyName. With no naming policy it is written
        // as "ETag", and under camel case it becomes "eTag".
        var info2 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue),
            Converter = null,
            Getter = static obj => ((global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue)obj).ETag,
            Setter = static (obj, value) => ((global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue)obj).ETag = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ETag",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue).GetProperty("ETag", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        // Index 2 is the last slot of the three-element array.
        properties[2] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);

        return properties;
    }

    /// <summary>
    /// Writes FieldId, Selection and ETag in slot order using the PropName_ fields. Null strings
    /// appear as JSON nulls.
    /// </summary>
    private void ClassificationLabelFieldValueSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue value)
    {
        // A null instance is written as null, and no object is opened.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WriteString(PropName_FieldId, value.FieldId);
        writer.WriteString(PropName_Selection, value.Selection);
        writer.WriteString(PropName_ETag, value.ETag);
        writer.WriteEndObject();
    }

    /// <summary>
    /// The JsonTypeInfo for <see cref="global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue"/>.
    /// </summary>
    public JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue> ClassificationLabelValue
    {
        // Stores the type info in _ClassificationLabelValue on first read, so later reads skip
        // Options.GetTypeInfo.
        get => _ClassificationLabelValue ??= (JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue>)Options.GetTypeInfo(typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue));
    }
}
