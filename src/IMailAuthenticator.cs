namespace AppSettings
{
    /// <summary>
    /// The type of MailSettings.Authenticator; nothing calls a member of it.
    /// </summary>
    public interface IMailAuthenticator
    {
    }
}
