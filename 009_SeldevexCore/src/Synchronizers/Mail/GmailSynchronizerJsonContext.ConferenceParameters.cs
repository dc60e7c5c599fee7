/*
 * Supplies System.Text.Json metadata and direct JSON writers for Google Calendar conference types
 * (ConferenceData, ConferenceParameters, its add-on parameters, request status and solution)
 * inside a JsonSerializerContext. Each public type-info property asks Options for its metadata on
 * first read and caches it in a backing field. The Create_ methods build that metadata from a
 * parameterless-constructor factory, a deferred property list from the matching PropInit method,
 * and a serialize handler. The serialize handlers nest: ConferenceData writes its child objects by
 * calling the child handlers. Each handler shown writes a JSON null for a null instance, so a
 * parent can always write a property name before delegating.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Google.Apis.Calendar.v3.Data;

namespace Seldevex.Core.Synchronizers.Mail;

public partial class GmailSynchronizerJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    #region ConferenceData

    /// <summary>
    /// Writes a ConferenceData as one JSON object with properties in a fixed order: id, solution,
    /// create request, entry points, notes, parameters, signature, ETag. Plain strings go through
    /// WriteString, which writes a JSON null when the string is null. A property with no value is
    /// therefore written as null rather than left out.
    /// </summary>
    private void ConferenceDataSerializeHandler(Utf8JsonWriter writer, ConferenceData value)
    {
        // A null instance becomes a bare JSON null in place of the object. The caller has already
        // written the property name, if there is one, so the output stays well formed.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WriteString(PropName_ConferenceId, value.ConferenceId);
        // The name is written here and the value by the nested handler, which writes either null
        // or a complete object. The two calls must stay paired, or the writer is left holding a
        // property name with no value.
        writer.WritePropertyName(PropName_ConferenceSolution);
        ConferenceSolutionSerializeHandler(writer, value.ConferenceSolution);
        writer.WritePropertyName(PropName_CreateRequest);
        CreateConferenceRequestSerializeHandler(writer, value.CreateRequest);
        // Entry points are a list and go to the list writer, so this slot holds whatever that
        // writer produces for the list.
        writer.WritePropertyName(PropName_EntryPoints);
        IListEntryPointSerializeHandler(writer, value.EntryPoints);
        writer.WriteString(PropName_Notes, value.Notes);
        writer.WritePropertyName(PropName_Parameters);
        // If Parameters is null, this slot reads null, because
        // ConferenceParametersSerializeHandler writes null for a null instance.
        ConferenceParametersSerializeHandler(writer, value.Parameters);
        writer.WriteString(PropName_Signature, value.Signature);
        writer.WriteString(PropName_ETag, value.ETag);
        writer.WriteEndObject();
    }

    #endregion ConferenceData

    #region ConferenceParameters

    /// <summary>
    /// Cached metadata for ConferenceParameters. The first read resolves it through Options, so any
    /// resolver chained into those options takes part; later reads return the stored instance.
    /// </summary>
    public JsonTypeInfo<ConferenceParameters> ConferenceParameters
    {
        // The null-coalescing assignment stores only a non-null result. The cast relies on
        // GetTypeInfo returning the generic metadata for exactly the requested type.
        get => _ConferenceParameters ?? (_ConferenceParameters = (JsonTypeInfo<ConferenceParameters>)Options.GetTypeInfo(typeof(ConferenceParameters)));
    }

    /// <summary>
    /// Builds the metadata for ConferenceParameters against the given options. If a runtime
    /// converter supplies metadata, that metadata is kept as is. Otherwise an object description is
    /// assembled from a parameterless constructor, a deferred property list and the direct
    /// serialize handler.
    /// </summary>
    private JsonTypeInfo<ConferenceParameters> Create_ConferenceParameters(JsonSerializerOptions options)
    {
        // When this returns true, the out value is already complete. The object-building branch is
        // then skipped, and only the resolver link below is applied.
        if (!TryGetTypeInfoForRuntimeCustomConverter<ConferenceParameters>(options, out JsonTypeInfo<ConferenceParameters> objectInfo))
        {
            // ObjectCreator plus the property setters is the deserialization route: an empty
            // instance is made, then filled property by property, since no parameterized
            // constructor is given. PropertyMetadataInitializer ignores its argument and uses the
            // captured options. Property metadata is therefore built only when first needed, and
            // with the same options as the object.
            JsonObjectInfoValues<ConferenceParameters> objectInfoValues = new JsonObjectInfoValues<ConferenceParameters>
            {
                ObjectCreator = static () => new ConferenceParameters()
                ,
                ObjectWithParameterizedConstructorCreator = null
                ,
                PropertyMetadataInitializer = _ => ConferenceParametersPropInit(options)
                ,
                ConstructorParameterMetadataInitializer = null
                ,
                ConstructorAttributeProviderFactory = static () => typeof(ConferenceParameters).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, Array.Empty<Type>(), modifiers: null)
                ,
                SerializeHandler = ConferenceParametersSerializeHandler
            };

            objectInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfoValues);
            // A null NumberHandling leaves number handling to the options rather than fixing it
            // for this type.
            objectInfo.NumberHandling = null;
        }

        // Set on both branches, so the metadata records this context as its source even when a
        // runtime converter supplied it.
        objectInfo.OriginatingResolver = this;
        return objectInfo;
    }

    /// <summary>
    /// Returns the property metadata for ConferenceParameters in the order AddOnParameters, then
    /// ETag. The array length of 2 must match the number of slots filled.
    /// </summary>
    private static JsonPropertyInfo[] ConferenceParametersPropInit(JsonSerializerOptions options)
    {
        JsonPropertyInfo[] props = new JsonPropertyInfo[2];
        // PropertyName is the CLR property name and JsonPropertyName is null, so the JSON name
        // comes from the CLR name under whatever naming policy the options carry. Getter and
        // Setter cast the boxed object, so they only work on ConferenceParameters instances.
        JsonPropertyInfoValues<ConferenceParametersAddOnParameters> info0 = new JsonPropertyInfoValues<ConferenceParametersAddOnParameters>
        {
            IsProperty = true
            ,
            IsPublic = true
            ,
            IsVirtual = true
            ,
            DeclaringType = typeof(ConferenceParameters)
            ,
            Converter = null
            ,
            Getter = static obj => ((ConferenceParameters)obj).AddOnParameters
            ,
            Setter = static (obj, value) => ((ConferenceParameters)obj).AddOnParameters = value
            ,
            IgnoreCondition = null
            ,
            HasJsonInclude = false
            ,
            IsExtensionData = false
            ,
            NumberHandling = null
            ,
            PropertyName = "AddOnParameters"
            ,
            JsonPropertyName = null
            ,
            AttributeProviderFactory = static () => typeof(ConferenceParameters).GetProperty("AddOnParameters", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(ConferenceParametersAddOnParameters), Array.Empty<Type>(), modifiers: null)
        };
        // CreatePropertyInfo binds these values to the options. The slot index fixes this
        // property's position among the object's properties.
        props[0] = JsonMetadataServices.CreatePropertyInfo<ConferenceParametersAddOnParameters>(options, info0);

        // AttributeProviderFactory finds the property by name and type through reflection, and
        // only when attributes are requested. The string "ETag" and typeof(string) must keep
        // matching the real property, or GetProperty returns null.
        JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true
            ,
            IsPublic = true
            ,
            IsVirtual = true
            ,
            DeclaringType = typeof(ConferenceParameters)
            ,
            Converter = null
            ,
            Getter = static obj => ((ConferenceParameters)obj).ETag
            ,
            Setter = static (obj, value) => ((ConferenceParameters)obj).ETag = value
            ,
            IgnoreCondition = null
            ,
            HasJsonInclude = false
            ,
            IsExtensionData = false
            ,
            NumberHandling = null
            ,
            PropertyName = "ETag"
            ,
            JsonPropertyName = null
            ,
            AttributeProviderFactory = static () => typeof(ConferenceParameters).GetProperty("ETag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(string), Array.Empty<Type>(), modifiers: null)
        };
        props[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

        return props;
    }

    /// <summary>
    /// Direct writer for ConferenceParameters, used by ConferenceDataSerializeHandler for its
    /// Parameters slot. It writes AddOnParameters, then ETag.
    /// </summary>
    private void ConferenceParametersSerializeHandler(Utf8JsonWriter writer, ConferenceParameters value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // The add-on handler writes null or a full object, so this name always gets a value.
        writer.WritePropertyName(PropName_AddOnParameters);
        ConferenceParametersAddOnParametersSerializeHandler(writer, value.AddOnParameters);
        // A null ETag is written as JSON null, not skipped.
        writer.WriteString(PropName_ETag, value.ETag);
        writer.WriteEndObject();
    }

    #endregion ConferenceParameters

    #region ConferenceParametersAddOnParameters

    /// <summary>
    /// Same caching as the ConferenceParameters property, for the add-on parameter type.
    /// </summary>
    public JsonTypeInfo<ConferenceParametersAddOnParameters> ConferenceParametersAddOnParameters
    {
        get => _ConferenceParametersAddOnParameters ?? (_ConferenceParametersAddOnParameters = (JsonTypeInfo<ConferenceParametersAddOnParameters>)Options.GetTypeInfo(typeof(ConferenceParametersAddOnParameters)));
    }

    /// <summary>
    /// Follows the same steps as Create_ConferenceParameters. The property list comes from
    /// ConferenceParametersAddOnParametersPropInit and direct writing from
    /// ConferenceParametersAddOnParametersSerializeHandler.
    /// </summary>
    private JsonTypeInfo<ConferenceParametersAddOnParameters> Create_ConferenceParametersAddOnParameters(JsonSerializerOptions options)
    {
        // As above, metadata from a runtime converter short-circuits the object description.
        if (!TryGetTypeInfoForRuntimeCustomConverter<ConferenceParametersAddOnParameters>(options, out JsonTypeInfo<ConferenceParametersAddOnParameters> objectInfo))
        {
            JsonObjectInfoValues<ConferenceParametersAddOnParameters> objectInfoValues = new JsonObjectInfoValues<ConferenceParametersAddOnParameters>
            {
                ObjectCreator = static () => new ConferenceParametersAddOnParameters()
                ,
                ObjectWithParameterizedConstructorCreator = null
                ,
                PropertyMetadataInitializer = _ => ConferenceParametersAddOnParametersPropInit(options)
                ,
                ConstructorParameterMetadataInitializer = null
                ,
                ConstructorAttributeProviderFactory = static () => typeof(ConferenceParametersAddOnParameters).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, Array.Empty<Type>(), modifiers: null)
                ,
                SerializeHandler = ConferenceParametersAddOnParametersSerializeHandler
            };

            objectInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfoValues);
            objectInfo.NumberHandling = null;
        }

        // The resolver link is applied whichever branch produced the metadata.
        objectInfo.OriginatingResolver = this;
        return objectInfo;
    }

    /// <summary>
    /// Describes Parameters, a string-to-string dictionary, and then ETag, in that order.
    /// </summary>
    private static JsonPropertyInfo[] ConferenceParametersAddOnParametersPropInit(JsonSerializerOptions options)
    {
        JsonPropertyInfo[] props = new JsonPropertyInfo[2];
        // The property is typed as the IDictionary interface, so when filling it the serializer
        // must choose a concrete dictionary for that interface. The setter then assigns the
        // result.
        JsonPropertyInfoValues<IDictionary<string, string>> info0 = new JsonPropertyInfoValues<IDictionary<string, string>>
        {
            IsProperty = true
            ,
            IsPublic = true
            ,
            IsVirtual = true
            ,
            DeclaringType = typeof(ConferenceParametersAddOnParameters)
            ,
            Converter = null
            ,
            Getter = static obj => ((ConferenceParametersAddOnParameters)obj).Parameters
            ,
            Setter = static (obj, value) => ((ConferenceParametersAddOnParameters)obj).Parameters = value
            ,
            IgnoreCondition = null
            ,
            HasJsonInclude = false
            ,
            IsExtensionData = false
            ,
            NumberHandling = null
            ,
            PropertyName = "Parameters"
            ,
            JsonPropertyName = null
            ,
            AttributeProviderFactory = static () => typeof(ConferenceParametersAddOnParameters).GetProperty("Parameters", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(IDictionary<string, string>), Array.Empty<Type>(), modifiers: null)
        };
        // Slot 0 puts the dictionary before ETag, matching the order used by the serialize handler
        // below.
        props[0] = JsonMetadataServices.CreatePropertyInfo<IDictionary<string, string>>(options, info0);

        JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true
            ,
            IsPublic = true
            ,
            IsVirtual = true
            ,
            DeclaringType = typeof(ConferenceParametersAddOnParameters)
            ,
            Converter = null
            ,
            Getter = static obj => ((ConferenceParametersAddOnParameters)obj).ETag
            ,
            Setter = static (obj, value) => ((ConferenceParametersAddOnParameters)obj).ETag = value
            ,
            IgnoreCondition = null
            ,
            HasJsonInclude = false
            ,
            IsExtensionData = false
            ,
            NumberHandling = null
            ,
            PropertyName = "ETag"
            ,
            JsonPropertyName = null
            ,
            AttributeProviderFactory = static () => typeof(ConferenceParametersAddOnParameters).GetProperty("ETag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(string), Array.Empty<Type>(), modifiers: null)
        };
        props[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

        return props;
    }

    /// <summary>
    /// Writes the add-on parameters as an object: the dictionary, then ETag as a string or null.
    /// </summary>
    private void ConferenceParametersAddOnParametersSerializeHandler(Utf8JsonWriter writer, ConferenceParametersAddOnParameters value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WritePropertyName(PropName_Parameters);
        // The dictionary goes to IDictionaryStringStringSerializeHandler, so this slot holds
        // whatever that writer produces for the map.
        IDictionaryStringStringSerializeHandler(writer, value.Parameters);
        writer.WriteString(PropName_ETag, value.ETag);
        writer.WriteEndObject();
    }

    #endregion ConferenceParametersAddOnParameters

    #region ConferenceRequestStatus

    /// <summary>
    /// Cached metadata for ConferenceRequestStatus, filled on first read from Options.
    /// </summary>
    public JsonTypeInfo<ConferenceRequestStatus> ConferenceRequestStatus
    {
        get => _ConferenceRequestStatus ?? (_ConferenceRequestStatus = (JsonTypeInfo<ConferenceRequestStatus>)Options.GetTypeInfo(typeof(ConferenceRequestStatus)));
    }

    /// <summary>
    /// Same build steps as the other Create_ methods. The type has two string properties,
    /// StatusCode and ETag.
    /// </summary>
    private JsonTypeInfo<ConferenceRequestStatus> Create_ConferenceRequestStatus(JsonSerializerOptions options)
    {
        // Metadata from a runtime converter is used unchanged apart from the resolver link.
        if (!TryGetTypeInfoForRuntimeCustomConverter<ConferenceRequestStatus>(options, out JsonTypeInfo<ConferenceRequestStatus> objectInfo))
        {
            JsonObjectInfoValues<ConferenceRequestStatus> objectInfoValues = new JsonObjectInfoValues<ConferenceRequestStatus>
            {
                ObjectCreator = static () => new ConferenceRequestStatus()
                ,
                ObjectWithParameterizedConstructorCreator = null
                ,
                PropertyMetadataInitializer = _ => ConferenceRequestStatusPropInit(options)
                ,
                ConstructorParameterMetadataInitializer = null
                ,
                ConstructorAttributeProviderFactory = static () => typeof(ConferenceRequestStatus).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, Array.Empty<Type>(), modifiers: null)
                ,
                SerializeHandler = ConferenceRequestStatusSerializeHandler
            };

            objectInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfoValues);
            objectInfo.NumberHandling = null;
        }

        objectInfo.OriginatingResolver = this;
        return objectInfo;
    }

    /// <summary>
    /// Both entries are strings, so they differ only in their getter, setter, name and reflective
    /// lookup.
    /// </summary>
    private static JsonPropertyInfo[] ConferenceRequestStatusPropInit(JsonSerializerOptions options)
    {
        JsonPropertyInfo[] props = new JsonPropertyInfo[2];
        // StatusCode comes first, so it is position 0 in the metadata order.
        JsonPropertyInfoValues<string> info0 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true
            ,
            IsPublic = true
            ,
            IsVirtual = true
            ,
            DeclaringType = typeof(ConferenceRequestStatus)
            ,
            Converter = null
            ,
            Getter = static obj => ((ConferenceRequestStatus)obj).StatusCode
            ,
            Setter = static (obj, value) => ((ConferenceRequestStatus)obj).StatusCode = value
            ,
            IgnoreCondition = null
            ,
            HasJsonInclude = false
            ,
            IsExtensionData = false
            ,
            NumberHandling = null
            ,
            PropertyName = "StatusCode"
            ,
            JsonPropertyName = null
            ,
            AttributeProviderFactory = static () => typeof(ConferenceRequestStatus).GetProperty("StatusCode", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(string), Array.Empty<Type>(), modifiers: null)
        };
        props[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

        JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true
            ,
            IsPublic = true
            ,
            IsVirtual = true
            ,
            DeclaringType = typeof(ConferenceRequestStatus)
            ,
            Converter = null
            ,
            Getter = static obj => ((ConferenceRequestStatus)obj).ETag
            ,
            Setter = static (obj, value) => ((ConferenceRequestStatus)obj).ETag = value
            ,
            IgnoreCondition = null
            ,
            HasJsonInclude = false
            ,
            IsExtensionData = false
            ,
            NumberHandling = null
            ,
            PropertyName = "ETag"
            ,
            JsonPropertyName = null
            ,
            AttributeProviderFactory = static () => typeof(ConferenceRequestStatus).GetProperty("ETag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(string), Array.Empty<Type>(), modifiers: null)
        };
        props[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

        return props;
    }

    /// <summary>
    /// Writes StatusCode, then ETag, each as a string or JSON null. For example, a status with
    /// StatusCode "a" and no ETag gives an object whose StatusCode is "a" and whose ETag is null.
    /// </summary>
    private void ConferenceRequestStatusSerializeHandler(Utf8JsonWriter writer, ConferenceRequestStatus value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WriteString(PropName_StatusCode, value.StatusCode);
        writer.WriteString(PropName_ETag, value.ETag);
        writer.WriteEndObject();
    }

    #endregion ConferenceRequestStatus

    #region ConferenceSolution

    /// <summary>
    /// Cached metadata for ConferenceSolution, read through Options like the other type-info
    /// properties.
    /// </summary>
    public JsonTypeInfo<ConferenceSolution> ConferenceSolution
    {
        get => _ConferenceSolution ?? (_ConferenceSolution = (JsonTypeInfo<ConferenceSolution>)Options.GetTypeInfo(typeof(ConferenceSolution)));
    }

    /// <summary>
    /// Builds ConferenceSolution metadata with the same pattern, using ConferenceSolutionPropInit
    /// for properties and ConferenceSolutionSerializeHandler for direct writing.
    /// </summary>
    private JsonTypeInfo<ConferenceSolution> Create_ConferenceSolution(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<ConferenceSolution>(options, out JsonTypeInfo<ConferenceSolution> objectInfo))
        {
            JsonObjectInfoValues<ConferenceSolution> objectInfoValues = new JsonObjectInfoValues<ConferenceSolution>
            {
                ObjectCreator = static () => new ConferenceSolution()
                ,
                ObjectWithParameterizedConstructorCreator = null
                ,
                PropertyMetadataInitializer = _ => ConferenceSolutionPropInit(options)
                ,
                ConstructorParameterMetadataInitializer = null
                ,
                ConstructorAttributeProviderFactory = static () => typeof(ConferenceSolution).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, Array.Empty<Type>(), modifiers: null)
                ,
                SerializeHandler = ConferenceSolutionSerializeHandler
            };

            // Builds the object metadata only on the branch where no runtime converter supplied
            // it; NumberHandling is then left to the options.
            objectInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfoValues);
            objectInfo.NumberHandling = null;
        }

        // Returned with this context set as OriginatingResolver on either branch.
        objectInfo.OriginatingResolver = this;
        return objectInfo;
    }

    #endregion ConferenceSolution
}
