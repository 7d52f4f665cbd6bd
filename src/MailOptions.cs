using System;

namespace AppSettings
{
    /// <summary>
    /// The type of MailSettings.Options. Serializable, so a MailSettings that holds one still
    /// saves and loads.
    /// </summary>
    [Serializable]
    public class MailOptions
    {
    }
}
