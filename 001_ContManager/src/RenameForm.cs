/*
 * Small dialog that edits one name. The caller sets TextValue and Location before ShowDialog and
 * reads TextValue after it; Enter (OK) takes the typed text, Esc (Cancel) leaves TextValue as it
 * was.
 */
using System;
using System.Windows.Forms;

namespace ContManager
{
    public class RenameForm : Form
    {
        private TextBox textBox = new TextBox();
        private string _value = string.Empty;

        public RenameForm()
        {
            Button btnOk = new Button();
            Button btnCancel = new Button();
            textBox.SetBounds(8, 8, 224, 20);
            btnOk.SetBounds(76, 36, 75, 23);
            btnOk.Text = "Ок";
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Click += new EventHandler(btnOk_Click);
            btnCancel.SetBounds(157, 36, 75, 23);
            btnCancel.Text = "Отмена";
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { textBox, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(240, 67);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.Manual;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Переименовать";
        }

        public string TextValue
        {
            get { return _value; }
            set
            {
                _value = value;
                textBox.Text = value;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            _value = textBox.Text;
        }
    }
}
