/*
 * Builds System.Text.Json metadata for three Gmail API data types: ClassificationLabelValue, Draft
 * and Label. Each Create_ method first asks TryGetTypeInfoForRuntimeCustomConverter for a type
 * info. If that returns false, it describes the type itself: how to construct the object, a lazy
 * initializer that lists its properties, and a handler that writes an instance straight to a
 * Utf8JsonWriter. Every resulting type info is stamped with this context as its
 * OriginatingResolver. The Draft and Label accessors cache what Options.GetTypeInfo returns in a
 * backing field, so the lookup runs at most once per field while it stays non-null. The warning
 * suppressions opened here are restored in reverse order after the namespace closes.
 */
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0219 // Variable is assigned but its value is never used
#pragma warning disable CS8604 // Possible null reference argument.
#pragma warning disable CS8620 // Argument cannot be used for parameter due to differences in the nullability of reference types.

namespace Seldevex.Core.Synchronizers.Mail
{
    public partial class GmailSynchronizerJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <summary>
        /// Returns the type info for ClassificationLabelValue. The custom-converter lookup runs
        /// first, and the object metadata below is built only when that lookup fails.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue> Create_ClassificationLabelValue(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When this returns true, jsonTypeInfo comes from the lookup as it is, and the whole
            // block is skipped, including the NumberHandling reset.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue> jsonTypeInfo))
            {
                // Describes the type as a plain object. It is built only through a parameterless
                // constructor, so ObjectWithParameterizedConstructorCreator and the
                // constructor-parameter initializer stay null.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue>
                {
                    // A static lambda with no captures, so every deserialized instance starts from
                    // new ClassificationLabelValue() before its properties are set.
                    ObjectCreator = static () => new global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ClassificationLabelValuePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = ClassificationLabelValueSerializeHandler
                };

                // Turns the description into a live JsonTypeInfo bound to these options. Nothing
                // here calls the property initializer; it runs later, when needed.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // Null leaves number handling to whatever the options specify. None of the three
                // properties here is numeric.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both branches, so a type info returned by the custom-converter lookup is also
            // tied back to this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the three property descriptors in the order Fields, LabelId, ETag. The serialize
        /// handler below writes the same three members in that same order.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ClassificationLabelValuePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array size must equal the number of descriptors filled in below. Adding a
            // property means growing this array and adding a new index.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            // Fields is an IList of ClassificationLabelFieldValue. With Converter left null, the
            // list's converter is resolved from the options when the property is bound.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IList<global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue>> info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IList<global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue)obj).Fields,
                Setter = static (obj, value) => ((global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue)obj).Fields = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Fields",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue).GetProperty("Fields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Collections.Generic.IList<global::Google.Apis.Gmail.v1.Data.ClassificationLabelFieldValue>), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // Each descriptor is converted with the same options as the owning type info, so the
            // serializer settings on the properties match the settings on the type.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?> info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue)obj).LabelId,
                Setter = static (obj, value) => ((global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue)obj).LabelId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LabelId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue).GetProperty("LabelId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?> info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue)obj).ETag,
                Setter = static (obj, value) => ((global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue)obj).ETag = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ETag",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue).GetProperty("ETag", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // ETag fills the last slot. Indexes 0 to 2 are each assigned exactly once, so no null
            // entry is returned.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            return properties;
        }

        /// <summary>
        /// Writes a ClassificationLabelValue as one JSON object. The member names come from the
        /// PropName_ fields, not from the property descriptors, so the two must agree for the
        /// direct path and the metadata path to produce the same names.
        /// </summary>
        private void ClassificationLabelValueSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Google.Apis.Gmail.v1.Data.ClassificationLabelValue? value)
        {
            // A null instance becomes the JSON literal null, and no object is opened.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Every member is written even when its value is null. For example, with LabelId null
            // the output still holds the LabelId member, with the value null, rather than leaving
            // it out.
            writer.WriteStartObject();
            // The name is written separately because the list value is produced by another
            // handler, IListClassificationLabelFieldValueSerializeHandler, which writes into the
            // same writer right after this name.
            writer.WritePropertyName(PropName_Fields);
            this.IListClassificationLabelFieldValueSerializeHandler(writer, value.Fields);
            // WriteString writes the JSON literal null when the string is null, so a missing
            // LabelId or ETag does not throw here.
            writer.WriteString(PropName_LabelId, value.LabelId);
            writer.WriteString(PropName_ETag, value.ETag);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Gets metadata for Google.Apis.Gmail.v1.Data.Draft.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.Draft> Draft
            => _Draft ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.Draft>)Options.GetTypeInfo(typeof(global::Google.Apis.Gmail.v1.Data.Draft));

        /// <summary>
        /// Follows the same steps as Create_ClassificationLabelValue, but for Draft. Its property
        /// list comes from DraftPropInit, and it writes through DraftSerializeHandler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.Draft> Create_Draft(global::System.Text.Json.JsonSerializerOptions options)
        {
            // As above, a type info found by the custom-converter lookup is used unchanged, and
            // the Draft object description is never built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Gmail.v1.Data.Draft>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.Draft> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Google.Apis.Gmail.v1.Data.Draft> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Google.Apis.Gmail.v1.Data.Draft>
                {
                    ObjectCreator = static () => new global::Google.Apis.Gmail.v1.Data.Draft(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => DraftPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.Draft).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = DraftSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the descriptors for Draft in the order Id, Message, ETag. DraftSerializeHandler
        /// relies on the same order.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] DraftPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?> info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Gmail.v1.Data.Draft),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Gmail.v1.Data.Draft)obj).Id,
                Setter = static (obj, value) => ((global::Google.Apis.Gmail.v1.Data.Draft)obj).Id = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.Draft).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

            // Message is a nested Message object. Its converter, left null here, is resolved from
            // the options, so Message's own type info is looked up separately.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Google.Apis.Gmail.v1.Data.Message?> info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Google.Apis.Gmail.v1.Data.Message?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Gmail.v1.Data.Draft),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Gmail.v1.Data.Draft)obj).Message,
                Setter = static (obj, value) => ((global::Google.Apis.Gmail.v1.Data.Draft)obj).Message = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Message",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.Draft).GetProperty("Message", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::Google.Apis.Gmail.v1.Data.Message), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?> info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::Google.Apis.Gmail.v1.Data.Draft),
                Converter = null,
                Getter = static obj => ((global::Google.Apis.Gmail.v1.Data.Draft)obj).ETag,
                Setter = static (obj, value) => ((global::Google.Apis.Gmail.v1.Data.Draft)obj).ETag = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ETag",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.Draft).GetProperty("ETag", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            return properties;
        }

        /// <summary>
        /// Writes a Draft as one JSON object: Id, then the nested Message, then ETag.
        /// </summary>
        private void DraftSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Google.Apis.Gmail.v1.Data.Draft? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Only a non-null Draft reaches this point. Id and ETag are written even when they are
            // null.
            writer.WriteStartObject();
            writer.WriteString(PropName_Id, value.Id);
            // The Message value goes through MessageSerializeHandler on this same context, which
            // continues the write after the name written here.
            writer.WritePropertyName(PropName_Message);
            this.MessageSerializeHandler(writer, value.Message);
            writer.WriteString(PropName_ETag, value.ETag);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Gets metadata for Google.Apis.Gmail.v1.Data.Label.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.Label> Label
            => _Label ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.Label>)Options.GetTypeInfo(typeof(global::Google.Apis.Gmail.v1.Data.Label));

        /// <summary>
        /// Builds the Label type info with the same steps as the two types above. The Label
        /// accessor caches the result in its backing field.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.Label> Create_Label(global::System.Text.Json.JsonSerializerOptions options)
        {
            // If the lookup succeeds, the Label object description below is never built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Google.Apis.Gmail.v1.Data.Label>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Google.Apis.Gmail.v1.Data.Label> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Google.Apis.Gmail.v1.Data.Label> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Google.Apis.Gmail.v1.Data.Label>
                {
                    ObjectCreator = static () => new global::Google.Apis.Gmail.v1.Data.Label(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => LabelPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Google.Apis.Gmail.v1.Data.Label).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = LabelSerializeHandler
                };

                // The Label description names LabelPropInit and LabelSerializeHandler, and both
                // run only after CreateObjectInfo has returned.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // As in the other Create_ methods, this context is recorded as the resolver whichever
            // branch produced the type info.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS8620
#pragma warning restore CS8604
#pragma warning restore CS0219
#pragma warning restore CS0162
