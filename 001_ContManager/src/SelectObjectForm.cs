/*
 * Dialog that edits which outputs feed a given input port, the input-side counterpart of
 * SelectInputForm. The left list shows every main-manager object, selecting one fills the middle
 * list with its outputs, double-clicking an output copies it to the right list and double-clicking
 * there removes it. Below the lists are the input's merging, merge parameter and the four result
 * digits. On OK the input's outputs are replaced by the right list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContManager
{
    public class SelectObjectForm : Form
    {
        private ListBox listItems = new ListBox();
        private ListBox outChannelsList = new ListBox();
        private ListBox selectedOutputsList = new ListBox();
        private ComboBox mergeBox = new ComboBox();
        private NumericUpDown mergeParamBox = new NumericUpDown();
        /// <summary>
        /// One combo box per result digit; InitializeComponent creates them, and it must run before
        /// the constructor fills them.
        /// </summary>
        private ComboBox[] resultBoxes = new ComboBox[4];

        /// <summary>
        /// The input being edited. Its current outputs seed the right list.
        /// </summary>
        InputPort _channel = null;

        public SelectObjectForm(InputPort ic)
        {
            _channel = ic;
            InitializeComponent();
            Text = "Ред. порта возд.: " + _channel.Name + ", " + _channel.ElementModel.Name;

            ObjController o = ConfiguratorUI.MainManager;
            // Every object of the document is offered, and the right list starts from the input's
            // present outputs.
            for (int i = 0; i < o.GetObjectsCount(); i++)
            {
                listItems.Items.Add(o.GetObject(i));
            }
            for (int i = 0; i < _channel.OutputsCount(); i++)
            {
                selectedOutputsList.Items.Add(_channel.Output(i));
            }

            mergeBox.Items.AddRange(Enum.GetNames(typeof(MergeType)));
            // The combo index is cast straight to MergeType and back, which lines up only while
            // MergeType's values run 0, 1, 2 and so on in declaration order.
            mergeBox.SelectedIndex = (int)_channel.Merging;
            mergeParamBox.Value = _channel.MergeParam;
            // ResultProc holds one hex digit per state, the first state in the highest digit.
            for (int i = 0; i < resultBoxes.Length; i++)
            {
                resultBoxes[i].Items.AddRange(_channel.GetResDescriptionNames());
                // For ResultProc 0x1203 the shifts 12, 8, 4 and 0 give digits 1, 2, 0 and 3 for
                // the four boxes.
                resultBoxes[i].Text = _channel.ConvertDescriptionValToText((byte)((_channel.ResultProc >> 4 * (3 - i)) % 16));
            }
        }

        private void listItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            outChannelsList.Items.Clear();
            if (listItems.SelectedIndex < 0) return;
            // Folders are opened one level deep, so the middle list holds single ports only; the
            // formatter later casts each one to OutputPort.
            foreach (Port p in ((DdoManager)listItems.SelectedItem).Model.Outputs)
            {
                if (!p.IsFolder)
                    outChannelsList.Items.Add(p);
                else
                    foreach (Port child in p)
                        outChannelsList.Items.Add(child);
            }
        }

        private void outChannelsList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            int index = outChannelsList.IndexFromPoint(e.X, e.Y);
            // A double-click between items, or on an output already chosen, adds nothing, so each
            // output appears only once.
            if (index < 0 || selectedOutputsList.Items.Contains(outChannelsList.Items[index])) return;
            selectedOutputsList.Items.Add(outChannelsList.Items[index]);
        }

        private void selectedOutputsList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            int index = selectedOutputsList.IndexFromPoint(e.X, e.Y);
            if (index < 0) return;
            selectedOutputsList.Items.RemoveAt(index);
        }

        private void outputsList_Format(object sender, ListControlConvertEventArgs e)
        {
            OutputPort op = (OutputPort)e.ListItem;
            e.Value = op.Name + ", " + op.ElementModel.Name;
        }

        private void bntOk_Click(object sender, EventArgs e)
        {
            ushort resProc = 0;
            try
            {
                foreach (ComboBox cb in resultBoxes)
                {
                    // Boxes are read left to right, each one shifting the total up by one hex
                    // digit: 1, 2, 0, 3 gives ((1*16+2)*16+0)*16+3 = 0x1203, and % 16 keeps each
                    // box to a single digit.
                    resProc = (ushort)(resProc * 16 + _channel.ConvertDescriptionTextToVal(cb.Text) % 16);
                }
            }
            catch (FormatException)
            {
                // A FormatException from any box stops here, before anything is written, so the
                // input keeps its old settings.
                MessageBox.Show("Неверное значение результата.");
                return;
            }
            _channel.Merging = (MergeType)mergeBox.SelectedIndex;
            _channel.MergeParam = (int)mergeParamBox.Value;
            _channel.ResultProc = resProc;
            // Outputs are replaced as a whole: all are removed, then the right list is added back
            // in its order.
            _channel.RemoveAllOutputs();
            foreach (object op in selectedOutputsList.Items)
            {
                _channel.AddOutput((OutputPort)op);
            }
            // The logical view repaints to reflect the edit before the dialog closes.
            ConfiguratorUI.MainView.Invalidate();
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            Label label2 = new Label();
            Label label3 = new Label();
            Label label4 = new Label();
            Label label5 = new Label();
            Label label6 = new Label();
            Button bntOk = new Button();
            Button btnCancel = new Button();
            label2.SetBounds(8, 8, 190, 16);
            label2.Text = "Элемент:";
            listItems.SetBounds(8, 26, 190, 290);
            listItems.SelectedIndexChanged += new EventHandler(listItems_SelectedIndexChanged);
            label3.SetBounds(206, 8, 190, 16);
            label3.Text = "Доступные порты:";
            outChannelsList.SetBounds(206, 26, 190, 290);
            outChannelsList.FormattingEnabled = true;
            outChannelsList.Format += new ListControlConvertEventHandler(outputsList_Format);
            outChannelsList.MouseDoubleClick += new MouseEventHandler(outChannelsList_MouseDoubleClick);
            label4.SetBounds(404, 8, 190, 16);
            label4.Text = "Выбранные порты:";
            selectedOutputsList.SetBounds(404, 26, 190, 290);
            selectedOutputsList.FormattingEnabled = true;
            selectedOutputsList.Format += new ListControlConvertEventHandler(outputsList_Format);
            selectedOutputsList.MouseDoubleClick += new MouseEventHandler(selectedOutputsList_MouseDoubleClick);
            label5.SetBounds(8, 327, 90, 16);
            label5.Text = "Объединение:";
            mergeBox.SetBounds(100, 324, 150, 21);
            mergeBox.DropDownStyle = ComboBoxStyle.DropDownList;
            mergeParamBox.SetBounds(256, 324, 60, 21);
            mergeParamBox.Maximum = int.MaxValue;
            label6.SetBounds(8, 356, 90, 16);
            label6.Text = "Результат:";
            for (int i = 0; i < resultBoxes.Length; i++)
            {
                resultBoxes[i] = new ComboBox();
                resultBoxes[i].SetBounds(100 + i * 74, 353, 70, 21);
                Controls.Add(resultBoxes[i]);
            }
            bntOk.SetBounds(438, 392, 75, 23);
            bntOk.Text = "Ок";
            bntOk.Click += new EventHandler(bntOk_Click);
            btnCancel.SetBounds(519, 392, 75, 23);
            btnCancel.Text = "Отмена";
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { label2, listItems, label3, outChannelsList, label4, selectedOutputsList,
                label5, mergeBox, mergeParamBox, label6, bntOk, btnCancel });
            AcceptButton = bntOk;
            CancelButton = btnCancel;
            ClientSize = new Size(602, 423);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
        }
    }
}
