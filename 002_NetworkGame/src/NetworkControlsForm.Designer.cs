namespace NetworkGame
{
    partial class NetworkControlsForm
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
            this.OpenClientButton = new System.Windows.Forms.Button();
            this.OpenServerButton = new System.Windows.Forms.Button();
            this.CloseButton = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // OpenClientButton
            // 
            this.OpenClientButton.Location = new System.Drawing.Point(12, 12);
            this.OpenClientButton.Name = "OpenClientButton";
            this.OpenClientButton.Size = new System.Drawing.Size(75, 23);
            this.OpenClientButton.TabIndex = 0;
            this.OpenClientButton.Text = "Open Client";
            this.OpenClientButton.UseVisualStyleBackColor = true;
            this.OpenClientButton.Click += new System.EventHandler(this.OpenClientButton_Click);
            // 
            // OpenServerButton
            // 
            this.OpenServerButton.Location = new System.Drawing.Point(12, 41);
            this.OpenServerButton.Name = "OpenServerButton";
            this.OpenServerButton.Size = new System.Drawing.Size(75, 23);
            this.OpenServerButton.TabIndex = 1;
            this.OpenServerButton.Text = "Open Server";
            this.OpenServerButton.UseVisualStyleBackColor = true;
            this.OpenServerButton.Click += new System.EventHandler(this.OpenServerButton_Click);
            // 
            // CloseButton
            // 
            this.CloseButton.Location = new System.Drawing.Point(12, 99);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 23);
            this.CloseButton.TabIndex = 2;
            this.CloseButton.Text = "CloseGame";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 70);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 3;
            this.button1.Text = "Open Lobby";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // NetworkControlsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(108, 136);
            this.ControlBox = false;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.OpenServerButton);
            this.Controls.Add(this.OpenClientButton);
            this.Name = "NetworkControlsForm";
            this.Text = "Network Controls";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button OpenClientButton;
        private System.Windows.Forms.Button OpenServerButton;
        private System.Windows.Forms.Button CloseButton;
        private System.Windows.Forms.Button button1;
    }
}
