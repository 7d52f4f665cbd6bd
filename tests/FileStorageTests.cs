/*
 * Tests that FileStorage writes into AppPaths.StorageFolder, that Load returns the last save or,
 * on failure, false with the caller's object untouched, and that WindowLayout and MailSettings
 * come back from a file intact. The files stay in the program folder after each test, and later
 * saves to the same name overwrite them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AppSettings;
using Xunit;

namespace AppSettings.Tests
{
    public class FileStorageTests
    {
        // Another assembly's WindowLayout: the binder must refuse it, although the cast would pass.
        [Serializable]
        public class ForeignLayout : WindowLayout
        {
        }

        [Fact]
        public void SaveWritesIntoTheAppFolderAndLoadGivesBackTheLatestSave()
        {
            // Two saves to one name, then one load: getting "second" back shows Save replaces the
            // file rather than keeping the first.
            MailSettings first = new MailSettings();
            first.Subject = "first";
            Assert.True(FileStorage.Save("save.dat", first));
            Assert.True(File.Exists(Path.Combine(AppPaths.StorageFolder(), "save.dat")));

            MailSettings second = new MailSettings();
            second.Subject = "second";
            Assert.True(FileStorage.Save("save.dat", second));

            // obj starts as null, so a successful Load must build its result from the file, not
            // from the object passed in.
            object obj = null;
            Assert.True(FileStorage.Load("save.dat", ref obj));
            Assert.Equal("second", ((MailSettings)obj).Subject);
        }

        [Fact]
        public void SaveToAFolderThatDoesNotExistReturnsFalse()
        {
            // The name is joined to the storage folder, where this subfolder does not exist; Save
            // must report false rather than throw.
            Assert.False(FileStorage.Save(@"no-such-folder\save.dat", new MailSettings()));
        }

        // Every kind of failed load leaves the caller's object in obj.
        [Theory]
        [InlineData("missing.dat", null)]
        [InlineData("foreign.dat", typeof(ForeignLayout))]
        [InlineData("options.dat", typeof(MailOptions))]
        public void FailedLoadLeavesObjAsItWas(string name, Type stored)
        {
            // The missing.dat case writes nothing, so it holds only while no such file is left in
            // the program folder. The other cases do write a file, so their false result comes
            // from what the file holds.
            if (stored != null)
            {
                Assert.True(FileStorage.Save(name, Activator.CreateInstance(stored)));
            }
            object defaults = new MailSettings();
            object obj = defaults;
            Assert.False(FileStorage.Load(name, ref obj));
            // Assert.Same checks identity: Load may not even swap in a fresh MailSettings.
            Assert.Same(defaults, obj);
        }

        [Fact]
        public void LayoutOfAMaximizedFormIsItsNormalBoundsAndRestoresOnAnotherForm()
        {
            WindowLayout layout = new WindowLayout();
            using (Form form = new Form())
            using (Form other = new Form())
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = new Rectangle(40, 50, 300, 200);
                // The bounds are set before maximizing, so they stay the form's normal bounds.
                form.WindowState = FormWindowState.Maximized;
                layout.SaveLayout(form);
                Assert.Equal(FormWindowState.Normal, form.WindowState);

                other.StartPosition = FormStartPosition.Manual;
                // The other form never had those bounds; they can only come from the layout.
                layout.RestoreLayout(other);
                Assert.Equal(new Size(300, 200), other.Size);
                Assert.Equal(new Point(40, 50), other.Location);
            }
        }

        [Fact]
        public void MailSettingsKeepDefaultsAndComeBackEqualAfterSaveAndLoad()
        {
            MailSettings settings = new MailSettings();
            // These four values are the defaults a new MailSettings starts with.
            Assert.Equal("smtp.gmail.com", settings.Host);
            Assert.Equal(465, settings.Port);
            Assert.Equal(64, settings.Timeout);
            Assert.True(settings.VerifyCertificate);

            settings.UserName = "user";
            settings.Password = "secret";
            settings.FromAddress = "from@example.org";
            settings.Options = new MailOptions();
            settings.Timeout = 30;
            settings.IsEnabled = true;
            settings.IsVerbose = true;
            settings.UseSsl = true;
            settings.Host = "mail.example.org";
            settings.Sender = "Sender";
            settings.Port = 587;
            settings.VerifyCertificate = false;
            settings.Recipient = "to@example.org";
            settings.Subject = "Subject";
            using (Form form = new Form())
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = new Rectangle(10, 20, 320, 240);
                settings.SaveLayout(form);
            }

            Assert.True(FileStorage.Save("mail.dat", settings));
            // The password is not in the file as plain text.
            Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(AppPaths.StorageFolder(), "mail.dat")));
            object obj = new MailSettings();
            Assert.True(FileStorage.Load("mail.dat", ref obj));
            MailSettings loaded = (MailSettings)obj;

            // Each public property is compared with Equals. MailOptions has no equality override,
            // so a loaded copy would never equal the saved one and gets only the type check below.
            foreach (PropertyInfo property in typeof(MailSettings).GetProperties())
            {
                if (property.PropertyType != typeof(MailOptions))
                {
                    Assert.Equal(property.GetValue(settings), property.GetValue(loaded));
                }
            }
            Assert.IsType<MailOptions>(loaded.Options);
            using (Form form = new Form())
            {
                form.StartPosition = FormStartPosition.Manual;
                loaded.RestoreLayout(form);
                // Bounds set before saving come back through the file onto a new form.
                Assert.Equal(new Rectangle(10, 20, 320, 240), form.Bounds);
            }
        }
    }
}
