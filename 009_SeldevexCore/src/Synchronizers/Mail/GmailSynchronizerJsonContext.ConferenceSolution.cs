/*
 * Supplies System.Text.Json serialization metadata for four Google Calendar data types:
 * ConferenceSolution, ConferenceSolutionKey, CreateConferenceRequest and EntryPoint. Each Create_
 * method builds a JsonTypeInfo for one type from the given options, unless a converter lookup
 * supplies one first. It wires in a parameterless object creator, a property initializer that runs
 * later and a serialize handler that writes directly to the writer. The PropInit methods describe
 * each property's getter, setter and reflection-based attribute lookup. The SerializeHandler
 * methods write those same properties to a Utf8JsonWriter in the same order, calling the nested
 * type's handler for object-typed members. The public accessors cache each type's metadata after
 * the first Options.GetTypeInfo lookup.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v3.Data;
using Google.Apis.PeopleService.v1.Data;

#nullable disable annotations // Allow compiler to assume the correct nullable annotations.
#pragma warning disable CS0618 // Suppress warnings about [Obsolete] member usage in generated code.

namespace Seldevex.Core.Synchronizers.Mail
{
    public partial class GmailSynchronizerJsonContext : JsonSerializerContext
    {
        /// <summary>
        /// Builds the four property descriptors for ConferenceSolution in the order IconUri, Key,
        /// Name, ETag, which is also the order ConferenceSolutionSerializeHandler writes them. Each
        /// setter casts the target object and assigns the incoming value as given, so a JSON null
        /// becomes a null property value.
        /// </summary>
        private static JsonPropertyInfo[] ConferenceSolutionPropInit(JsonSerializerOptions options)
        {
            // The array length must equal the number of descriptors filled below. Adding a
            // property means raising this count, filling the new slot and adding a matching write
            // to the serialize handler.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[4];

            // Getter and Setter receive the object untyped, so they cast it to ConferenceSolution,
            // and an object of any other type would throw InvalidCastException. Converter null
            // leaves converter choice to the options. JsonPropertyName null means no attribute
            // override, so the CLR name IconUri is the base name that any naming policy in the
            // options then transforms.
            var info_IconUri =  new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolution),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.ConferenceSolution)obj).IconUri,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.ConferenceSolution)obj).IconUri = value!,
                IgnoreCondition = default ,
                HasJsonInclude = false ,
                IsExtensionData = false ,
                NumberHandling =  default,
                PropertyName = "IconUri" ,
                JsonPropertyName = null ,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolution).GetProperty("IconUri", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null)
            };

            // CreatePropertyInfo takes the values struct by readonly reference and returns a
            // descriptor tied to these options, so descriptors built for one options instance are
            // not shared with another.
            properties[0] =global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, in info_IconUri);

            // Key has a class type, so this descriptor only gets and sets the reference. Reading
            // or writing the key's own members goes through ConferenceSolutionKey's metadata, not
            // through these accessors.
            var info_Key =  new JsonPropertyInfoValues<global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolution),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.ConferenceSolution)obj).Key,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.ConferenceSolution)obj).Key = value!,
                IgnoreCondition = default ,
                HasJsonInclude = false ,
                IsExtensionData = false ,
                NumberHandling =  default,
                PropertyName = "Key" ,
                JsonPropertyName = null ,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolution).GetProperty("Key", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey), System.Array.Empty<System.Type>(), null)
            };

            properties[1] =global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, in info_Key);

            var info_Name =  new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolution),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.ConferenceSolution)obj).Name,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.ConferenceSolution)obj).Name = value!,
                IgnoreCondition = default ,
                HasJsonInclude = false ,
                IsExtensionData = false ,
                NumberHandling =  default,
                PropertyName = "Name" ,
                JsonPropertyName = null ,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolution).GetProperty("Name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null)
            };

            // Name is a plain string member and follows the same null-in, null-out rule as
            // IconUri.
            properties[2] =global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, in info_Name);

            var info_ETag =  new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolution),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.ConferenceSolution)obj).ETag,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.ConferenceSolution)obj).ETag = value!,
                IgnoreCondition = default ,
                HasJsonInclude = false ,
                IsExtensionData = false ,
                NumberHandling =  default,
                PropertyName = "ETag" ,
                JsonPropertyName = null ,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolution).GetProperty("ETag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null)
            };

            // Index 3 is the last slot of the four-element array, so every slot is filled before
            // the array is returned unchanged to the caller.
            properties[3] =global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, in info_ETag);
            return properties;
        }

        /// <summary>
        /// Writes a ConferenceSolution without consulting the property descriptors, emitting
        /// IconUri, Key, Name and ETag in that fixed order. A null string member is written as JSON
        /// null rather than skipped. For example, an instance with only Name set to "Meet" produces
        /// four members whose values are null, null, "Meet" and null.
        /// </summary>
        private void ConferenceSolutionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Google.Apis.Calendar.v3.Data.ConferenceSolution? value)
        {
            // A null instance becomes the JSON literal null. That keeps the output valid when this
            // handler is called for a nested member whose name has already been written.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // WriteStartObject and WriteEndObject must stay paired. Unless the writer was created
            // with validation skipped, it throws InvalidOperationException on unbalanced
            // structure.
            writer.WriteStartObject();
            writer.WriteString(PropName_IconUri, value.IconUri);
            // The name is written on its own because ConferenceSolutionKeySerializeHandler writes
            // only a value: either null or a complete object.
            writer.WritePropertyName(PropName_Key);
            ConferenceSolutionKeySerializeHandler(writer, value.Key);
            writer.WriteString(PropName_Name, value.Name);
            writer.WriteString(PropName_ETag, value.ETag);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Gets metadata for the <see cref = "Google.Apis.Calendar.v3.Data.ConferenceSolutionKey" /> type.
        /// </summary>
        public JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey> ConferenceSolutionKey => _ConferenceSolutionKey ??=
            (JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey>)Options.GetTypeInfo(typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey));

        /// <summary>
        /// Builds metadata for ConferenceSolutionKey under the given options. If the converter
        /// lookup succeeds, its type info is used as is. Otherwise a default-constructed object
        /// contract is assembled with a property initializer and a direct serialize handler. Both
        /// paths end with the result tagged as coming from this context.
        /// </summary>
        private JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey> Create_ConferenceSolutionKey(JsonSerializerOptions options)
        {
            // When this call returns true, jsonTypeInfo is already filled and the object contract
            // below is skipped. The type info it returns then takes precedence over the
            // descriptors and handler defined here.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey>(options, out JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey> jsonTypeInfo))
            {
                // ObjectCreator uses the public parameterless constructor. With no parameterized
                // creator and no constructor parameter metadata, deserialization creates an empty
                // instance and then sets properties one at a time through the setters. The
                // property initializer lambda captures options and is not invoked here; it runs
                // only when the properties are first needed.
                JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey> objectInfo = new()
                {
                    ObjectCreator = static () => new global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ConferenceSolutionKeyPropInit(options),
                    ConstructorParameterMetadataInitializer =  null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, System.Array.Empty<System.Type>(), null),
                    SerializeHandler = ConferenceSolutionKeySerializeHandler
                };

                // CreateObjectInfo combines the creator, the property initializer and the
                // serialize handler into a typed JsonTypeInfo bound to these options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // Assigning default, which is null for this nullable setting, gives the type no
                // number-handling override, so the options-wide setting applies.
                jsonTypeInfo.NumberHandling = default;

            }
            // This runs on both branches, so type info that comes from the converter lookup is
            // also tagged with this context as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Describes ConferenceSolutionKey's two string properties, Type and then ETag, in the same
        /// order ConferenceSolutionKeySerializeHandler writes them.
        /// </summary>
        private static JsonPropertyInfo[] ConferenceSolutionKeyPropInit(JsonSerializerOptions options)
        {
            // Two slots, one for each descriptor filled below; the count and the fills must change
            // together.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[2];

            // Type is read and written as a plain string. The setter stores null unchanged when
            // the JSON value is null.
            var info_Type =  new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey)obj).Type,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey)obj).Type = value!,
                IgnoreCondition = default ,
                HasJsonInclude = false ,
                IsExtensionData = false ,
                NumberHandling =  default,
                PropertyName = "Type" ,
                JsonPropertyName = null ,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey).GetProperty("Type", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null)
            };

            // Slot 0 holds Type, so descriptor order follows the order of the handler's writes.
            properties[0] =global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, in info_Type);

            var info_ETag =  new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey)obj).ETag,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey)obj).ETag = value!,
                IgnoreCondition = default ,
                HasJsonInclude = false ,
                IsExtensionData = false ,
                NumberHandling =  default,
                PropertyName = "ETag" ,
                JsonPropertyName = null ,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey).GetProperty("ETag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null)
            };

            // Slot 1 is the last slot of this array, so the method returns a fully filled array.
            properties[1] =global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, in info_ETag);
            return properties;
        }

        /// <summary>
        /// Writes a ConferenceSolutionKey as an object containing Type and then ETag, or writes
        /// null for a null instance. ConferenceSolutionSerializeHandler and
        /// CreateConferenceRequestSerializeHandler both call it right after writing a property
        /// name, so it must write exactly one JSON value on every path. For example, Type "x" with
        /// ETag null produces an object whose two members have values "x" and null.
        /// </summary>
        private void ConferenceSolutionKeySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey? value)
        {
            // The early return writes the single null value and skips the object, which keeps the
            // caller's pending property name paired with a value.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // Type comes before ETag, matching slot order in ConferenceSolutionKeyPropInit.
            writer.WriteStartObject();
            writer.WriteString(PropName_Type, value.Type);
            writer.WriteString(PropName_ETag, value.ETag);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Gets metadata for the <see cref = "Google.Apis.Calendar.v3.Data.CreateConferenceRequest" /> type.
        /// </summary>
        public JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest> CreateConferenceRequest => _CreateConferenceRequest ??=
            (JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest>)Options.GetTypeInfo(typeof(global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest));

        /// <summary>
        /// Same construction as Create_ConferenceSolutionKey, applied to CreateConferenceRequest:
        /// converter lookup first, then a default-constructed object contract with deferred
        /// property metadata.
        /// </summary>
        private JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest> Create_CreateConferenceRequest(JsonSerializerOptions options)
        {
            // A successful lookup skips the contract built below, so neither
            // CreateConferenceRequestPropInit nor CreateConferenceRequestSerializeHandler is
            // attached on that path.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest>(options, out JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest> objectInfo = new()
                {
                    ObjectCreator = static () => new global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CreateConferenceRequestPropInit(options),
                    ConstructorParameterMetadataInitializer =  null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, System.Array.Empty<System.Type>(), null),
                    SerializeHandler = CreateConferenceRequestSerializeHandler
                };

                // The property initializer captured in objectInfo has not run yet at this point;
                // only the contract is assembled.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;

            }
            // Tagging happens after both branches so every returned type info names this context
            // as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Four descriptors in the order ConferenceSolutionKey, RequestId, Status, ETag. This
        /// matches the order CreateConferenceRequestSerializeHandler writes them.
        /// </summary>
        private static JsonPropertyInfo[] CreateConferenceRequestPropInit(JsonSerializerOptions options)
        {
            // Length 4 must match the four slots filled below and the four members written by the
            // handler.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[4];

            // This member reuses the ConferenceSolutionKey type, so its contents are read and
            // written with that type's own metadata and handler. This descriptor carries only the
            // reference.
            var info_ConferenceSolutionKey =  new JsonPropertyInfoValues<global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest)obj).ConferenceSolutionKey,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest)obj).ConferenceSolutionKey = value!,
                IgnoreCondition = default ,
                HasJsonInclude = false ,
                IsExtensionData = false ,
                NumberHandling =  default,
                PropertyName = "ConferenceSolutionKey" ,
                JsonPropertyName = null ,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest).GetProperty("ConferenceSolutionKey", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::Google.Apis.Calendar.v3.Data.ConferenceSolutionKey), System.Array.Empty<System.Type>(), null)
            };

            properties[0] =global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, in info_ConferenceSolutionKey);

            // RequestId is a plain string member; a JSON null stores null.
            var info_RequestId =  new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest)obj).RequestId,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest)obj).RequestId = value!,
                IgnoreCondition = default ,
                HasJsonInclude = false ,
                IsExtensionData = false ,
                NumberHandling =  default,
                PropertyName = "RequestId" ,
                JsonPropertyName = null ,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest).GetProperty("RequestId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null)
            };

            properties[1] =global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, in info_RequestId);

            // Status holds a ConferenceRequestStatus object. This descriptor sets only the
            // reference, and the object's members come from that type's own metadata.
            var info_Status =  new JsonPropertyInfoValues<global::Google.Apis.Calendar.v3.Data.ConferenceRequestStatus?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest)obj).Status,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest)obj).Status = value!,
                IgnoreCondition = default ,
                HasJsonInclude = false ,
                IsExtensionData = false ,
                NumberHandling =  default,
                PropertyName = "Status" ,
                JsonPropertyName = null ,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest).GetProperty("Status", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::Google.Apis.Calendar.v3.Data.ConferenceRequestStatus), System.Array.Empty<System.Type>(), null)
            };

            properties[2] =global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, in info_Status);

            // ETag is the final string member and fills the last slot.
            var info_ETag =  new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest)obj).ETag,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest)obj).ETag = value!,
                IgnoreCondition = default ,
                HasJsonInclude = false ,
                IsExtensionData = false ,
                NumberHandling =  default,
                PropertyName = "ETag" ,
                JsonPropertyName = null ,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest).GetProperty("ETag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null)
            };

            // With slot 3 filled, the array holds all four descriptors and is returned as is.
            properties[3] =global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, in info_ETag);
            return properties;
        }

        /// <summary>
        /// Writes a CreateConferenceRequest in a fixed order: the key object, RequestId, the Status
        /// object and ETag. Object-typed members are each written by their own handler after this
        /// method writes their names, so a null ConferenceSolutionKey appears as JSON null. A null
        /// request writes null and nothing else.
        /// </summary>
        private void CreateConferenceRequestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Google.Apis.Calendar.v3.Data.CreateConferenceRequest? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // The name comes first because ConferenceSolutionKeySerializeHandler writes only the
            // value that completes this member.
            writer.WritePropertyName(PropName_ConferenceSolutionKey);
            ConferenceSolutionKeySerializeHandler(writer, value.ConferenceSolutionKey);
            writer.WriteString(PropName_RequestId, value.RequestId);
            // Status follows the same split: the name is written here and the value by
            // ConferenceRequestStatusSerializeHandler.
            writer.WritePropertyName(PropName_Status);
            ConferenceRequestStatusSerializeHandler(writer, value.Status);
            // ETag is written last; a null ETag becomes JSON null before the object is closed.
            writer.WriteString(PropName_ETag, value.ETag);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Gets metadata for the <see cref = "Google.Apis.Calendar.v3.Data.EntryPoint" /> type.
        /// </summary>
        public JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EntryPoint> EntryPoint => _EntryPoint ??=
            (JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EntryPoint>)Options.GetTypeInfo(typeof(global::Google.Apis.Calendar.v3.Data.EntryPoint));

        /// <summary>
        /// Builds metadata for EntryPoint in the same way as the other Create_ methods. It wires
        /// EntryPointPropInit in as the deferred property initializer and
        /// EntryPointSerializeHandler in as the serialize handler.
        /// </summary>
        private JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EntryPoint> Create_EntryPoint(JsonSerializerOptions options)
        {
            // A successful lookup supplies jsonTypeInfo directly and skips the EntryPoint contract
            // below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Calendar.v3.Data.EntryPoint>(options, out JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.EntryPoint> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.EntryPoint> objectInfo = new()
                {
                    ObjectCreator = static () => new global::Google.Apis.Calendar.v3.Data.EntryPoint(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => EntryPointPropInit(options),
                    ConstructorParameterMetadataInitializer =  null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.EntryPoint).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, System.Array.Empty<System.Type>(), null),
                    SerializeHandler = EntryPointSerializeHandler
                };

                // The result is bound to these options; NumberHandling is then cleared to the
                // default so the options-wide setting applies.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;

            }
            // Runs on both paths, marking this context as the resolver that produced the
            // EntryPoint type info.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
