using System;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Agent.Runtime.Plan;

/// <summary>One test of a mail rule step: the field read, the comparison and the value.</summary>
public sealed record MailRuleCondition(MailFilterConditionField Field, MailFilterConditionOperator Operator, string Value);

/// <summary>One action of a mail rule step; a move names its target folder.</summary>
public sealed record MailRuleAction(MailFilterActionType Type, Guid? TargetFolderId);
