/*
 * Shows a borderless, centred 420 by 160 window filled by the product name in bold 14-point type.
 */
using System.Windows.Forms;

namespace VCC100
{
	/// <summary>
	/// The splash screen shown while the camera starts.
	/// </summary>
	public class Splash : System.Windows.Forms.Form
	{
		private Label productLabel;

		public Splash()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.productLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// productLabel
			// 
			this.productLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.productLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold);
			this.productLabel.Name = "productLabel";
			this.productLabel.TabIndex = 0;
			this.productLabel.Text = "Contoso, Inc. VCC-102 Dual Camera";
			this.productLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Splash
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(420, 160);
			this.Controls.Add(this.productLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Splash";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Contoso, Inc. VCC-102 Dual Camera";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
