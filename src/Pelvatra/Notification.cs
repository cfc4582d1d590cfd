/*
 * Shows a borderless 600 by 300 popup with a caller-supplied title and message, in one of two
 * modes picked by IsDialog. In dialog mode the Yes and No labels and the picture boxes behind them
 * are shown; Yes clicks set DialogResult.Yes and No clicks set Cancel. Otherwise only a Close
 * label is shown, on a different background, and it sets Cancel. Every click handler sets
 * DialogResult and then disposes the form, and hover handlers put an image on a picture box on
 * enter and clear it on leave.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.IO.Compression;
using System.Windows.Forms;
using DiscordRPC;

namespace Pelvatra
{
    public class Notification : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBoxExit;
        private System.Windows.Forms.PictureBox pictureBoxYes;
        private System.Windows.Forms.Label labelContent;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.PictureBox pictureBoxNo;
        private System.Windows.Forms.Label labelYes;
        private System.Windows.Forms.Label labelNo;
        private System.Windows.Forms.Label LabelClose;


        /// <summary>
        /// InitializeComponent runs first because every later statement reads or changes the
        /// controls it creates; privateFont may be null.
        /// </summary>
        public Notification(string title, string content, PrivateFontCollection privateFont, bool IsDialog, string lang)
        {
            InitializeComponent();



            labelTitle.Text = title;
            labelContent.Text = content;
            // The title font changes only when the collection holds at least one family; it takes
            // the first family and keeps the designer size of 13 points.
            if (privateFont != null && privateFont.Families.Length > 0)
                labelTitle.Font = new Font(privateFont.Families[0], labelTitle.Font.Size);
            // Only "EN" and "ES" are matched. Any other value, including "FR" or null, keeps the
            // designer texts "Oui", "Non" and "Fermer".
            switch (lang)
            {
                case "EN":
                    labelYes.Text = "Yes";
                    labelNo.Text = "No";
                    LabelClose.Text = "Close";
                    break;
                case "ES":
                    labelYes.Text = "Sí";
                    labelNo.Text = "No";
                    LabelClose.Text = "Cerrar";
                    break;

            }

            pictureBoxExit.MouseEnter += new EventHandler(PictureBoxExit_MouseEnter);
            pictureBoxExit.MouseLeave += new EventHandler(PictureBoxExit_MouseLeave);

            if (IsDialog == true)
            {
                // The picture box and the label over it both light the same box, because the label
                // covers the middle of the box: labelYes spans x 169 to 213 inside pictureBoxYes
                // at 158 to 223, so the pointer can be over either.
                pictureBoxYes.MouseEnter += new EventHandler(PictureBoxYes_MouseEnter);
                pictureBoxYes.MouseLeave += new EventHandler(PictureBoxYes_MouseLeave);

                pictureBoxNo.MouseEnter += new EventHandler(PictureBoxNo_MouseEnter);
                pictureBoxNo.MouseLeave += new EventHandler(PictureBoxNo_MouseLeave);

                labelYes.MouseEnter += new EventHandler(LabelYes_MouseEnter);
                labelYes.MouseLeave += new EventHandler(LabelYes_MouseLeave);

                labelNo.MouseEnter += new EventHandler(LabelNo_MouseEnter);
                labelNo.MouseLeave += new EventHandler(LabelNo_MouseLeave);
                
                // The designer already hides LabelClose, so this mainly disables it.
                LabelClose.Visible = false;
                LabelClose.Enabled = false;
                
                labelNo.Visible = true;
                labelYes.Visible = true;
                labelNo.Enabled = true;
                labelYes.Enabled = true;
                
                pictureBoxYes.Enabled = true;
                pictureBoxNo.Enabled = true;
                pictureBoxYes.Visible = true;
                pictureBoxNo.Visible = true;
            }
            else
            {
                // No Yes or No hover handlers are attached in this mode, so only the exit box
                // reacts to the pointer.
                labelNo.Enabled = false;
                labelYes.Enabled = false;
                labelNo.Visible = false;
                labelYes.Visible = false;

                pictureBoxYes.Enabled = false;
                pictureBoxNo.Enabled = false;
                pictureBoxYes.Visible = false;
                pictureBoxNo.Visible = false;

                LabelClose.Visible = true;
                LabelClose.Enabled = true;
                // Replaces the designer background popup with popup_infos; dialog mode keeps
                // popup.
                this.BackgroundImage = Properties.Resources.popup_infos;

            }
        }

        /// <summary>
        /// A null Image leaves the transparent box showing the form background again.
        /// </summary>
        private void LabelNo_MouseLeave(object sender, EventArgs e)
        {
            this.pictureBoxNo.Image = null;
        }

        private void LabelNo_MouseEnter(object sender, EventArgs e)
        {
            this.pictureBoxNo.Image = Properties.Resources.popup_hover;
        }

        private void LabelYes_MouseLeave(object sender, EventArgs e)
        {
            this.pictureBoxYes.Image = null;

        }

        private void LabelYes_MouseEnter(object sender, EventArgs e)
        {
            this.pictureBoxYes.Image = Properties.Resources.popup_hover;
        }

        private void PictureBoxNo_MouseLeave(object sender, EventArgs e)
        {
            this.pictureBoxNo.Image = null;
        }

        private void PictureBoxNo_MouseEnter(object sender, EventArgs e)
        {
            this.pictureBoxNo.Image = Properties.Resources.popup_hover;
        }

        private void PictureBoxYes_MouseLeave(object sender, EventArgs e)
        {
            this.pictureBoxYes.Image = null;
        }

        private void PictureBoxYes_MouseEnter(object sender, EventArgs e)
        {
            this.pictureBoxYes.Image = Properties.Resources.popup_hover;
        }

        private void PictureBoxExit_MouseLeave(object sender, EventArgs e)
        {
            this.pictureBoxExit.Image = null;
        }

        /// <summary>
        /// The exit box has no image at rest, so the close image appears only while the pointer is
        /// over it.
        /// </summary>
        private void PictureBoxExit_MouseEnter(object sender, EventArgs e)
        {
            this.pictureBoxExit.Image = Properties.Resources.close;
        }

        /// <summary>
        /// Closing with the exit box gives the same Cancel result as No, so a caller cannot tell
        /// the two apart.
        /// </summary>
        private void pictureBoxExit_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Dispose();
        }

        private void pictureBoxYes_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Yes;
            this.Dispose();
        }

        private void pictureBoxNo_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Dispose();
        }

        private void LabelClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Dispose();
        }

        private void labelNo_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Dispose();
        }

        private void labelYes_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Yes;
            this.Dispose();
        }

        /// <summary>
        /// InitializeComponent never creates components, so the null check skips it, and
        /// base.Dispose releases the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls added earlier sit higher in the z-order, so the three labels are drawn over the
        /// picture boxes they share space with.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Notification));
            this.pictureBoxExit = new System.Windows.Forms.PictureBox();
            this.pictureBoxYes = new System.Windows.Forms.PictureBox();
            this.labelContent = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.pictureBoxNo = new System.Windows.Forms.PictureBox();
            this.labelYes = new System.Windows.Forms.Label();
            this.labelNo = new System.Windows.Forms.Label();
            this.LabelClose = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxExit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxYes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxNo)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxExit
            // 
            this.pictureBoxExit.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxExit.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxExit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBoxExit.Location = new System.Drawing.Point(556, 0);
            this.pictureBoxExit.Name = "pictureBoxExit";
            this.pictureBoxExit.Size = new System.Drawing.Size(44, 60);
            this.pictureBoxExit.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxExit.TabIndex = 9;
            this.pictureBoxExit.TabStop = false;
            this.pictureBoxExit.Click += new System.EventHandler(this.pictureBoxExit_Click);
            // 
            // pictureBoxYes
            // 
            this.pictureBoxYes.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxYes.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxYes.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBoxYes.Location = new System.Drawing.Point(158, 240);
            this.pictureBoxYes.Name = "pictureBoxYes";
            this.pictureBoxYes.Size = new System.Drawing.Size(65, 34);
            this.pictureBoxYes.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxYes.TabIndex = 27;
            this.pictureBoxYes.TabStop = false;
            this.pictureBoxYes.Click += new System.EventHandler(this.pictureBoxYes_Click);
            // 
            // labelContent
            // 
            this.labelContent.BackColor = System.Drawing.Color.Transparent;
            this.labelContent.Font = new System.Drawing.Font("Arial", 12.75F);
            this.labelContent.ForeColor = System.Drawing.Color.White;
            this.labelContent.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelContent.Location = new System.Drawing.Point(14, 123);
            this.labelContent.Name = "labelContent";
            this.labelContent.Size = new System.Drawing.Size(564, 93);
            this.labelContent.TabIndex = 29;
            this.labelContent.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labelTitle
            // 
            this.labelTitle.BackColor = System.Drawing.Color.Transparent;
            this.labelTitle.Font = new System.Drawing.Font("Bebas Neue", 13F);
            this.labelTitle.ForeColor = System.Drawing.Color.White;
            this.labelTitle.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.labelTitle.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelTitle.Location = new System.Drawing.Point(10, 9);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(287, 20);
            this.labelTitle.TabIndex = 30;
            this.labelTitle.Text = "Confirmation";
            // 
            // pictureBoxNo
            // 
            this.pictureBoxNo.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxNo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxNo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBoxNo.Location = new System.Drawing.Point(378, 240);
            this.pictureBoxNo.Name = "pictureBoxNo";
            this.pictureBoxNo.Size = new System.Drawing.Size(65, 34);
            this.pictureBoxNo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxNo.TabIndex = 28;
            this.pictureBoxNo.TabStop = false;
            this.pictureBoxNo.Click += new System.EventHandler(this.pictureBoxNo_Click);
            // 
            // labelYes
            // 
            this.labelYes.BackColor = System.Drawing.Color.Transparent;
            this.labelYes.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelYes.Font = new System.Drawing.Font("Arial", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelYes.ForeColor = System.Drawing.Color.White;
            this.labelYes.Location = new System.Drawing.Point(169, 246);
            this.labelYes.Name = "labelYes";
            this.labelYes.Size = new System.Drawing.Size(44, 23);
            this.labelYes.TabIndex = 32;
            this.labelYes.Text = "Oui";
            this.labelYes.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelYes.Click += new System.EventHandler(this.labelYes_Click);
            // 
            // labelNo
            // 
            this.labelNo.BackColor = System.Drawing.Color.Transparent;
            this.labelNo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelNo.Font = new System.Drawing.Font("Arial", 12.75F);
            this.labelNo.ForeColor = System.Drawing.Color.White;
            this.labelNo.Location = new System.Drawing.Point(390, 246);
            this.labelNo.Name = "labelNo";
            this.labelNo.Size = new System.Drawing.Size(44, 23);
            this.labelNo.TabIndex = 33;
            this.labelNo.Text = "Non";
            this.labelNo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelNo.Click += new System.EventHandler(this.labelNo_Click);
            // 
            // LabelClose
            // 
            this.LabelClose.BackColor = System.Drawing.Color.Transparent;
            this.LabelClose.Cursor = System.Windows.Forms.Cursors.Hand;
            this.LabelClose.Font = new System.Drawing.Font("Arial", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelClose.ForeColor = System.Drawing.Color.White;
            this.LabelClose.Location = new System.Drawing.Point(238, 246);
            this.LabelClose.Name = "LabelClose";
            this.LabelClose.Size = new System.Drawing.Size(124, 23);
            this.LabelClose.TabIndex = 34;
            this.LabelClose.Text = "Fermer";
            this.LabelClose.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.LabelClose.Visible = false;
            this.LabelClose.Click += new System.EventHandler(this.LabelClose_Click);
            // 
            // Notification
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = Properties.Resources.popup;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(600, 300);
            this.Controls.Add(this.LabelClose);
            this.Controls.Add(this.labelNo);
            this.Controls.Add(this.labelYes);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelContent);
            this.Controls.Add(this.pictureBoxNo);
            this.Controls.Add(this.pictureBoxYes);
            this.Controls.Add(this.pictureBoxExit);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Notification";
            this.Text = "Notification ";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxExit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxYes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxNo)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
