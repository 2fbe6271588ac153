/*
 * Edits the instruction list of one output channel as a private working copy held in the dialog's
 * list box. The constructor loads the channel's current instructions and the names of all layout
 * objects. Picking a device fills the command combo from that device's model, with a final extra
 * entry that reveals a hexadecimal code field for a custom command. Add and Remove change only the
 * list box. OK then replaces every instruction on the channel with the list contents, and Cancel
 * closes without touching the channel.
 */
using System;
using System.Windows.Forms;

namespace ContManager
{
    public partial class EditComandsForm : Form
    {
	    /// <summary>
	    /// Device picked in comboDevice. It stays null until a selection is made, and the Add
	    /// handler and FillCommands both check for that.
	    /// </summary>
	    private DdoManager _selectedDevice;
		private OutputChannel _outputCh;
        public EditComandsForm(OutputChannel ch)
        {
            InitializeComponent();
        	// Assigned before the fill calls because FillInstructions reads the channel.
        	_outputCh = ch;		
            FillInstructions();
            FillItems();
        }
        public void FillInstructions()
        {
            listCommands.Items.AddRange(_outputCh.GetInstructions());
        }

        /// <summary>
        /// Fills comboDevice in the manager's own object order. The device selection handler relies
        /// on that, since it maps a combo index straight back to GetObject.
        /// </summary>
        public void FillItems()
        {
            comboDevice.Items.Clear();
            ObjController ctrl = MonitorUI.MainManager;
			int cnt = ctrl.GetObjectsCount();
			for(int i=0;i<cnt;i++)
			{
				// Every object in the manager is cast to DdoManager, so the layout is expected to
				// hold only that type.
				DdoManager m = (DdoManager) ctrl.GetObject(i);
				comboDevice.Items.Add(m.Name);
			}
        }

        public void FillCommands()
        {
            comboCommand.Items.Clear();
            if (_selectedDevice == null) return;
            comboCommand.Items.AddRange(_selectedDevice.Model.GetCommandList());
            // This final entry stands for a custom command, and the other handlers recognise it by
            // its position as the last item.
            comboCommand.Items.Add("Другая...");
       }

        private void comboCommand_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The custom-code field is shown only when the last item is selected. With nothing
            // selected, SelectedIndex is -1 and the field stays hidden.
            if(comboCommand.SelectedIndex==comboCommand.Items.Count-1)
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
            int idx = comboDevice.SelectedIndex;
            int cnt = MonitorUI.MainManager.GetObjectsCount();
            // Ignores -1 and any index beyond the current object count, which keeps the previous
            // device selected.
            if (idx < 0 || idx >= cnt) return;
            _selectedDevice = (DdoManager) MonitorUI.MainManager.GetObject(idx);
            FillCommands();
        }

        private void btnAddCommand_Click(object sender, EventArgs e)
        {
            if(_selectedDevice==null)
            {
                MessageBox.Show("Сначала выберите элемент.", "Элемент не выбран", MessageBoxButtons.OK, 
                    MessageBoxIcon.Warning);
                return;
            }
            if(comboCommand.SelectedIndex<0)
            {
                MessageBox.Show("Вберите команду.", "Команда не выбрана", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }
            // Every item except the last comes from GetCommandList and is cast to ItemCommand.
            if(comboCommand.SelectedIndex<comboCommand.Items.Count-1)
            {
               ItemCommand cItem = (ItemCommand)comboCommand.SelectedItem;
               if(!IsCommandAlreadyAdded(cItem.Code, _selectedDevice))
                   listCommands.Items.Add(new Instruction(cItem.Code,_selectedDevice));
            }
            else
            {
               // The numeric field allows at most 65535, so this cast to ushort always fits.
               ushort cmdCode = (ushort)numericCustomCmd.Value;
               if(!IsCommandAlreadyAdded(cmdCode, _selectedDevice))
                   listCommands.Items.Add(new Instruction(cmdCode, _selectedDevice));
            }
        }

        /// <summary>
        /// Duplicates are judged by command code and device. A code already listed for one device
        /// may still go to another.
        /// </summary>
        public bool IsCommandAlreadyAdded(ushort cmdCode, DdoManager device)
        {
            bool found = false;
            foreach(Instruction item in listCommands.Items)
            {
                if(item.Code==cmdCode && item.Item==device)
                {
                   found = true;
                   break;
                }
            }
            return found;
        }

        private void btnRemoveCommand_Click(object sender, EventArgs e)
        {
            int idx = listCommands.SelectedIndex;
            if (idx < 0) return;
            listCommands.Items.RemoveAt(idx);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Clears the channel first so that it ends up holding exactly what the list shows, in
            // the same order.
            _outputCh.RemoveAllInstructions();
            foreach(var item in listCommands.Items)
            {
                _outputCh.AddInstruction((Instruction)item);
            }
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
