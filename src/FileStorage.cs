using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace AppSettings
{
    public class FileStorage
    {
        /// <summary>
        /// Builds the path by joining the storage folder and fileName with a backslash when the
        /// folder is not empty; otherwise fileName is used as given. For example, folder "Cfg" and
        /// "mail.dat" give "Cfg\mail.dat". The method returns false without touching obj when the
        /// file is missing, or when opening, deserializing or the cast throws. It returns true only
        /// after obj holds the loaded object.
        /// </summary>
        public static bool Load(string fileName, ref object obj)
        {
            string path = fileName;
            string folder = AppPaths.StorageFolder();
            if (folder.Length != 0)
            {
                path = folder + @"\" + path;
            }

            if (!File.Exists(path))
            {
                return false;
            }

            bool succeeded = true;
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                // The binder limits which types Deserialize may create. Any type it refuses raises
                // SerializationException, which the catch below turns into a false result.
                binaryFormatter.Binder = new StoredTypeBinder();
                // If the stored object is not a WindowLayout, the cast on the next line throws and
                // Load returns false. obj is assigned only after that, so it stays as given.
                object loaded = binaryFormatter.Deserialize(fileStream);
                ((WindowLayout)loaded).Reset();
                obj = loaded;
            }
            catch (Exception)
            {
                succeeded = false;
            }
            finally
            {
                // The stream is closed on every path, including when Deserialize or the cast
                // threw; fileStream is still null only if the FileStream constructor itself
                // failed.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            return succeeded;
        }
        /// <summary>
        /// Save uses the same path rule as Load, so the two find the same file. FileMode.Create
        /// empties an existing file before Serialize runs, so if Serialize throws partway the
        /// earlier contents are already overwritten and false is returned.
        /// </summary>
        public static bool Save(string fileName, object obj)
        {
            string path = fileName;
            string folder = AppPaths.StorageFolder();
            if (folder.Length != 0)
            {
                path = folder + @"\" + path;
            }

            bool succeeded = true;
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(fileStream, obj);
            }
            catch (Exception)
            {
                succeeded = false;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            return succeeded;
        }

        /// <summary>
        /// Used only by Load. Save serializes without it.
        /// </summary>
        private sealed class StoredTypeBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // AssemblyName parses the full display name, so only the simple name is compared.
                // Version, culture and key token in the stored name are ignored.
                string simpleName = new AssemblyName(assemblyName).Name;
                Assembly own = typeof(FileStorage).Assembly;
                if (simpleName == own.GetName().Name)
                {
                    // GetType returns null for a name this assembly does not define; that case
                    // falls through to the throw below instead of returning null.
                    Type type = own.GetType(typeName);
                    if (type != null)
                    {
                        return type;
                    }
                }
                else if (simpleName == "System.Drawing")
                {
                    // Size and Point are the field types of WindowLayout, so these two names are
                    // the only ones accepted from System.Drawing.
                    if (typeName == typeof(System.Drawing.Size).FullName)
                    {
                        return typeof(System.Drawing.Size);
                    }
                    if (typeName == typeof(System.Drawing.Point).FullName)
                    {
                        return typeof(System.Drawing.Point);
                    }
                }
                // Reached for any other assembly, for other System.Drawing types, and for names
                // this assembly does not define.
                throw new SerializationException("Unexpected type in stored data: " + typeName);
            }
        }
    }

    [Serializable]
    public class WindowLayout
    {
        /// <summary>
        /// Until SaveLayout runs, both fields hold the default empty size and the origin, and
        /// RestoreLayout passes those to the form.
        /// </summary>
        private System.Drawing.Size size = new System.Drawing.Size();
        private System.Drawing.Point location = new System.Drawing.Point();

        public void SaveLayout(Form form)
        {
            // While a form is maximized or minimized, its Size and Location do not describe its
            // normal window. It is therefore switched to Normal and updated before reading, which
            // also changes the visible state of the form.
            if (form.WindowState == FormWindowState.Maximized || form.WindowState == FormWindowState.Minimized)
            {
                form.WindowState = FormWindowState.Normal;
                form.Update();
            }
            size = form.Size;
            location = form.Location;
        }
        /// <summary>
        /// Applies the stored values as they are, with no check that they fit the current screens.
        /// </summary>
        public void RestoreLayout(Form form)
        {
            form.Size = size;
            form.Location = location;
        }
        /// <summary>
        /// Load calls this on each object it reads, before handing it back. Both shown bodies are
        /// empty.
        /// </summary>
        public virtual void Reset()
        {
        }
    }

    /// <summary>
    /// Every field here is written to the settings file. Password is stored encrypted for the
    /// current Windows user (DPAPI), not as plain text.
    /// </summary>
    [Serializable]
    public class MailSettings : WindowLayout
    {
        private string userName = "";
        private string password = "";
        /// <summary>
        /// Authenticator and options are serialized along with the other fields. When loading, the
        /// binder accepts their stored runtime types only if they come from this assembly, so any
        /// other type makes the whole Load fail.
        /// </summary>
        private IMailAuthenticator authenticator;
        private string fromAddress = "";
        private MailOptions options;
        private int timeout = 64;
        private bool isEnabled;
        private bool isVerbose;
        private string host = "smtp.gmail.com";
        private string sender = "";
        private bool useSsl;
        private int port = 465;
        private string recipient = "";
        private bool verifyCertificate = true;
        private string subject = "";

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
        public string Password
        {
            get
            {
                try
                {
                    // Reverses the setter: Base64 decode, Unprotect for the current user, then
                    // UTF-8 decode. A value saved under another Windows user fails to decrypt, and
                    // the raw Base64 text is returned.
                    return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(password), null, DataProtectionScope.CurrentUser));
                }
                catch (Exception)
                {
                    // A value that does not decrypt, such as a plain password in a file saved
                    // before encryption, is returned as stored.
                    return password;
                }
            }
            // A null value makes Encoding.GetBytes throw, and the previously stored password is
            // kept.
            set { password = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser)); }
        }
        public IMailAuthenticator Authenticator
        {
            get { return authenticator; }
            set { authenticator = value; }
        }
        public string FromAddress
        {
            get { return fromAddress; }
            set { fromAddress = value; }
        }
        public MailOptions Options
        {
            get { return options; }
            set { options = value; }
        }
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }
        public bool IsVerbose
        {
            get { return isVerbose; }
            set { isVerbose = value; }
        }
        public bool UseSsl
        {
            get { return useSsl; }
            set { useSsl = value; }
        }
        public string Host
        {
            get { return host; }
            set { host = value; }
        }
        public string Sender
        {
            get { return sender; }
            set { sender = value; }
        }
        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        public bool VerifyCertificate
        {
            get { return verifyCertificate; }
            set { verifyCertificate = value; }
        }
        public string Recipient
        {
            get { return recipient; }
            set { recipient = value; }
        }
        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }
        public override void Reset()
        {
        }
    }
}
