/*
 * Shows the samples that SampleLoader writes into a DataTable. The constructor defines the table's
 * columns, creates the loader with the form and the table, lays out the controls, then adds one
 * ListLine per row in Name order. Each ListLine keeps row indexes into the table: selecting a line
 * shows that row's readme and screenshot and enables a Run button for each language the line has.
 * Each button hands its row's project file to the loader's Launch. The columns must exist before
 * the loader is created, and the list is filled only after the loader has run.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace SampleExplorer
{
    /// <summary>
    /// The main window: the samples that SampleLoader finds, the selected one's readme and
    /// screenshot, and the buttons that open it in the IDE.
    /// </summary>
    public class MainRibbonForm : Form
    {
        #region Fields
        /// <summary>
        /// ListLine stores row positions in this table, so the rows must keep their order once the
        /// list is built.
        /// </summary>
        private readonly DataTable _table = new DataTable("Samples");
        private readonly SampleLoader _loader;
        private readonly ListBox _sampleList = new ListBox();
        private readonly TextBox _readme = new TextBox();
        private readonly PictureBox _screenshot = new PictureBox();
        private readonly Button _runCS = new Button();
        private readonly Button _runVB = new Button();
        #endregion

        public MainRibbonForm()
        {
            // The columns follow the order in which SampleLoader.LoadSampleInTable writes a row.
            _table.Columns.Add("Name", typeof(string));
            _table.Columns.Add("Language", typeof(string));
            _table.Columns.Add("HasScreenshot", typeof(string));
            // Both flags are cast straight to bool when the list is filled, so every row needs a
            // value in each; a DBNull there throws InvalidCastException.
            _table.Columns.Add("VB", typeof(bool));
            _table.Columns.Add("CS", typeof(bool));
            _table.Columns.Add("Readme", typeof(string));
            _table.Columns.Add("Screenshot", typeof(Image));
            _table.Columns.Add("VBProjFile", typeof(string));
            _table.Columns.Add("CSProjFile", typeof(string));

            // The loader scans the folders on the command line and sets the window's Text.
            _loader = new SampleLoader(this, _table);

            Label title = new Label();
            // The label's text comes from the loader, so it can be set only once the loader
            // exists; the window's own Text is set by the loader itself.
            title.Text = _loader.Title;
            title.Font = new Font(Font.FontFamily, 14F, FontStyle.Bold);
            title.AutoSize = true;

            _sampleList.Dock = DockStyle.Fill;
            // Off so that the docked list fills its whole cell instead of shrinking to a whole
            // number of items.
            _sampleList.IntegralHeight = false;
            _sampleList.SelectedIndexChanged += new EventHandler(_sampleList_SelectedIndexChanged);
            _readme.Dock = DockStyle.Fill;
            _readme.Multiline = true;
            _readme.ReadOnly = true;
            _readme.ScrollBars = ScrollBars.Vertical;
            _screenshot.Dock = DockStyle.Fill;
            _screenshot.SizeMode = PictureBoxSizeMode.Zoom;
            _runCS.Text = "Run C#";
            _runCS.Enabled = false;
            _runCS.Click += new EventHandler(_runCS_Click);
            _runVB.Text = "Run VB";
            _runVB.Enabled = false;
            _runVB.Click += new EventHandler(_runVB_Click);

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.AutoSize = true;
            buttons.Controls.Add(_runCS);
            buttons.Controls.Add(_runVB);

            // Two columns of 35% and 65%. Row 0 holds the title across both columns. Rows 1 and 2
            // split the rest 50/50 between the readme and the screenshot on the right, while the
            // list spans both rows on the left. Row 3 holds the buttons across both columns.
            SampleLoader.C1TableLayoutPanel panel = new SampleLoader.C1TableLayoutPanel();
            panel.Dock = DockStyle.Fill;
            panel.ColumnCount = 2;
            panel.RowCount = 4;
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35F));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 65F));
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(title, 0, 0);
            panel.SetColumnSpan(title, 2);
            panel.Controls.Add(_sampleList, 0, 1);
            panel.SetRowSpan(_sampleList, 2);
            panel.Controls.Add(_readme, 1, 1);
            panel.Controls.Add(_screenshot, 1, 2);
            panel.Controls.Add(buttons, 0, 3);
            panel.SetColumnSpan(buttons, 2);
            Controls.Add(panel);
            ClientSize = new Size(900, 600);

            // Lines are listed by title; each keeps the index of its row in the table.
            foreach (DataRow row in _table.Select("", "Name"))
            {
                SampleLoader.ListLine line = new SampleLoader.ListLine(row["Name"] as string);
                int rowIndex = _table.Rows.IndexOf(row);
                if ((bool)row["CS"]) line.csrow = rowIndex;
                if ((bool)row["VB"]) line.vbrow = rowIndex;
                _sampleList.Items.Add(line);
            }
        }

        /// <summary>
        /// Also runs when the selection is cleared; SelectedItem is then null, so the readme and
        /// picture are emptied and both buttons disabled.
        /// </summary>
        private void _sampleList_SelectedIndexChanged(object sender, EventArgs e)
        {
            SampleLoader.ListLine line = _sampleList.SelectedItem as SampleLoader.ListLine;
            DataRow row = null;
            // A .sln sample with no .cs or .vb file in its folder has no row in either language.
            if (line != null && (line.csrow >= 0 || line.vbrow >= 0))
            {
                row = _table.Rows[line.csrow >= 0 ? line.csrow : line.vbrow];
            }
            _readme.Text = (row != null) ? row["Readme"] as string : "";
            _screenshot.Image = (row != null) ? row["Screenshot"] as Image : null;
            _runCS.Enabled = line != null && line.csrow >= 0;
            _runVB.Enabled = line != null && line.vbrow >= 0;
        }

        private void _runCS_Click(object sender, EventArgs e)
        {
            // A hard cast is enough: this button is enabled only while the selected line has a C#
            // row (csrow >= 0).
            SampleLoader.ListLine line = (SampleLoader.ListLine)_sampleList.SelectedItem;
            _loader.Launch(_table.Rows[line.csrow]["CSProjFile"] as string, SampleLoader.Lang.CS);
        }

        private void _runVB_Click(object sender, EventArgs e)
        {
            SampleLoader.ListLine line = (SampleLoader.ListLine)_sampleList.SelectedItem;
            _loader.Launch(_table.Rows[line.vbrow]["VBProjFile"] as string, SampleLoader.Lang.VB);
        }
    }
}
