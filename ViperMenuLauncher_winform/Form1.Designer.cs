namespace ViperMenuLauncher_winform
{
    partial class Form1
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
            this.components = new System.ComponentModel.Container();
            this.calMsgTimer = new System.Windows.Forms.Timer(this.components);
            this.initializingLabel = new System.Windows.Forms.Label();
            this.calPromptLabel = new System.Windows.Forms.Label();
            this.CountDownLabel = new System.Windows.Forms.Label();
            this.LoadDesktopBtn = new System.Windows.Forms.Button();
            this.DisplayProgListBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // calMsgTimer
            // 
            this.calMsgTimer.Tick += new System.EventHandler(this.calMsgTimer_Tick);
            // 
            // initializingLabel
            // 
            this.initializingLabel.AutoSize = true;
            this.initializingLabel.Location = new System.Drawing.Point(111, 35);
            this.initializingLabel.Name = "initializingLabel";
            this.initializingLabel.Size = new System.Drawing.Size(191, 22);
            this.initializingLabel.TabIndex = 0;
            this.initializingLabel.Text = "Initializing Viper .........";
            // 
            // calPromptLabel
            // 
            this.calPromptLabel.AutoSize = true;
            this.calPromptLabel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.calPromptLabel.Location = new System.Drawing.Point(32, 105);
            this.calPromptLabel.Name = "calPromptLabel";
            this.calPromptLabel.Size = new System.Drawing.Size(348, 19);
            this.calPromptLabel.TabIndex = 0;
            this.calPromptLabel.Text = "Press PWR button to Calibrate touch screen.";
            // 
            // CountDownLabel
            // 
            this.CountDownLabel.AutoSize = true;
            this.CountDownLabel.Location = new System.Drawing.Point(206, 155);
            this.CountDownLabel.Name = "CountDownLabel";
            this.CountDownLabel.Size = new System.Drawing.Size(0, 22);
            this.CountDownLabel.TabIndex = 0;
            this.CountDownLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LoadDesktopBtn
            // 
            this.LoadDesktopBtn.Location = new System.Drawing.Point(73, 209);
            this.LoadDesktopBtn.Name = "LoadDesktopBtn";
            this.LoadDesktopBtn.Size = new System.Drawing.Size(267, 42);
            this.LoadDesktopBtn.TabIndex = 1;
            this.LoadDesktopBtn.Text = "Load XP Desktop";
            this.LoadDesktopBtn.UseVisualStyleBackColor = true;
            this.LoadDesktopBtn.Click += new System.EventHandler(this.LoadDesktopBtn_Click);
            // 
            // DisplayProgListBtn
            // 
            this.DisplayProgListBtn.Location = new System.Drawing.Point(73, 257);
            this.DisplayProgListBtn.Name = "DisplayProgListBtn";
            this.DisplayProgListBtn.Size = new System.Drawing.Size(267, 42);
            this.DisplayProgListBtn.TabIndex = 2;
            this.DisplayProgListBtn.Text = "Display Program List";
            this.DisplayProgListBtn.UseVisualStyleBackColor = true;
            this.DisplayProgListBtn.Click += new System.EventHandler(this.DisplayProgListBtn_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 22F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(413, 336);
            this.Controls.Add(this.DisplayProgListBtn);
            this.Controls.Add(this.LoadDesktopBtn);
            this.Controls.Add(this.CountDownLabel);
            this.Controls.Add(this.calPromptLabel);
            this.Controls.Add(this.initializingLabel);
            this.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Viper Launcher";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Timer calMsgTimer;
        private System.Windows.Forms.Label initializingLabel;
        private System.Windows.Forms.Label calPromptLabel;
        private System.Windows.Forms.Label CountDownLabel;
        private System.Windows.Forms.Button LoadDesktopBtn;
        private System.Windows.Forms.Button DisplayProgListBtn;
    }
}
