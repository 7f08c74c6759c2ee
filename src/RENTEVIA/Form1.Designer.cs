namespace RENTEVIA
{
    partial class Form1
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
            this.comboBoxPort = new System.Windows.Forms.ComboBox();
            this.buttonPolacz = new System.Windows.Forms.Button();
            this.buttonOdczytCfg = new System.Windows.Forms.Button();
            this.buttonZapisCfg = new System.Windows.Forms.Button();
            this.buttonAdministrator = new System.Windows.Forms.Button();
            this.buttonRaporty = new System.Windows.Forms.Button();
            this.buttonFW = new System.Windows.Forms.Button();
            this.buttonFW2 = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.saveFileDialog2 = new System.Windows.Forms.SaveFileDialog();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBoxPort
            // 
            this.comboBoxPort.Location = new System.Drawing.Point(12, 12);
            this.comboBoxPort.Name = "comboBoxPort";
            this.comboBoxPort.Size = new System.Drawing.Size(200, 24);
            this.comboBoxPort.TabIndex = 0;
            // 
            // buttonPolacz
            // 
            this.buttonPolacz.Location = new System.Drawing.Point(220, 10);
            this.buttonPolacz.Name = "buttonPolacz";
            this.buttonPolacz.Size = new System.Drawing.Size(150, 28);
            this.buttonPolacz.TabIndex = 1;
            this.buttonPolacz.Text = "Połącz";
            this.buttonPolacz.Click += new System.EventHandler(this.buttonPolacz_Click);
            // 
            // buttonOdczytCfg
            // 
            this.buttonOdczytCfg.Location = new System.Drawing.Point(12, 50);
            this.buttonOdczytCfg.Name = "buttonOdczytCfg";
            this.buttonOdczytCfg.Size = new System.Drawing.Size(200, 28);
            this.buttonOdczytCfg.TabIndex = 2;
            this.buttonOdczytCfg.Text = "Odczyt konfiguracji";
            this.buttonOdczytCfg.Click += new System.EventHandler(this.buttonOdczytCfg_Click);
            // 
            // buttonZapisCfg
            // 
            this.buttonZapisCfg.Location = new System.Drawing.Point(12, 84);
            this.buttonZapisCfg.Name = "buttonZapisCfg";
            this.buttonZapisCfg.Size = new System.Drawing.Size(200, 28);
            this.buttonZapisCfg.TabIndex = 3;
            this.buttonZapisCfg.Text = "Zapis konfiguracji";
            this.buttonZapisCfg.Click += new System.EventHandler(this.buttonZapisCfg_Click);
            // 
            // buttonAdministrator
            // 
            this.buttonAdministrator.Location = new System.Drawing.Point(12, 118);
            this.buttonAdministrator.Name = "buttonAdministrator";
            this.buttonAdministrator.Size = new System.Drawing.Size(200, 28);
            this.buttonAdministrator.TabIndex = 4;
            this.buttonAdministrator.Text = "ADMINISTRATOR";
            this.buttonAdministrator.Click += new System.EventHandler(this.buttonZapisCfg_Click);
            // 
            // buttonRaporty
            // 
            this.buttonRaporty.Location = new System.Drawing.Point(12, 152);
            this.buttonRaporty.Name = "buttonRaporty";
            this.buttonRaporty.Size = new System.Drawing.Size(200, 28);
            this.buttonRaporty.TabIndex = 5;
            this.buttonRaporty.Text = "Raporty";
            this.buttonRaporty.Click += new System.EventHandler(this.buttonRaporty_Click);
            // 
            // buttonFW
            // 
            this.buttonFW.Location = new System.Drawing.Point(12, 186);
            this.buttonFW.Name = "buttonFW";
            this.buttonFW.Size = new System.Drawing.Size(200, 28);
            this.buttonFW.TabIndex = 6;
            this.buttonFW.Text = "Wymiana FW";
            this.buttonFW.Click += new System.EventHandler(this.buttonFW_Click);
            // 
            // buttonFW2
            // 
            this.buttonFW2.Location = new System.Drawing.Point(12, 220);
            this.buttonFW2.Name = "buttonFW2";
            this.buttonFW2.Size = new System.Drawing.Size(200, 28);
            this.buttonFW2.TabIndex = 7;
            this.buttonFW2.Text = "Wymiana FW2";
            this.buttonFW2.Click += new System.EventHandler(this.buttonFW_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripProgressBar1,
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 268);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(384, 24);
            this.statusStrip1.TabIndex = 8;
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(150, 18);
            this.toolStripProgressBar1.Step = 1;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(100, 19);
            this.toolStripStatusLabel1.Text = "Niepolączony";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 292);
            this.Controls.Add(this.comboBoxPort);
            this.Controls.Add(this.buttonPolacz);
            this.Controls.Add(this.buttonOdczytCfg);
            this.Controls.Add(this.buttonZapisCfg);
            this.Controls.Add(this.buttonAdministrator);
            this.Controls.Add(this.buttonRaporty);
            this.Controls.Add(this.buttonFW);
            this.Controls.Add(this.buttonFW2);
            this.Controls.Add(this.statusStrip1);
            this.Name = "Form1";
            this.Text = "RENTEVIA";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox comboBoxPort;
        private System.Windows.Forms.Button buttonPolacz;
        private System.Windows.Forms.Button buttonOdczytCfg;
        private System.Windows.Forms.Button buttonZapisCfg;
        private System.Windows.Forms.Button buttonAdministrator;
        private System.Windows.Forms.Button buttonRaporty;
        private System.Windows.Forms.Button buttonFW;
        private System.Windows.Forms.Button buttonFW2;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog2;
    }
}
