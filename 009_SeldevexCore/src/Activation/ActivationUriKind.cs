namespace Seldevex.Core.Activation;

/// <summary>
/// What an activation URI or file path asks the app to open.
/// </summary>
public enum ActivationUriKind
{
    Unsupported,
    MailTo,
    Webcal,
    BillingSuccess,
    MailFile,
    CalendarFile,
    ContactFile
}

public enum PendingBootstrapActivationKind
{
    Protocol
}
