namespace onlineactivator
{
    partial class activator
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
            this.lblLicenseNo = new System.Windows.Forms.Label();
            this.tbLicenseNo = new System.Windows.Forms.TextBox();
            this.btnActivate = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.bgWorker = new System.ComponentModel.BackgroundWorker();
            this.pgbConnect = new System.Windows.Forms.ProgressBar();
            this.lblConnect = new System.Windows.Forms.Label();
            this.cbProducts = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblLicenseNo
            // 
            this.lblLicenseNo.AutoSize = true;
            this.lblLicenseNo.Location = new System.Drawing.Point(27, 48);
            this.lblLicenseNo.Name = "lblLicenseNo";
            this.lblLicenseNo.Size = new System.Drawing.Size(87, 13);
            this.lblLicenseNo.TabIndex = 0;
            this.lblLicenseNo.Text = "License Number:";
            // 
            // tbLicenseNo
            // 
            this.tbLicenseNo.Location = new System.Drawing.Point(120, 45);
            this.tbLicenseNo.Name = "tbLicenseNo";
            this.tbLicenseNo.Size = new System.Drawing.Size(314, 20);
            this.tbLicenseNo.TabIndex = 1;
            // 
            // btnActivate
            // 
            this.btnActivate.Location = new System.Drawing.Point(120, 89);
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.Size = new System.Drawing.Size(75, 23);
            this.btnActivate.TabIndex = 2;
            this.btnActivate.Text = "Activate";
            this.btnActivate.UseVisualStyleBackColor = true;
            this.btnActivate.Click += new System.EventHandler(this.btnActivate_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(117, 148);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(35, 13);
            this.lblStatus.TabIndex = 3;
            this.lblStatus.Text = "status";
            this.lblStatus.Visible = false;
            // 
            // bgWorker
            // 
            this.bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_DoWork);
            this.bgWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgWorker_ProgressChanged);
            this.bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
            // 
            // pgbConnect
            // 
            this.pgbConnect.BackColor = System.Drawing.Color.White;
            this.pgbConnect.ForeColor = System.Drawing.Color.Blue;
            this.pgbConnect.Location = new System.Drawing.Point(294, 95);
            this.pgbConnect.Name = "pgbConnect";
            this.pgbConnect.Size = new System.Drawing.Size(123, 10);
            this.pgbConnect.Step = 2;
            this.pgbConnect.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.pgbConnect.TabIndex = 4;
            this.pgbConnect.Visible = false;
            // 
            // lblConnect
            // 
            this.lblConnect.AutoSize = true;
            this.lblConnect.Location = new System.Drawing.Point(228, 94);
            this.lblConnect.Name = "lblConnect";
            this.lblConnect.Size = new System.Drawing.Size(62, 13);
            this.lblConnect.TabIndex = 5;
            this.lblConnect.Text = "Validating...";
            this.lblConnect.Visible = false;
            // 
            // cbProducts
            // 
            this.cbProducts.FormattingEnabled = true;
            this.cbProducts.Location = new System.Drawing.Point(120, 12);
            this.cbProducts.Name = "cbProducts";
            this.cbProducts.Size = new System.Drawing.Size(150, 21);
            this.cbProducts.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Product:";
            // 
            // activator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(500, 240);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbProducts);
            this.Controls.Add(this.lblConnect);
            this.Controls.Add(this.pgbConnect);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnActivate);
            this.Controls.Add(this.tbLicenseNo);
            this.Controls.Add(this.lblLicenseNo);
            this.Name = "activator";
            this.Load += new System.EventHandler(this.Activator_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblLicenseNo;
        private System.Windows.Forms.TextBox tbLicenseNo;
        private System.Windows.Forms.Button btnActivate;
        private System.Windows.Forms.Label lblStatus;
        private System.ComponentModel.BackgroundWorker bgWorker;
        private System.Windows.Forms.ProgressBar pgbConnect;
        private System.Windows.Forms.Label lblConnect;
        private System.Windows.Forms.ComboBox cbProducts;
        private System.Windows.Forms.Label label1;
    }
}
