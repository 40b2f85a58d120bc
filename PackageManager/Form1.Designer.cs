using System;
using System.Windows.Forms;

namespace PackageManager
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnTestMessage = new System.Windows.Forms.Button();
            this.textDisplay = new System.Windows.Forms.TextBox();
            this.btnProcessInbox = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnTestMessage
            // 
            this.btnTestMessage.Location = new System.Drawing.Point(327, 10);
            this.btnTestMessage.Name = "btnTestMessage";
            this.btnTestMessage.Size = new System.Drawing.Size(77, 37);
            this.btnTestMessage.TabIndex = 0;
            this.btnTestMessage.Text = "Test Message";
            this.btnTestMessage.UseVisualStyleBackColor = true;
            this.btnTestMessage.Click += new System.EventHandler(this.btnTestMessage_Click);
            // 
            // textDisplay
            // 
            this.textDisplay.Location = new System.Drawing.Point(5, 6);
            this.textDisplay.Multiline = true;
            this.textDisplay.Name = "textDisplay";
            this.textDisplay.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textDisplay.Size = new System.Drawing.Size(316, 169);
            this.textDisplay.TabIndex = 1;
            // 
            // btnProcessInbox
            // 
            this.btnProcessInbox.Location = new System.Drawing.Point(328, 53);
            this.btnProcessInbox.Name = "btnProcessInbox";
            this.btnProcessInbox.Size = new System.Drawing.Size(76, 38);
            this.btnProcessInbox.TabIndex = 2;
            this.btnProcessInbox.Text = "Process Inbox";
            this.btnProcessInbox.UseVisualStyleBackColor = true;
            this.btnProcessInbox.Click += new System.EventHandler(this.btnProcessInbox_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(409, 177);
            this.Controls.Add(this.btnProcessInbox);
            this.Controls.Add(this.textDisplay);
            this.Controls.Add(this.btnTestMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PackageManager";
            this.Load += new System.EventHandler(this.PackageManager_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Button btnTestMessage;
        private TextBox textDisplay;
        private Button btnProcessInbox;
    }
}
