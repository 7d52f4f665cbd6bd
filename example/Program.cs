using System;
using System.Windows.Forms;
using AppSettings;

namespace AppSettingsExample
{
    internal static class Program
    {
        // Edits a MailSettings kept in mail.dat beside the program, with the window where it was left.
        [STAThread]
        private static void Main()
        {
            object obj = new MailSettings();
            bool loaded = FileStorage.Load("mail.dat", ref obj);
            MailSettings settings = (MailSettings)obj;

            Form form = new Form();
            form.Text = "Mail settings";
            form.StartPosition = FormStartPosition.Manual;
            PropertyGrid grid = new PropertyGrid();
            grid.Dock = DockStyle.Fill;
            grid.SelectedObject = settings;
            form.Controls.Add(grid);
            // A first run has no stored layout, so the form keeps its default bounds.
            if (loaded)
            {
                form.Load += delegate { settings.RestoreLayout(form); };
            }
            form.FormClosing += delegate
            {
                settings.SaveLayout(form);
                FileStorage.Save("mail.dat", settings);
            };
            Application.Run(form);
        }
    }
}
