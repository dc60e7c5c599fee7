using System.Collections.Concurrent;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using System.Threading.Channels;
using CommunityToolkit.Mvvm.Messaging;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using HtmlAgilityPack;
using MailKit;
using MimeKit;
using Serilog;
using Seldevex.Authentication;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Extensions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.MailItem;
using Seldevex.Core.Domain.Models.Requests;
using Seldevex.Core.Extensions;
using Seldevex.Messaging.Client.Mails;

namespace Seldevex.Core.Synchronizers.Mail;

[JsonSerializable(typeof(Google.Apis.Gmail.v1.Data.Message))]
[JsonSerializable(typeof(Google.Apis.Gmail.v1.Data.Label))]
[JsonSerializable(typeof(Google.Apis.Gmail.v1.Data.Draft))]
[JsonSerializable(typeof(Google.Apis.Calendar.v3.Data.Event))]
public partial class GmailSynchronizerJsonContext : JsonSerializerContext;
