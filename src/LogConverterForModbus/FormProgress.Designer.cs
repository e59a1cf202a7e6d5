namespace LogConverterForModbus
{
    partial class FormProgress
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.progressBarProgress = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // progressBarProgress
            // 
            this.progressBarProgress.Location = new System.Drawing.Point(13, 44);
            this.progressBarProgress.MarqueeAnimationSpeed = 50;
            this.progressBarProgress.Name = "progressBarProgress";
            this.progressBarProgress.Size = new System.Drawing.Size(259, 23);
            this.progressBarProgress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBarProgress.TabIndex = 0;
            // 
            // FormProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 107);
            this.Controls.Add(this.progressBarProgress);
            this.Name = "FormProgress";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "データ処理中...";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ProgressBar progressBarProgress;
    }
}
