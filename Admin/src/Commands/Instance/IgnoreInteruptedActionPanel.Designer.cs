namespace RaldaRix.Admin.Commands.Instance
{
    partial class IgnoreInteruptedActionPanel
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            RaldaRix.Core.Ctrls.TwLabel twLabel1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IgnoreInteruptedActionPanel));
            this.listView1 = new System.Windows.Forms.ListView();
            this.Problem = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.logLabel = new System.Windows.Forms.LinkLabel();
            twLabel1 = new RaldaRix.Core.Ctrls.TwLabel();
            this.SuspendLayout();
            // 
            // twLabel1
            // 
            twLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            twLabel1.Location = new System.Drawing.Point(3, 0);
            twLabel1.Name = "twLabel1";
            twLabel1.Size = new System.Drawing.Size(487, 61);
            twLabel1.TabIndex = 5;
            twLabel1.Text = "Achtung!\r\nNutzen Sie diese Funktion nur, wenn Sie sicher sind, dass die Unterbrechung vor einer Datenmanipulation erfolgt ist. \r\nPrüfen Sie dazu in der Logdatei, wann die Unterbrechung erfolgte.\r\n";
            // 
            // listView1
            // 
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Problem});
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.Location = new System.Drawing.Point(3, 89);
            this.listView1.Name = "listView1";
            this.listView1.ShowItemToolTips = true;
            this.listView1.Size = new System.Drawing.Size(487, 169);
            this.listView1.SmallImageList = this.imageList1;
            this.listView1.TabIndex = 6;
            this.listView1.TileSize = new System.Drawing.Size(194, 30);
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // Problem
            // 
            this.Problem.Text = "Die Unterbrechung hat folgende Ursachen";
            this.Problem.Width = 458;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "data_forbidden.png");
            // 
            // logLabel
            // 
            this.logLabel.AutoSize = true;
            this.logLabel.Location = new System.Drawing.Point(3, 61);
            this.logLabel.Name = "logLabel";
            this.logLabel.Size = new System.Drawing.Size(91, 13);
            this.logLabel.TabIndex = 7;
            this.logLabel.TabStop = true;
            this.logLabel.Text = "Anzeige des Logs";
            this.logLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.logLabel_LinkClicked);
            // 
            // IgnoreInteruptedActionPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.logLabel);
            this.Controls.Add(this.listView1);
            this.Controls.Add(twLabel1);
            this.Name = "IgnoreInteruptedActionPanel";
            this.SubTitle = "Diese Funktion setzt das Kennzeichen für eine fehlerhafte Operation zurück.";
            this.Title = "Unterbrechung ignorieren";
            this.Load += new System.EventHandler(this.IgnoreInteruptedActionPanel_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader Problem;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.LinkLabel logLabel;
    }
}
