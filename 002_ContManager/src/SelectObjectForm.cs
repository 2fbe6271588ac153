/*
 * The Monitor's input-channel editor: pick an element on the left, double-click its outputs to
 * choose them, double-click a chosen one to drop it. OK replaces the channel's outputs with the
 * chosen list.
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
        InputChannel _channel = null;

        public SelectObjectForm(InputChannel ic)
        {
            _channel = ic;
            InitializeComponent();
            Text = "Входной канал: " + _channel.Name + ", " + _channel.Parent.Name;
            ObjController o = MonitorUI.MainManager;
            for (int i = 0; i < o.GetObjectsCount(); i++)
            {
                listItems.Items.Add(o.GetObject(i));
            }
            for (int i = 0; i < _channel.OutputsCount(); i++)
            {
                selectedOutputsList.Items.Add(_channel.Output(i));
            }
        }

        private void listItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            outChannelsList.Items.Clear();
            if (listItems.SelectedIndex < 0) return;
            outChannelsList.Items.AddRange(((DdoManager)listItems.SelectedItem).Model.Outputs.ToArray());
        }

        private void outChannelsList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            int index = outChannelsList.IndexFromPoint(e.X, e.Y);
            if (index < 0 || selectedOutputsList.Items.Contains(outChannelsList.Items[index])) return;
            selectedOutputsList.Items.Add(outChannelsList.Items[index]);
        }

        private void selectedOutputsList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            int index = selectedOutputsList.IndexFromPoint(e.X, e.Y);
            if (index >= 0)
                selectedOutputsList.Items.RemoveAt(index);
        }

        private void outputsList_Format(object sender, ListControlConvertEventArgs e)
        {
            OutputChannel oc = (OutputChannel)e.ListItem;
            e.Value = oc.Name + ", " + oc.Parent.Name;
        }

        private void bntOk_Click(object sender, EventArgs e)
        {
            _channel.RemoveAllOutputs();
            foreach (object oc in selectedOutputsList.Items)
            {
                _channel.AddOutput((OutputChannel)oc);
            }
            MonitorUI.MainView.Invalidate();
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            Label label1 = new Label();
            Label label2 = new Label();
            Label label3 = new Label();
            Button bntOk = new Button();
            Button btnCancel = new Button();
            label1.SetBounds(8, 8, 190, 16);
            label1.Text = "Элемент:";
            listItems.SetBounds(8, 26, 190, 290);
            listItems.SelectedIndexChanged += new EventHandler(listItems_SelectedIndexChanged);
            label2.SetBounds(206, 8, 190, 16);
            label2.Text = "Выходы:";
            outChannelsList.SetBounds(206, 26, 190, 290);
            outChannelsList.FormattingEnabled = true;
            outChannelsList.Format += new ListControlConvertEventHandler(outputsList_Format);
            outChannelsList.MouseDoubleClick += new MouseEventHandler(outChannelsList_MouseDoubleClick);
            label3.SetBounds(404, 8, 190, 16);
            label3.Text = "Выбранные выходы:";
            selectedOutputsList.SetBounds(404, 26, 190, 290);
            selectedOutputsList.FormattingEnabled = true;
            selectedOutputsList.Format += new ListControlConvertEventHandler(outputsList_Format);
            selectedOutputsList.MouseDoubleClick += new MouseEventHandler(selectedOutputsList_MouseDoubleClick);
            bntOk.SetBounds(438, 326, 75, 23);
            bntOk.Text = "Ок";
            bntOk.Click += new EventHandler(bntOk_Click);
            btnCancel.SetBounds(519, 326, 75, 23);
            btnCancel.Text = "Отмена";
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { label1, listItems, label2, outChannelsList, label3, selectedOutputsList, bntOk, btnCancel });
            AcceptButton = bntOk;
            CancelButton = btnCancel;
            ClientSize = new Size(602, 357);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
        }
    }
}
