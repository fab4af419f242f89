/*
 * Settings dialog backed by a per-user registry key. On load it copies each stored value, or a
 * default when absent, into its control; OK writes every control back and closes, and Cancel
 * closes without writing. Either way of closing ends the whole application through the FormClosed
 * handler.
 */
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace SpinCycle
{
	[DesignerGenerated]
	public class Form2 : Form
	{
		private System.ComponentModel.IContainer components;

		private Label LabelDef;

		private NumericUpDown NumDef;

		private Label LabelAPC;

		private NumericUpDown NumAPC;

		private Label LabelHold;

		private NumericUpDown NumHold;

		private CheckBox CheckCycle;

		private Label LabelMsg;

		private TextBox TextMsg;

		private Label LabelFont;

		private TextBox TextFont;

		private Button ButtonOK;

		private Button ButtonCancel;

		private RegistryKey rkey;

		public Form2()
		{
			Load += Form2_Load;
			base.FormClosed += Form2_FormClosed;
			// Opened, or created if absent, under HKEY_CURRENT_USER with write access before the
			// controls exist, so both Load and the OK handler can use it.
			rkey = Registry.CurrentUser.CreateSubKey("Software\\SpinCycle");
			InitializeComponent();
			// Wired after InitializeComponent because the buttons are null until it has run.
			ButtonOK.Click += ButtonOK_Click;
			ButtonCancel.Click += ButtonCancel_Click;
		}

		[DebuggerNonUserCode]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && components != null)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		[DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.LabelDef = new System.Windows.Forms.Label();
			this.NumDef = new System.Windows.Forms.NumericUpDown();
			this.LabelAPC = new System.Windows.Forms.Label();
			this.NumAPC = new System.Windows.Forms.NumericUpDown();
			this.LabelHold = new System.Windows.Forms.Label();
			this.NumHold = new System.Windows.Forms.NumericUpDown();
			this.CheckCycle = new System.Windows.Forms.CheckBox();
			this.LabelMsg = new System.Windows.Forms.Label();
			this.TextMsg = new System.Windows.Forms.TextBox();
			this.LabelFont = new System.Windows.Forms.Label();
			this.TextFont = new System.Windows.Forms.TextBox();
			this.ButtonOK = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			base.SuspendLayout();
			this.LabelDef.Location = new System.Drawing.Point(12, 14);
			this.LabelDef.Size = new System.Drawing.Size(150, 20);
			this.LabelDef.Text = "Detail (6-8)";
			this.NumDef.Location = new System.Drawing.Point(170, 12);
			this.NumDef.Minimum = 6m;
			this.NumDef.Maximum = 8m;
			this.NumDef.TabIndex = 0;
			this.LabelAPC.Location = new System.Drawing.Point(12, 44);
			this.LabelAPC.Size = new System.Drawing.Size(150, 20);
			this.LabelAPC.Text = "Automatic point cull (1-5)";
			this.NumAPC.Location = new System.Drawing.Point(170, 42);
			this.NumAPC.Minimum = 1m;
			this.NumAPC.Maximum = 5m;
			this.NumAPC.TabIndex = 1;
			this.LabelHold.Location = new System.Drawing.Point(12, 74);
			this.LabelHold.Size = new System.Drawing.Size(150, 20);
			this.LabelHold.Text = "Hold time";
			this.NumHold.Location = new System.Drawing.Point(170, 72);
			this.NumHold.Minimum = 0m;
			this.NumHold.Maximum = 1000m;
			this.NumHold.TabIndex = 2;
			this.CheckCycle.Location = new System.Drawing.Point(12, 102);
			this.CheckCycle.Size = new System.Drawing.Size(280, 20);
			this.CheckCycle.Text = "Cycle shapes in turn";
			this.CheckCycle.TabIndex = 3;
			this.LabelMsg.Location = new System.Drawing.Point(12, 134);
			this.LabelMsg.Size = new System.Drawing.Size(150, 20);
			this.LabelMsg.Text = "Message";
			this.TextMsg.Location = new System.Drawing.Point(170, 132);
			this.TextMsg.Size = new System.Drawing.Size(120, 20);
			this.TextMsg.TabIndex = 4;
			this.LabelFont.Location = new System.Drawing.Point(12, 164);
			this.LabelFont.Size = new System.Drawing.Size(150, 20);
			this.LabelFont.Text = "Message font";
			this.TextFont.Location = new System.Drawing.Point(170, 162);
			this.TextFont.Size = new System.Drawing.Size(120, 20);
			this.TextFont.TabIndex = 5;
			this.ButtonOK.Location = new System.Drawing.Point(134, 198);
			this.ButtonOK.Size = new System.Drawing.Size(75, 25);
			this.ButtonOK.Text = "OK";
			this.ButtonOK.TabIndex = 6;
			this.ButtonCancel.Location = new System.Drawing.Point(215, 198);
			this.ButtonCancel.Size = new System.Drawing.Size(75, 25);
			this.ButtonCancel.Text = "Cancel";
			this.ButtonCancel.TabIndex = 7;
			base.AcceptButton = this.ButtonOK;
			base.CancelButton = this.ButtonCancel;
			base.ClientSize = new System.Drawing.Size(304, 236);
			base.Controls.Add(this.LabelDef);
			base.Controls.Add(this.NumDef);
			base.Controls.Add(this.LabelAPC);
			base.Controls.Add(this.NumAPC);
			base.Controls.Add(this.LabelHold);
			base.Controls.Add(this.NumHold);
			base.Controls.Add(this.CheckCycle);
			base.Controls.Add(this.LabelMsg);
			base.Controls.Add(this.TextMsg);
			base.Controls.Add(this.LabelFont);
			base.Controls.Add(this.TextFont);
			base.Controls.Add(this.ButtonOK);
			base.Controls.Add(this.ButtonCancel);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			this.Name = "Form2";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "SpinCycle Settings";
			base.TopMost = true;
			base.ResumeLayout(false);
		}

		private void Form2_Load(object sender, EventArgs e)
		{
			// Stored values must fall inside each control's Minimum..Maximum, here 6 to 8, since
			// NumericUpDown refuses values outside that range.
			NumDef.Value = Conversions.ToDecimal(rkey.GetValue("Def", 7));
			NumAPC.Value = Conversions.ToDecimal(rkey.GetValue("APC", 2));
			NumHold.Value = Conversions.ToDecimal(rkey.GetValue("hold", 4));
			CheckCycle.Checked = Conversions.ToBoolean(rkey.GetValue("cycle", false));
			TextMsg.Text = Conversions.ToString(rkey.GetValue("msg", "ü"));
			TextFont.Text = Conversions.ToString(rkey.GetValue("font", "Webdings"));
		}

		private void ButtonOK_Click(object sender, EventArgs e)
		{
			rkey.SetValue("Def", Conversions.ToInteger(NumDef.Value));
			rkey.SetValue("APC", Conversions.ToInteger(NumAPC.Value));
			rkey.SetValue("hold", Conversions.ToInteger(NumHold.Value));
			// A bool is saved as the text True or False, which ToBoolean reads back on load.
			rkey.SetValue("cycle", CheckCycle.Checked);
			rkey.SetValue("msg", TextMsg.Text);
			rkey.SetValue("font", TextFont.Text);
			Close();
		}

		private void ButtonCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void Form2_FormClosed(object sender, FormClosedEventArgs e)
		{
			ProjectData.EndApp();
		}
	}
}
