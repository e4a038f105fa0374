/*
 * Shows a window with one Start Test button. Each click creates a new TestTaoOpenGL and calls its
 * OpenGLMain on the UI thread, so the form handles no further input until that call returns.
 */
using System;
using System.Windows.Forms;

namespace OpenGLTest
{
    /// <summary>
    /// Start form. Its button runs the OpenGL test window.
    /// </summary>
    public class MainForm : Form
    {
        private Button button1;

        public MainForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(Boolean disposing)
        {
            // Managed children are released only on an explicit dispose, not from the finalizer
            // path; components is never assigned here, so it stays null.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(110, 86);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Start Test";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.button1);
            this.Name = "MainForm";
            this.Text = "Tao OpenGL Test";
            this.ResumeLayout(false);
        }
        #endregion

        void button1_Click(object sender, EventArgs e)
        {
            new TestTaoOpenGL().OpenGLMain();
        }
    }
}
