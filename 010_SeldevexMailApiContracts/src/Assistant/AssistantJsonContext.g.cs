#nullable enable annotations

namespace Seldevex.Mail.Api.Contracts.Assistant;

public sealed partial class AssistantJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AssistantStepPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[11];

        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int> info0 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep),
            Converter = null,
            Getter = static obj => ((global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep)obj).N,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "N",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep).GetProperty("N", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)

        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info1 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep),
            Converter = null,
            Getter = static obj => ((global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep)obj).Action,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Action",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep).GetProperty("Action", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)

        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?> info2 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep),
            Converter = null,
            Getter = static obj => ((global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep)obj).On,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "On",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep).GetProperty("On", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)

        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);

        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink?> info3 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep),
            Converter = null,
            Getter = static obj => ((global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep)obj).From,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "From",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep).GetProperty("From", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink), global::System.Array.Empty<global::System.Type>(), null)

        };
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink?>(options, info3);

        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?> info4 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep),
            Converter = null,
            Getter = static obj => ((global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep)obj).Scope,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Scope",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep).GetProperty("Scope", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)

        };
        properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info4);

        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool> info5 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep),
            Converter = null,
            Getter = static obj => ((global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep)obj).Neg,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Neg",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep).GetProperty("Neg", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null)

        };
        properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info5);

        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantCondition?> info6 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep),
            Converter = null,
            Getter = static obj => ((global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep)obj).Cond,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Cond",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep).GetProperty("Cond", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantCondition), global::System.Array.Empty<global::System.Type>(), null)

        };
        properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantCondition?>(options, info6);

        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantArg>?> info7 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep),
            Converter = null,
            Getter = static obj => ((global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep)obj).Args,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Args",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep).GetProperty("Args", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.List<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantArg>), global::System.Array.Empty<global::System.Type>(), null)

        };
        properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantArg>?>(options, info7);
        properties[7].IsGetNullable = false;
        properties[7].IsSetNullable = false;

        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double> info8 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep),
            Converter = null,
            Getter = static obj => ((global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep)obj).Conf,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Conf",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep).GetProperty("Conf", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null)

        };
        properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info8);

        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantAlternative>?> info9 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep),
            Converter = null,
            Getter = static obj => ((global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep)obj).Alt,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Alt",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep).GetProperty("Alt", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.List<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantAlternative>), global::System.Array.Empty<global::System.Type>(), null)

        };
        properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantAlternative>?>(options, info9);

        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?> info10 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep),
            Converter = null,
            Getter = static obj => ((global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep)obj).Gloss,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Gloss",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep).GetProperty("Gloss", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)

        };
        properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info10);

        return properties;
    }

    private void AssistantStepSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStep? value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        writer.WriteNumber(PropName_n, value.N);

        string? actionValue = value.Action;
        if (actionValue != null)
        {
            writer.WriteString(PropName_action, actionValue);
        }

        string? onValue = value.On;
        if (onValue != null)
        {
            writer.WriteString(PropName_on, onValue);
        }

        global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink? fromValue = value.From;
        if (fromValue != null)
        {
            writer.WritePropertyName(PropName_from);
            AssistantStepLinkSerializeHandler(writer, fromValue);
        }

        string? scopeValue = value.Scope;
        if (scopeValue != null)
        {
            writer.WriteString(PropName_scope, scopeValue);
        }

        writer.WriteBoolean(PropName_neg, value.Neg);

        global::Seldevex.Mail.Api.Contracts.Assistant.AssistantCondition? condValue = value.Cond;
        if (condValue != null)
        {
            writer.WritePropertyName(PropName_cond);
            AssistantConditionSerializeHandler(writer, condValue);
        }

        global::System.Collections.Generic.List<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantArg> argsValue = value.Args;
        if (argsValue != null)
        {
            writer.WritePropertyName(PropName_args);
            ListAssistantArgSerializeHandler(writer, argsValue);
        }

        writer.WriteNumber(PropName_conf, value.Conf);

        global::System.Collections.Generic.List<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantAlternative>? altValue = value.Alt;
        if (altValue != null)
        {
            writer.WritePropertyName(PropName_alt);
            ListAssistantAlternativeSerializeHandler(writer, altValue);
        }

        string? glossValue = value.Gloss;
        if (glossValue != null)
        {
            writer.WriteString(PropName_gloss, glossValue);
        }

        writer.WriteEndObject();
    }

    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AssistantStepCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            Name = "N",
            ParameterType = typeof(int),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new()
        {
            Name = "Action",
            ParameterType = typeof(string),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new()
        {
            Name = "On",
            ParameterType = typeof(string),
            Position = 2,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true
        },
        new()
        {
            Name = "From",
            ParameterType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink),
            Position = 3,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true
        },
        new()
        {
            Name = "Scope",
            ParameterType = typeof(string),
            Position = 4,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true
        },
        new()
        {
            Name = "Neg",
            ParameterType = typeof(bool),
            Position = 5,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new()
        {
            Name = "Cond",
            ParameterType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantCondition),
            Position = 6,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true
        },
        new()
        {
            Name = "Args",
            ParameterType = typeof(global::System.Collections.Generic.List<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantArg>),
            Position = 7,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new()
        {
            Name = "Conf",
            ParameterType = typeof(double),
            Position = 8,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new()
        {
            Name = "Alt",
            ParameterType = typeof(global::System.Collections.Generic.List<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantAlternative>),
            Position = 9,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true
        },
        new()
        {
            Name = "Gloss",
            ParameterType = typeof(string),
            Position = 10,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true
        }
    };

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink> AssistantStepLink
    {
        get => _AssistantStepLink ?? (_AssistantStepLink = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink>)Options.GetTypeInfo(typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink)));
    }

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink> Create_AssistantStepLink(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink> objectInfo = new()
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink((int)args[0], (string)args[1]),
                PropertyMetadataInitializer = _ => AssistantStepLinkPropInit(options),
                ConstructorParameterMetadataInitializer = AssistantStepLinkCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(int), typeof(string) }, null),
                SerializeHandler = AssistantStepLinkSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;

        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AssistantStepLinkPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int> info0 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink),
            Converter = null,
            Getter = static obj => ((global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink)obj).Step,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Step",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink).GetProperty("Step", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)

        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info1 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink),
            Converter = null,
            Getter = static obj => ((global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink)obj).Part,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Part",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink).GetProperty("Part", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)

        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;
        return properties;
    }

    private void AssistantStepLinkSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink? value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        writer.WriteNumber(PropName_step, value.Step);

        string? partValue = value.Part;
        if (partValue != null)
        {
            writer.WriteString(PropName_part, partValue);
        }

        writer.WriteEndObject();
    }

    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AssistantStepLinkCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            Name = "Step",
            ParameterType = typeof(int),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new()
        {
            Name = "Part",
            ParameterType = typeof(string),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        }
    };

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantTime> AssistantTime
    {
        get => _AssistantTime ?? (_AssistantTime = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Seldevex.Mail.Api.Contracts.Assistant.AssistantTime>)Options.GetTypeInfo(typeof(global::Seldevex.Mail.Api.Contracts.Assistant.AssistantTime)));
    }
}
