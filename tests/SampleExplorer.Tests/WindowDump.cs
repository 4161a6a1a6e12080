using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;

namespace SampleExplorer.Tests
{
    /// <summary>
    /// The child process that the tests start, since SampleLoader reads the process's own command
    /// line: it opens the real main window, selects each line in turn, prints what it shows and
    /// clicks its enabled Run buttons; a message box that a click opens is printed and closed.
    /// </summary>
    public static class WindowDump
    {
        public static int Main(string[] args)
        {
            MainRibbonForm form = new MainRibbonForm();
            DataTable table = (DataTable)typeof(MainRibbonForm).GetField("_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            List<Control> controls = new List<Control>();
            Collect(form, controls);
            Console.WriteLine("title: " + form.Text);
            // A button is clicked only on a window that is shown.
            form.Show();
            Timer closer = new Timer();
            closer.Interval = 100;
            closer.Tick += new EventHandler(CloseDialogs);
            closer.Start();
            ListBox list = null;
            foreach (Control control in controls)
            {
                if (control is Label) Console.WriteLine("product: " + control.Text);
                if (control is ListBox) list = (ListBox)control;
            }
            for (int i = 0; i < list.Items.Count; i++)
            {
                list.SelectedIndex = i;
                // ListLine is internal to the program, so its row indexes are read by reflection.
                object line = list.SelectedItem;
                int csrow = (int)line.GetType().GetField("csrow").GetValue(line);
                int vbrow = (int)line.GetType().GetField("vbrow").GetValue(line);
                string shown = "line: " + line;
                foreach (Control control in controls)
                {
                    if (control is Button) shown += " | " + control.Text + " " + control.Enabled;
                }
                if (csrow >= 0 || vbrow >= 0)
                {
                    DataRow row = table.Rows[csrow >= 0 ? csrow : vbrow];
                    shown += " | " + FileName(row["CSProjFile"]) + " | " + FileName(row["VBProjFile"]);
                }
                Console.WriteLine(shown);
                foreach (Control control in controls)
                {
                    if (control is TextBox) Console.WriteLine("readme: " + control.Text.Replace("\n", "\\n"));
                }
                foreach (Control control in controls)
                {
                    if (control is Button && control.Enabled) ((Button)control).PerformClick();
                }
            }
            return 0;
        }

        private static void CloseDialogs(object sender, EventArgs e)
        {
            List<Form> dialogs = new List<Form>();
            foreach (Form open in Application.OpenForms)
            {
                if (open.Modal) dialogs.Add(open);
            }
            foreach (Form dialog in dialogs)
            {
                // Mono's message box draws its text from a field of its own, not from a control.
                foreach (FieldInfo field in dialog.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    string text = field.GetValue(dialog) as string;
                    if (!String.IsNullOrEmpty(text)) Console.WriteLine("dialog: " + text);
                }
                dialog.Close();
            }
        }

        private static string FileName(object path)
        {
            string ret_str = path as string;
            return ret_str.Substring(ret_str.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
        }

        private static void Collect(Control parent, List<Control> found)
        {
            foreach (Control control in parent.Controls)
            {
                found.Add(control);
                Collect(control, found);
            }
        }
    }
}
