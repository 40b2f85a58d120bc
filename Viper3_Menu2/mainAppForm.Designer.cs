namespace Viper3_Menu2
{
    partial class mainAppForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.menuPagesTabCtrl = new System.Windows.Forms.TabControl();
            this.menuPage1 = new System.Windows.Forms.TabPage();
            this.calTouchScreenBtn = new System.Windows.Forms.Button();
            this.menuPage2 = new System.Windows.Forms.TabPage();
            this.calTouchScreenPage2Btn = new System.Windows.Forms.Button();
            this.menuPage3 = new System.Windows.Forms.TabPage();
            this.calTouchScreenPage3Btn = new System.Windows.Forms.Button();
            this.menuPage4 = new System.Windows.Forms.TabPage();
            this.calTouchScreenPage4Btn = new System.Windows.Forms.Button();
            this.AppTitle = new System.Windows.Forms.Label();
            this.touchProgNameLabel = new System.Windows.Forms.Label();
            this.prevPageButton = new System.Windows.Forms.Button();
            this.nextPageButton = new System.Windows.Forms.Button();
            this.logoPictBox = new System.Windows.Forms.PictureBox();
            this.menuPagesTabCtrl.SuspendLayout();
            this.menuPage1.SuspendLayout();
            this.menuPage2.SuspendLayout();
            this.menuPage3.SuspendLayout();
            this.menuPage4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictBox)).BeginInit();
            this.SuspendLayout();
            // 
            // menuPagesTabCtrl
            // 
            this.menuPagesTabCtrl.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.menuPagesTabCtrl.Controls.Add(this.menuPage1);
            this.menuPagesTabCtrl.Controls.Add(this.menuPage2);
            this.menuPagesTabCtrl.Controls.Add(this.menuPage3);
            this.menuPagesTabCtrl.Controls.Add(this.menuPage4);
            this.menuPagesTabCtrl.Location = new System.Drawing.Point(-5, 52);
            this.menuPagesTabCtrl.Margin = new System.Windows.Forms.Padding(0);
            this.menuPagesTabCtrl.Name = "menuPagesTabCtrl";
            this.menuPagesTabCtrl.Padding = new System.Drawing.Point(0, 0);
            this.menuPagesTabCtrl.SelectedIndex = 0;
            this.menuPagesTabCtrl.Size = new System.Drawing.Size(490, 600);
            this.menuPagesTabCtrl.TabIndex = 0;
            // 
            // menuPage1
            // 
            this.menuPage1.BackColor = System.Drawing.Color.White;
            this.menuPage1.Controls.Add(this.calTouchScreenBtn);
            this.menuPage1.Location = new System.Drawing.Point(4, 36);
            this.menuPage1.Margin = new System.Windows.Forms.Padding(0);
            this.menuPage1.Name = "menuPage1";
            this.menuPage1.Size = new System.Drawing.Size(482, 560);
            this.menuPage1.TabIndex = 0;
            this.menuPage1.Text = "menuPage1";
            // 
            // calTouchScreenBtn
            // 
            this.calTouchScreenBtn.BackColor = System.Drawing.Color.White;
            this.calTouchScreenBtn.FlatAppearance.BorderSize = 0;
            this.calTouchScreenBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.calTouchScreenBtn.Image = global::Viper3_Menu2.Properties.Resources.BTN_MEDLONG_UP;
            this.calTouchScreenBtn.Location = new System.Drawing.Point(91, 502);
            this.calTouchScreenBtn.Name = "calTouchScreenBtn";
            this.calTouchScreenBtn.Size = new System.Drawing.Size(301, 45);
            this.calTouchScreenBtn.TabIndex = 7;
            this.calTouchScreenBtn.Text = "Calibrate Screen";
            this.calTouchScreenBtn.UseVisualStyleBackColor = false;
            this.calTouchScreenBtn.Click += new System.EventHandler(this.calTouchScreenBtn_Click);
            this.calTouchScreenBtn.MouseDown += new System.Windows.Forms.MouseEventHandler(this.calTouchScreenBtn_MouseDown);
            this.calTouchScreenBtn.MouseUp += new System.Windows.Forms.MouseEventHandler(this.calTouchScreenBtn_MouseUp);
            // 
            // menuPage2
            // 
            this.menuPage2.BackColor = System.Drawing.Color.White;
            this.menuPage2.Controls.Add(this.calTouchScreenPage2Btn);
            this.menuPage2.Location = new System.Drawing.Point(4, 25);
            this.menuPage2.Margin = new System.Windows.Forms.Padding(0);
            this.menuPage2.Name = "menuPage2";
            this.menuPage2.Size = new System.Drawing.Size(482, 571);
            this.menuPage2.TabIndex = 0;
            this.menuPage2.Text = "menuPage2";
            // 
            // calTouchScreenPage2Btn
            // 
            this.calTouchScreenPage2Btn.BackColor = System.Drawing.Color.White;
            this.calTouchScreenPage2Btn.FlatAppearance.BorderSize = 0;
            this.calTouchScreenPage2Btn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.calTouchScreenPage2Btn.Image = global::Viper3_Menu2.Properties.Resources.BTN_MEDLONG_UP;
            this.calTouchScreenPage2Btn.Location = new System.Drawing.Point(91, 501);
            this.calTouchScreenPage2Btn.Name = "calTouchScreenPage2Btn";
            this.calTouchScreenPage2Btn.Size = new System.Drawing.Size(301, 45);
            this.calTouchScreenPage2Btn.TabIndex = 8;
            this.calTouchScreenPage2Btn.Text = "Calibrate Screen";
            this.calTouchScreenPage2Btn.UseVisualStyleBackColor = false;
            this.calTouchScreenPage2Btn.Click += new System.EventHandler(this.calTouchScreenBtn_Click);
            // 
            // menuPage3
            // 
            this.menuPage3.BackColor = System.Drawing.Color.White;
            this.menuPage3.Controls.Add(this.calTouchScreenPage3Btn);
            this.menuPage3.Location = new System.Drawing.Point(4, 25);
            this.menuPage3.Margin = new System.Windows.Forms.Padding(0);
            this.menuPage3.Name = "menuPage3";
            this.menuPage3.Size = new System.Drawing.Size(482, 571);
            this.menuPage3.TabIndex = 1;
            this.menuPage3.Text = "menuPage3";
            // 
            // calTouchScreenPage3Btn
            // 
            this.calTouchScreenPage3Btn.BackColor = System.Drawing.Color.White;
            this.calTouchScreenPage3Btn.FlatAppearance.BorderSize = 0;
            this.calTouchScreenPage3Btn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.calTouchScreenPage3Btn.Image = global::Viper3_Menu2.Properties.Resources.BTN_MEDLONG_UP;
            this.calTouchScreenPage3Btn.Location = new System.Drawing.Point(91, 501);
            this.calTouchScreenPage3Btn.Name = "calTouchScreenPage3Btn";
            this.calTouchScreenPage3Btn.Size = new System.Drawing.Size(301, 45);
            this.calTouchScreenPage3Btn.TabIndex = 8;
            this.calTouchScreenPage3Btn.Text = "Calibrate Screen";
            this.calTouchScreenPage3Btn.UseVisualStyleBackColor = false;
            this.calTouchScreenPage3Btn.Click += new System.EventHandler(this.calTouchScreenBtn_Click);
            // 
            // menuPage4
            // 
            this.menuPage4.BackColor = System.Drawing.Color.White;
            this.menuPage4.Controls.Add(this.calTouchScreenPage4Btn);
            this.menuPage4.Location = new System.Drawing.Point(4, 25);
            this.menuPage4.Margin = new System.Windows.Forms.Padding(0);
            this.menuPage4.Name = "menuPage4";
            this.menuPage4.Size = new System.Drawing.Size(482, 571);
            this.menuPage4.TabIndex = 2;
            this.menuPage4.Text = "menuPage4";
            // 
            // calTouchScreenPage4Btn
            // 
            this.calTouchScreenPage4Btn.BackColor = System.Drawing.Color.White;
            this.calTouchScreenPage4Btn.FlatAppearance.BorderSize = 0;
            this.calTouchScreenPage4Btn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.calTouchScreenPage4Btn.Image = global::Viper3_Menu2.Properties.Resources.BTN_MEDLONG_UP;
            this.calTouchScreenPage4Btn.Location = new System.Drawing.Point(91, 501);
            this.calTouchScreenPage4Btn.Name = "calTouchScreenPage4Btn";
            this.calTouchScreenPage4Btn.Size = new System.Drawing.Size(301, 45);
            this.calTouchScreenPage4Btn.TabIndex = 8;
            this.calTouchScreenPage4Btn.Text = "Calibrate Screen";
            this.calTouchScreenPage4Btn.UseVisualStyleBackColor = false;
            this.calTouchScreenPage4Btn.Click += new System.EventHandler(this.calTouchScreenBtn_Click);
            // 
            // AppTitle
            // 
            this.AppTitle.AutoSize = true;
            this.AppTitle.BackColor = System.Drawing.Color.White;
            this.AppTitle.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AppTitle.Location = new System.Drawing.Point(92, 90);
            this.AppTitle.Margin = new System.Windows.Forms.Padding(0);
            this.AppTitle.Name = "AppTitle";
            this.AppTitle.Size = new System.Drawing.Size(296, 29);
            this.AppTitle.TabIndex = 2;
            this.AppTitle.Text = "Program Selection Menu";
            // 
            // touchProgNameLabel
            // 
            this.touchProgNameLabel.AutoSize = true;
            this.touchProgNameLabel.Location = new System.Drawing.Point(82, 119);
            this.touchProgNameLabel.Name = "touchProgNameLabel";
            this.touchProgNameLabel.Size = new System.Drawing.Size(312, 24);
            this.touchProgNameLabel.TabIndex = 3;
            this.touchProgNameLabel.Text = "Touch Program Name To Launch";
            // 
            // prevPageButton
            // 
            this.prevPageButton.BackColor = System.Drawing.Color.White;
            this.prevPageButton.FlatAppearance.BorderSize = 0;
            this.prevPageButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.prevPageButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.prevPageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.prevPageButton.Image = global::Viper3_Menu2.Properties.Resources.BTN_SHORT_UP;
            this.prevPageButton.Location = new System.Drawing.Point(11, 593);
            this.prevPageButton.Margin = new System.Windows.Forms.Padding(0);
            this.prevPageButton.Name = "prevPageButton";
            this.prevPageButton.Size = new System.Drawing.Size(76, 36);
            this.prevPageButton.TabIndex = 9;
            this.prevPageButton.Text = "Prev";
            this.prevPageButton.UseVisualStyleBackColor = false;
            this.prevPageButton.Click += new System.EventHandler(this.prevPageButton_Click);
            this.prevPageButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.prevPageButton_MouseDown);
            this.prevPageButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.prevPageButton_MouseUp);
            // 
            // nextPageButton
            // 
            this.nextPageButton.BackColor = System.Drawing.Color.White;
            this.nextPageButton.FlatAppearance.BorderSize = 0;
            this.nextPageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nextPageButton.Image = global::Viper3_Menu2.Properties.Resources.BTN_SHORT_UP;
            this.nextPageButton.Location = new System.Drawing.Point(393, 593);
            this.nextPageButton.Name = "nextPageButton";
            this.nextPageButton.Size = new System.Drawing.Size(76, 36);
            this.nextPageButton.TabIndex = 8;
            this.nextPageButton.Text = "Next";
            this.nextPageButton.UseVisualStyleBackColor = false;
            this.nextPageButton.Click += new System.EventHandler(this.nextPageButton_Click);
            this.nextPageButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.nextPageButton_MouseDown);
            this.nextPageButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.nextPageButton_MouseUp);
            // 
            // logoPictBox
            // 
            this.logoPictBox.Location = new System.Drawing.Point(0, 0);
            this.logoPictBox.Margin = new System.Windows.Forms.Padding(0);
            this.logoPictBox.Name = "logoPictBox";
            this.logoPictBox.Size = new System.Drawing.Size(480, 90);
            this.logoPictBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.logoPictBox.TabIndex = 1;
            this.logoPictBox.TabStop = false;
            // 
            // mainAppForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(480, 640);
            this.Controls.Add(this.prevPageButton);
            this.Controls.Add(this.nextPageButton);
            this.Controls.Add(this.touchProgNameLabel);
            this.Controls.Add(this.AppTitle);
            this.Controls.Add(this.logoPictBox);
            this.Controls.Add(this.menuPagesTabCtrl);
            this.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "mainAppForm";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.mainAppForm_Load);
            this.menuPagesTabCtrl.ResumeLayout(false);
            this.menuPage1.ResumeLayout(false);
            this.menuPage2.ResumeLayout(false);
            this.menuPage3.ResumeLayout(false);
            this.menuPage4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        protected internal System.Windows.Forms.TabControl menuPagesTabCtrl;
        private System.Windows.Forms.TabPage menuPage1;
        private System.Windows.Forms.TabPage menuPage2;
        private System.Windows.Forms.TabPage menuPage3;
        private System.Windows.Forms.TabPage menuPage4;
        private System.Windows.Forms.PictureBox logoPictBox;
        private System.Windows.Forms.Label AppTitle;
        private System.Windows.Forms.Label touchProgNameLabel;
        private System.Windows.Forms.Button calTouchScreenBtn;
        private System.Windows.Forms.Button nextPageButton;
        private System.Windows.Forms.Button prevPageButton;
        private System.Windows.Forms.Button calTouchScreenPage2Btn;
        private System.Windows.Forms.Button calTouchScreenPage3Btn;
        private System.Windows.Forms.Button calTouchScreenPage4Btn;
    }
}
