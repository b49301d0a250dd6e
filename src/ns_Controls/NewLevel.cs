/*
 * Dialog that reads a width and height from two text boxes and asks the owning WinForm to build a
 * new height map of that size. Button_OK_Click parses and range-checks both values, shows a
 * message and keeps the dialog open on bad input, then calls CreateNewHeightMap, VertexDeclaration
 * and IndiciesDeclaration on winFormref in that order before closing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DirectX_Tutorial;

namespace ns_Controls
{
	/// <summary>
	/// Summary description for NewLevel.
	/// </summary>
	public class NewLevel : System.Windows.Forms.Form
	{
		/// <summary>
		/// Window whose height map is replaced; assigned only by the constructor that takes it.
		/// </summary>
		private DirectX_Tutorial.WinForm winFormref;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TextBox TextBox_Width;
		private System.Windows.Forms.TextBox TextBox_Height;
		private System.Windows.Forms.Label Label_Width;
		private System.Windows.Forms.Label Label_Height;
		private System.Windows.Forms.Button Button_Cancel;
		private System.Windows.Forms.Button Button_OK;

		public NewLevel()
		{
			InitializeComponent();
		}

		public NewLevel(DirectX_Tutorial.WinForm wfref)
		{
			InitializeComponent();
			winFormref = wfref;
		}

		private void Button_OK_Click(object sender, System.EventArgs e)
		{	
			string width = TextBox_Width.Text;
			int lwidth;
			// Text that does not parse as an int becomes -1, so the range check below rejects it.
			if(!int.TryParse(width, out lwidth))
				lwidth = -1;
			
			string height = TextBox_Height.Text;
			int lheight;
			if(!int.TryParse(height, out lheight))
				lheight = -1;

			// Accepts 1 through 1024 inclusive; for example 0, -1 or 1025 show the message and
			// return without closing.
			if((lwidth <= 0) || (lwidth > 1024))
			{
				MessageBox.Show(this, "Please enter a width greater than 0 and below 1024", "Caption", MessageBoxButtons.OK);
				return;
			}

			if((lheight <= 0) || (lheight > 1024))
			{
				MessageBox.Show(this, "Please enter a height greater than 0 and below 1024", "Caption", MessageBoxButtons.OK);
				return;
			}

			winFormref.CreateNewHeightMap(lwidth, lheight);
			winFormref.VertexDeclaration();	// added so that window will update itself when making new heightmap
			winFormref.IndiciesDeclaration();	// added

			Close();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			TextBox_Width = new TextBox();
			TextBox_Height = new TextBox();
			Label_Width = new Label();
			Label_Height = new Label();
			Button_Cancel = new Button();
			Button_OK = new Button();
			SuspendLayout();
			// 
			// TextBox_Width
			// 
			TextBox_Width.Location = new System.Drawing.Point(128, 28);
			TextBox_Width.MaxLength = 4;
			TextBox_Width.Name = "TextBox_Width";
			TextBox_Width.Size = new System.Drawing.Size(100, 20);
			TextBox_Width.TabIndex = 0;
			TextBox_Width.WordWrap = false;
			// 
			// TextBox_Height
			// 
			TextBox_Height.Location = new System.Drawing.Point(128, 67);
			TextBox_Height.Name = "TextBox_Height";
			TextBox_Height.Size = new System.Drawing.Size(100, 20);
			TextBox_Height.TabIndex = 1;
			// 
			// Label_Width
			// 
			Label_Width.AutoSize = true;
			Label_Width.Location = new System.Drawing.Point(87, 31);
			Label_Width.Name = "Label_Width";
			Label_Width.Size = new System.Drawing.Size(35, 13);
			Label_Width.TabIndex = 2;
			Label_Width.Text = "Width";
			// 
			// Label_Height
			// 
			Label_Height.AutoSize = true;
			Label_Height.Location = new System.Drawing.Point(84, 74);
			Label_Height.Name = "Label_Height";
			Label_Height.Size = new System.Drawing.Size(38, 13);
			Label_Height.TabIndex = 3;
			Label_Height.Text = "Height";
			// 
			// Button_Cancel
			// 
			Button_Cancel.Location = new System.Drawing.Point(27, 105);
			Button_Cancel.Name = "Button_Cancel";
			Button_Cancel.Size = new System.Drawing.Size(63, 22);
			Button_Cancel.TabIndex = 4;
			Button_Cancel.Text = "Cancel";
			Button_Cancel.UseVisualStyleBackColor = true;
			// 
			// Button_OK
			// 
			Button_OK.Location = new System.Drawing.Point(199, 107);
			Button_OK.Name = "Button_OK";
			Button_OK.Size = new System.Drawing.Size(58, 19);
			Button_OK.TabIndex = 5;
			Button_OK.Text = "OK";
			Button_OK.UseVisualStyleBackColor = true;
			Button_OK.Click += new EventHandler(Button_OK_Click);
			// 
			// NewLevel
			//
			AcceptButton = Button_OK;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			AutoValidate = AutoValidate.Disable;
			CancelButton = Button_Cancel;
			CausesValidation = false;
			ClientSize = new System.Drawing.Size(287, 143);
			Controls.Add(Button_OK);
			Controls.Add(Button_Cancel);
			Controls.Add(Label_Height);
			Controls.Add(Label_Width);
			Controls.Add(TextBox_Height);
			Controls.Add(TextBox_Width);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "NewLevel";
			Text = "New Level";
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}
