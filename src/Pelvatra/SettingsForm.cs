/*
 * Borderless 603 by 360 options window whose three picture boxes either close it or ask the Form1
 * passed to the constructor to run Reparer or ViderCache, handing this form over. Both of those
 * actions are skipped when the parent's GetVersionLocal returns 0. The constructor stores the
 * parent, builds the controls, then attaches hover handlers through InitializeEvent, which needs
 * the controls to exist.
 */
using System;
using System.ComponentModel;
using System.IO.Compression;
using System.Windows.Forms;
using DiscordRPC;
using GarlaRia;

namespace Pelvatra
{
    public class SettingsForm : Form
    {
        private System.Windows.Forms.PictureBox pictureBoxReparer;
        private System.Windows.Forms.PictureBox pictureBoxViderCache;
        private System.Windows.Forms.PictureBox pictureBoxExit;

        /// <summary>
        /// Set once by the constructor and dereferenced on each repair or cache click, so a null
        /// parent only fails at that click.
        /// </summary>
        Form1 PelvatraForm;

        public SettingsForm(Form1 parent)
        {
            this.PelvatraForm = parent;

            InitializeComponent();
            InitializeEvent();
        }

        public void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
            this.pictureBoxExit = new System.Windows.Forms.PictureBox();
            this.pictureBoxReparer = new System.Windows.Forms.PictureBox();
            this.pictureBoxViderCache = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxExit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReparer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxViderCache)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxExit
            // 
            this.pictureBoxExit.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxExit.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxExit.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxExit.Image")));
            this.pictureBoxExit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBoxExit.Location = new System.Drawing.Point(574, 12);
            this.pictureBoxExit.Name = "pictureBoxExit";
            this.pictureBoxExit.Size = new System.Drawing.Size(17, 17);
            this.pictureBoxExit.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxExit.TabIndex = 8;
            this.pictureBoxExit.TabStop = false;
            this.pictureBoxExit.Click += new System.EventHandler(this.pictureBoxExit_Click);
            // 
            // pictureBoxReparer
            // 
            
            this.pictureBoxReparer.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxReparer.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxReparer.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBoxReparer.Location = new System.Drawing.Point(22, 140);
            this.pictureBoxReparer.Name = "pictureBoxReparer";
            this.pictureBoxReparer.Size = new System.Drawing.Size(128, 39);
            this.pictureBoxReparer.TabIndex = 9;
            this.pictureBoxReparer.TabStop = false;
            this.pictureBoxReparer.Click += new System.EventHandler(this.pictureBoxReparer_Click);
            // 
            // pictureBoxViderCache
            // 
            this.pictureBoxViderCache.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxViderCache.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxViderCache.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBoxViderCache.Location = new System.Drawing.Point(22, 287);
            this.pictureBoxViderCache.Name = "pictureBoxViderCache";
            this.pictureBoxViderCache.Size = new System.Drawing.Size(146, 39);
            this.pictureBoxViderCache.TabIndex = 10;
            this.pictureBoxViderCache.TabStop = false;
            this.pictureBoxViderCache.Click += new System.EventHandler(this.pictureBoxViderCache_Click);
            // 
            // SettingsForm
            // 
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(603, 360);
            this.Controls.Add(this.pictureBoxViderCache);
            this.Controls.Add(this.pictureBoxReparer);
            this.Controls.Add(this.pictureBoxExit);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Pelvatra Options";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxExit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReparer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxViderCache)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public void InitializeEvent()
        {

            this.pictureBoxExit.MouseEnter += new System.EventHandler(this.PictureBoxExit_MouseEnter);
            this.pictureBoxExit.MouseLeave += new System.EventHandler(this.PictureBoxExit_MouseLeave);

            this.pictureBoxViderCache.MouseEnter += new System.EventHandler(this.PictureBoxViderCache_MouseEnter);
            this.pictureBoxViderCache.MouseLeave += new System.EventHandler(this.PictureBoxViderCache_MouseLeave);

            this.pictureBoxReparer.MouseEnter += new System.EventHandler(this.PictureBoxReparer_MouseEnter);
            this.pictureBoxReparer.MouseLeave += new System.EventHandler(this.PictureBoxReparer_MouseLeave);
        }

        private void PictureBoxViderCache_MouseLeave(object sender, EventArgs e)
        {
            return;
        }

        private void PictureBoxViderCache_MouseEnter(object sender, EventArgs e)
        {
            return;
        }

        private void PictureBoxReparer_MouseLeave(object sender, EventArgs e)
        {
            return;
        }

        private void PictureBoxReparer_MouseEnter(object sender, EventArgs e)
        {
            return;
        }

        private void PictureBoxExit_MouseLeave(object sender, EventArgs e)
        {
            return;
        }

        private void PictureBoxExit_MouseEnter(object sender, EventArgs e)
        {
            return;
        }



        /// <summary>
        /// Close is used here rather than Dispose, and no DialogResult is set.
        /// </summary>
        private void pictureBoxExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void pictureBoxReparer_Click(object sender, EventArgs e)
        {
            // A local version of 0 makes the click do nothing and show nothing; any other value
            // passes this form to Reparer.
            if (this.PelvatraForm.GetVersionLocal() == 0)
            {
                return;
            }

            this.PelvatraForm.Reparer(this);
        }

        private void pictureBoxViderCache_Click(object sender, EventArgs e)
        {
            // Same check as repair: 0 ends the click before ViderCache is called.
            if (this.PelvatraForm.GetVersionLocal() == 0)
            {
                return;
            }

            this.PelvatraForm.ViderCache(this);
        }
    }
}
