namespace ContManager
{
    partial class EditComandsForm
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
            this.comboCommand = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.comboDevice = new System.Windows.Forms.ComboBox();
            this.labelCustomCmd = new System.Windows.Forms.Label();
            this.listCommands = new System.Windows.Forms.ListBox();
            this.btnAddCommand = new System.Windows.Forms.Button();
            this.btnRemoveCommand = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.numericCustomCmd = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.numericCustomCmd)).BeginInit();
            this.SuspendLayout();
            // 
            // comboCommand
            // 
            this.comboCommand.FormattingEnabled = true;
            this.comboCommand.Location = new System.Drawing.Point(235, 29);
            this.comboCommand.Name = "comboCommand";
            this.comboCommand.Size = new System.Drawing.Size(194, 21);
            this.comboCommand.TabIndex = 1;
            this.comboCommand.SelectedIndexChanged += new System.EventHandler(this.comboCommand_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(231, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(106, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Выберите команду:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 12);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(106, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Выберите элемент:";
            // 
            // comboDevice
            // 
            this.comboDevice.FormattingEnabled = true;
            this.comboDevice.Location = new System.Drawing.Point(15, 29);
            this.comboDevice.Name = "comboDevice";
            this.comboDevice.Size = new System.Drawing.Size(199, 21);
            this.comboDevice.TabIndex = 4;
            this.comboDevice.SelectedIndexChanged += new System.EventHandler(this.comboDevice_SelectedIndexChanged);
            // 
            // labelCustomCmd
            // 
            this.labelCustomCmd.AutoSize = true;
            this.labelCustomCmd.Location = new System.Drawing.Point(324, 61);
            this.labelCustomCmd.Name = "labelCustomCmd";
            this.labelCustomCmd.Size = new System.Drawing.Size(80, 13);
            this.labelCustomCmd.TabIndex = 5;
            this.labelCustomCmd.Text = "- код команды";
            this.labelCustomCmd.Visible = false;
            // 
            // listCommands
            // 
            this.listCommands.FormattingEnabled = true;
            this.listCommands.Location = new System.Drawing.Point(15, 92);
            this.listCommands.Name = "listCommands";
            this.listCommands.Size = new System.Drawing.Size(413, 238);
            this.listCommands.TabIndex = 6;
            // 
            // btnAddCommand
            // 
            this.btnAddCommand.Location = new System.Drawing.Point(15, 56);
            this.btnAddCommand.Name = "btnAddCommand";
            this.btnAddCommand.Size = new System.Drawing.Size(96, 23);
            this.btnAddCommand.TabIndex = 7;
            this.btnAddCommand.Text = "Добавить";
            this.btnAddCommand.UseVisualStyleBackColor = true;
            this.btnAddCommand.Click += new System.EventHandler(this.btnAddCommand_Click);
            // 
            // btnRemoveCommand
            // 
            this.btnRemoveCommand.Location = new System.Drawing.Point(15, 335);
            this.btnRemoveCommand.Name = "btnRemoveCommand";
            this.btnRemoveCommand.Size = new System.Drawing.Size(96, 23);
            this.btnRemoveCommand.TabIndex = 8;
            this.btnRemoveCommand.Text = "Удалить";
            this.btnRemoveCommand.UseVisualStyleBackColor = true;
            this.btnRemoveCommand.Click += new System.EventHandler(this.btnRemoveCommand_Click);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(275, 336);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(71, 23);
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "ОК";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(357, 336);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(71, 23);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // numericCustomCmd
            // 
            this.numericCustomCmd.Hexadecimal = true;
            this.numericCustomCmd.Location = new System.Drawing.Point(235, 59);
            this.numericCustomCmd.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericCustomCmd.Name = "numericCustomCmd";
            this.numericCustomCmd.Size = new System.Drawing.Size(83, 20);
            this.numericCustomCmd.TabIndex = 11;
            this.numericCustomCmd.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericCustomCmd.Visible = false;
            // 
            // EditComandsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(441, 370);
            this.Controls.Add(this.numericCustomCmd);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnRemoveCommand);
            this.Controls.Add(this.btnAddCommand);
            this.Controls.Add(this.listCommands);
            this.Controls.Add(this.labelCustomCmd);
            this.Controls.Add(this.comboDevice);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboCommand);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditComandsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Редактирование списка команд";
            ((System.ComponentModel.ISupportInitialize)(this.numericCustomCmd)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox comboCommand;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboDevice;
        private System.Windows.Forms.Label labelCustomCmd;
        private System.Windows.Forms.ListBox listCommands;
        private System.Windows.Forms.Button btnAddCommand;
        private System.Windows.Forms.Button btnRemoveCommand;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.NumericUpDown numericCustomCmd;
    }
}
