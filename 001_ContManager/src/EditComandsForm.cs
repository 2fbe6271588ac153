/*
 * Lets the user edit the command list of one output port, where each entry pairs a 16-bit command
 * code with a device. The constructor loads the port's current instructions into the list box and
 * the device names into the first combo box. Choosing a device fills the command combo box with
 * that device model's commands plus one extra last entry, which reveals a hex field for a typed
 * code. Add and Remove change only the list box. OK writes the whole list back to the port, and
 * Cancel closes without touching it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
    public class EditComandsForm : Form
    {
        private ComboBox comboCommand;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private ComboBox comboDevice;
        private System.Windows.Forms.Label labelCustomCmd;
        private ListBox listCommands;
        private Button btnAddCommand;
        private Button btnRemoveCommand;
        private Button btnOk;
        private Button btnCancel;
        private NumericUpDown numericCustomCmd;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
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

        #endregion

        /// <summary>
        /// Device picked in comboDevice; stays null until a valid selection, and Add refuses to
        /// work while it is null.
        /// </summary>
        private DdoManager _selectedDevice = null;
        /// <summary>
        /// Port being edited; only btnOk_Click writes to it.
        /// </summary>
        private OutputPort _outputCh = null;
        public EditComandsForm(OutputPort ch)
        {
            InitializeComponent();
            _outputCh = ch;
            FillInstructions();
            FillItems();
        }

        public void FillInstructions()
        {
            listCommands.Items.AddRange(_outputCh.GetInstructions());
        }

        /// <summary>
        /// Adds names in the same order as MainManager's object indices, so a comboDevice index can
        /// be used directly as an object index.
        /// </summary>
        public void FillItems()
        {
            comboDevice.Items.Clear();
            ObjController oc = ConfiguratorUI.MainManager;
            for (int i = 0; i < oc.GetObjectsCount(); i++)
            {
                DdoManager ddo = (DdoManager)oc.GetObject(i);
                comboDevice.Items.Add(ddo.Name);
            }
        }

        /// <summary>
        /// The entry appended after the model's commands is always last, so its index (Count - 1)
        /// marks "custom code" for the handlers below. With no device the combo box is left empty.
        /// </summary>
        public void FillCommands()
        {
            comboCommand.Items.Clear();
            if (_selectedDevice == null)
                return;
            comboCommand.Items.AddRange(_selectedDevice.Model.GetCommandList());
            comboCommand.Items.Add("Другая...");
        }

        /// <summary>
        /// Shows the hex code field only when the final, custom entry is selected. When nothing is
        /// selected, SelectedIndex is -1, which equals Count - 1 only if the box is empty.
        /// </summary>
        private void comboCommand_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboCommand.SelectedIndex == (comboCommand.Items.Count - 1))
            {
                numericCustomCmd.Visible = true;
                labelCustomCmd.Visible = true;
            }
            else
            {
                numericCustomCmd.Visible = false;
                labelCustomCmd.Visible = false;
            }
        }

        private void comboDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = comboDevice.SelectedIndex;
            int max = ConfiguratorUI.MainManager.GetObjectsCount();
            // Guards against -1 (cleared selection) and against the manager holding fewer objects
            // than when FillItems ran.
            if ((index < 0) || (index >= max))
                return;
            _selectedDevice = (DdoManager)ConfiguratorUI.MainManager.GetObject(index);
            FillCommands();
        }

        private void btnAddCommand_Click(object sender, EventArgs e)
        {
            if (_selectedDevice == null)
            {

                MessageBox.Show("Сначала выберите элемент.", "Элемент не выбран",
            MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (comboCommand.SelectedIndex < 0)
            {
                MessageBox.Show("Вберите команду.", "Команда не выбрана",
            MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                // Any index except the last is one of the model's commands, so the selected item
                // is cast to ItemCommand.
                if (comboCommand.SelectedIndex < (comboCommand.Items.Count - 1))
                {
                    ItemCommand ic = (ItemCommand)comboCommand.SelectedItem;
                    if (!IsCommandAlreadyAdded(ic.Code, _selectedDevice))
                        listCommands.Items.Add(new Instruction(ic.Code, _selectedDevice));
                }
                else
                {
                    // The numeric field is limited to 0..0xFFFF, so the cast to ushort cannot
                    // overflow.
                    ushort customCmdCode = (ushort)numericCustomCmd.Value;
                    if (!IsCommandAlreadyAdded(customCmdCode, _selectedDevice))
                        listCommands.Items.Add(new Instruction(customCmdCode,
                            _selectedDevice));
                }
            }
        }

        /// <summary>
        /// Matches on code and device, so the same code may go to another device. A rejected add
        /// shows no message.
        /// </summary>
        public bool IsCommandAlreadyAdded(ushort cmdCode, DdoManager device)
        {
            bool res = false;
            foreach (Instruction instr in listCommands.Items)
            {
                if (instr.Code == cmdCode && instr.Item == device)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }

        private void btnRemoveCommand_Click(object sender, EventArgs e)
        {
            int index = listCommands.SelectedIndex;
            if (index < 0)
                return;

            listCommands.Items.RemoveAt(index);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Replaces the port's instructions instead of merging, so removals in the list take
            // effect. The list keeps its display order.
            _outputCh.RemoveAllInstructions();
            foreach (Instruction item in listCommands.Items)
            {
                _outputCh.AddInstruction(item);
            }
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
