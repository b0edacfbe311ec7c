/*
 * Shows a borderless, centred, topmost splash window with the application's product name, a status
 * caption and a marquee progress bar.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Branelor.Multiwell.GUI
{
    public class SplashForm : Form
    {
        private Label label1;
        private Label productName;
        private ProgressBar progressBar;

        public SplashForm()
        {
            InitializeComponent();

            // Set after InitializeComponent so these values win; the marquee speed of 40 replaces
            // the 50 set there.
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.productName.Text = Application.ProductName;
            this.progressBar.Style = ProgressBarStyle.Marquee;
            this.progressBar.MarqueeAnimationSpeed = 40;
        }

        private void InitializeComponent()
        {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.productName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.progressBar.Location = new System.Drawing.Point(12, 126);
            this.progressBar.MarqueeAnimationSpeed = 50;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(360, 23);
            this.progressBar.TabIndex = 0;
            this.label1.Location = new System.Drawing.Point(12, 100);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(360, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Processing license information ...";
            this.label1.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.productName.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top));
            this.productName.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.productName.Location = new System.Drawing.Point(12, 9);
            this.productName.Name = "productName";
            this.productName.Size = new System.Drawing.Size(360, 71);
            this.productName.TabIndex = 2;
            this.productName.Text = "Product Name";
            this.productName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ClientSize = new System.Drawing.Size(384, 161);
            this.ControlBox = false;
            this.Controls.Add(this.productName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SplashForm";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
