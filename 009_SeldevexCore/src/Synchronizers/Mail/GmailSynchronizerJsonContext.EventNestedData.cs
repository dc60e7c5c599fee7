/*
 * Supplies System.Text.Json contract metadata and fast write paths for three types nested in the
 * Google Calendar Event model: GadgetData, OrganizerData and RemindersData. A type's public
 * JsonTypeInfo property asks the options for the type's info and caches it in a field. A Create_
 * method builds that info unless the options supply a converter for the type at runtime. A
 * PropInit method lists the properties with typed getter and setter delegates, so members can be
 * read and assigned without reflection, and a SerializeHandler writes an instance straight to a
 * Utf8JsonWriter in a fixed member order. The handlers depend on members of the same partial
 * context, such as the pre-encoded PropName_ names and the NullableInt32 and NullableBoolean type
 * infos.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Seldevex.Core.Synchronizers.Mail
{
    public partial class GmailSynchronizerJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the property contracts for GadgetData, one JsonPropertyInfoValues block per
        /// property, in the order Display, Height, IconLink, Link, Preferences, Title, Type, Width.
        /// The fast-path handler below writes them in this same order.
        /// </summary>
        private static JsonPropertyInfo[] GadgetDataPropInit(JsonSerializerOptions options)
        {
            // The length 8 must equal the number of blocks filled below. An extra slot would stay
            // null, and a ninth assignment would throw IndexOutOfRangeException.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[8];

            // Getter and Setter cast the untyped object to GadgetData, so they only work on
            // instances of that type. JsonPropertyName is null, so the JSON name comes from
            // PropertyName after any naming policy in the options. The value! in the setter only
            // silences the nullable warning; a null is still assigned.
            JsonPropertyInfoValues<string?> info0 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Display,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Display = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Display",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData).GetProperty("Display", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // The call uses string while the values object is typed string?. Nullable reference
            // annotations do not exist at runtime, so both name the same type.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            // Height is an int?, a real Nullable<int>. A JSON null therefore leaves the height
            // unset instead of turning it into zero.
            JsonPropertyInfoValues<int?> info1 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Height,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Height = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Height",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData).GetProperty("Height", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(int?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // The type argument int? must match the JsonPropertyInfoValues<int?> above. A plain
            // int here would not compile against info1.
            properties[1] = JsonMetadataServices.CreatePropertyInfo<int?>(options, info1);

            JsonPropertyInfoValues<string?> info2 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).IconLink,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).IconLink = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IconLink",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData).GetProperty("IconLink", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            // Link follows the same string pattern as Display and IconLink. Only the property name
            // in the getter, setter, PropertyName and reflection lookup changes between these
            // blocks.
            JsonPropertyInfoValues<string?> info3 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Link,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Link = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Link",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData).GetProperty("Link", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            // Preferences is a string-to-string dictionary. With Converter null, its converter is
            // taken from the options for IDictionary<string, string?> when the property is first
            // used.
            JsonPropertyInfoValues<global::System.Collections.Generic.IDictionary<string, string?>?> info4 = new JsonPropertyInfoValues<global::System.Collections.Generic.IDictionary<string, string?>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Preferences,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Preferences = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Preferences",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData).GetProperty("Preferences", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(global::System.Collections.Generic.IDictionary<string, string>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // The contract's value type is string?, while the reflection lookup above asks for
            // IDictionary<string, string>. Both describe the same runtime type, so the lookup
            // still finds the property.
            properties[4] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IDictionary<string, string?>?>(options, info4);

            JsonPropertyInfoValues<string?> info5 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Title,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Title = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Title",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData).GetProperty("Title", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // Title and Type are registered with string?, the rest of the strings with string. At
            // runtime these are the same type.
            properties[5] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info5);

            JsonPropertyInfoValues<string?> info6 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Type,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Type = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Type",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData).GetProperty("Type", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo<string?>(options, info6);

            // Width mirrors Height: both are int?, and both are written in the handler through the
            // NullableInt32 type info.
            JsonPropertyInfoValues<int?> info7 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Width,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.Event.GadgetData)obj).Width = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Width",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.Event.GadgetData).GetProperty("Width", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(int?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // The last index is 7, the final slot of the eight-element array.
            properties[7] = JsonMetadataServices.CreatePropertyInfo<int?>(options, info7);

            // A new array is built on each call. The caller owns the result.
            return properties;
        }

        /// <summary>
        /// Writes a GadgetData without using the property array. It emits the eight members
        /// directly with the pre-encoded names and does not look at ignore conditions, so every
        /// member name is written.
        /// </summary>
        private void GadgetDataSerializeHandler(Utf8JsonWriter writer, global::Google.Apis.Calendar.v3.Data.Event.GadgetData? value)
        {
            // A null instance is written as the JSON literal null, and the method returns before
            // any object is started.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // When the string is null, WriteString writes the name with a JSON null. Display,
            // IconLink, Link, Title and Type therefore appear in the output even when unset.
            writer.WriteString(PropName_Display, value.Display);
            // The name is written first, then the value goes through JsonSerializer with the
            // NullableInt32 contract. A null Height comes out as null, and 250 comes out as the
            // number 250.
            writer.WritePropertyName(PropName_Height);
            JsonSerializer.Serialize(writer, value.Height, this.NullableInt32);
            writer.WriteString(PropName_IconLink, value.IconLink);
            writer.WriteString(PropName_Link, value.Link);
            writer.WritePropertyName(PropName_Preferences);
            // Preferences is passed to this context's dictionary handler. That handler writes the
            // value for the property name just written.
            this.IDictionaryStringStringSerializeHandler(writer, value.Preferences);
            writer.WriteString(PropName_Title, value.Title);
            writer.WriteString(PropName_Type, value.Type);
            writer.WritePropertyName(PropName_Width);
            // Width uses the same NullableInt32 path as Height, so both numbers share one
            // formatting rule.
            JsonSerializer.Serialize(writer, value.Width, this.NullableInt32);
            // Closing the object balances WriteStartObject. Without it the writer would be left
            // inside an open object.
            writer.WriteEndObject();
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for the given type.
        /// </summary>
        public JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.Event.OrganizerData> OrganizerData => _OrganizerData ??= (JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.Event.OrganizerData>)Options.GetTypeInfo(typeof(global::Google.Apis.Calendar.v3.Data.Event.OrganizerData));
        /// <summary>
        /// Builds the contract for OrganizerData. A converter the options supply at runtime takes
        /// precedence; otherwise the contract is built from the generated creator, the deferred
        /// property list and the fast-path handler.
        /// </summary>
        private JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.Event.OrganizerData> Create_OrganizerData(JsonSerializerOptions options)
        {
            // When a runtime converter for OrganizerData is found, jsonTypeInfo comes from it and
            // the block below is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Calendar.v3.Data.Event.OrganizerData>(options, out JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.Event.OrganizerData>? jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.Event.OrganizerData> objectInfo = new JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.Event.OrganizerData>
                {
                    // Deserialization starts from a parameterless constructor, so each read begins
                    // with an empty OrganizerData and sets only the members found in the JSON.
                    ObjectCreator = () => new global::Google.Apis.Calendar.v3.Data.Event.OrganizerData(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => OrganizerDataPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(global::Google.Apis.Calendar.v3.Data.Event.OrganizerData).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = OrganizerDataSerializeHandler
                };

                // The property list is not built here. PropertyMetadataInitializer calls
                // OrganizerDataPropInit with the captured options only when the metadata is
                // requested, and it ignores the argument it is given.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Google.Apis.Calendar.v3.Data.Event.OrganizerData>(options, objectInfo);
                // Null means this type sets no number handling of its own, so any setting in the
                // options applies.
                jsonTypeInfo.NumberHandling = null;
            }
            // Runs in both branches, so the info records this context as its source even when it
            // came from a runtime converter.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Lists the four OrganizerData contracts in the order DisplayName, Email, Id, Self,
        /// matching the order the handler writes them.
        /// </summary>
        private static JsonPropertyInfo[] OrganizerDataPropInit(JsonSerializerOptions options)
        {
            // The array holds exactly four entries, one per block below.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[4];

            // Same pattern as the GadgetData blocks: the casts tie the getter and setter to
            // OrganizerData, and the naming policy applies because JsonPropertyName is null.
            JsonPropertyInfoValues<string?> info0 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.Event.OrganizerData),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.Event.OrganizerData)obj).DisplayName,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.Event.OrganizerData)obj).DisplayName = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "DisplayName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.Event.OrganizerData).GetProperty("DisplayName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            JsonPropertyInfoValues<string?> info1 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.Event.OrganizerData),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.Event.OrganizerData)obj).Email,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.Event.OrganizerData)obj).Email = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Email",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.Event.OrganizerData).GetProperty("Email", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            JsonPropertyInfoValues<string?> info2 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.Event.OrganizerData),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.Event.OrganizerData)obj).Id,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.Event.OrganizerData)obj).Id = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.Event.OrganizerData).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            // Self is a bool?. A missing or null value stays null instead of becoming false.
            JsonPropertyInfoValues<bool?> info3 = new JsonPropertyInfoValues<bool?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Calendar.v3.Data.Event.OrganizerData),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Calendar.v3.Data.Event.OrganizerData)obj).Self,
                Setter = static (obj, value) => ((global::Google.Apis.Calendar.v3.Data.Event.OrganizerData)obj).Self = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Self",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Calendar.v3.Data.Event.OrganizerData).GetProperty("Self", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, returnType: typeof(bool?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<bool?>(options, info3);

            // The returned array is built fresh on each call, like GadgetDataPropInit.
            return properties;
        }

        /// <summary>
        /// Writes an OrganizerData directly: null becomes the JSON literal null, otherwise an
        /// object with all four members.
        /// </summary>
        private void OrganizerDataSerializeHandler(Utf8JsonWriter writer, global::Google.Apis.Calendar.v3.Data.Event.OrganizerData? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // The three strings are written with WriteString, so a null DisplayName, Email or Id
            // appears as a JSON null.
            writer.WriteString(PropName_DisplayName, value.DisplayName);
            writer.WriteString(PropName_Email, value.Email);
            writer.WriteString(PropName_Id, value.Id);
            writer.WritePropertyName(PropName_Self);
            // Self goes through the NullableBoolean contract: null is written as null, true as
            // true and false as false.
            JsonSerializer.Serialize(writer, value.Self, this.NullableBoolean);
            // Closes the object opened above.
            writer.WriteEndObject();
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for the given type.
        /// </summary>
        public JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.Event.RemindersData> RemindersData => _RemindersData ??= (JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.Event.RemindersData>)Options.GetTypeInfo(typeof(global::Google.Apis.Calendar.v3.Data.Event.RemindersData));
        /// <summary>
        /// Builds the RemindersData contract in the same order of steps as Create_OrganizerData:
        /// runtime converter check, then generated object metadata, then the resolver link.
        /// </summary>
        private JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.Event.RemindersData> Create_RemindersData(JsonSerializerOptions options)
        {
            // A converter for RemindersData found in the options at runtime replaces the generated
            // metadata.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Calendar.v3.Data.Event.RemindersData>(options, out JsonTypeInfo<global::Google.Apis.Calendar.v3.Data.Event.RemindersData>? jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.Event.RemindersData> objectInfo = new JsonObjectInfoValues<global::Google.Apis.Calendar.v3.Data.Event.RemindersData>
                {
                    // RemindersData is also created through its parameterless constructor; the
                    // constructor's attributes are looked up by reflection only when asked for.
                    ObjectCreator = () => new global::Google.Apis.Calendar.v3.Data.Event.RemindersData(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => RemindersDataPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(global::Google.Apis.Calendar.v3.Data.Event.RemindersData).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = RemindersDataSerializeHandler
                };

                // Properties come later from RemindersDataPropInit, and writes use
                // RemindersDataSerializeHandler.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Google.Apis.Calendar.v3.Data.Event.RemindersData>(options, objectInfo);
                // No type-level number handling is set, so the options' setting applies.
                jsonTypeInfo.NumberHandling = null;
            }
            // Set on both paths so the info always points back to this context as its source.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
