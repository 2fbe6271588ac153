/*
 * Dialog that creates a plan from a name and an image file. CreatedPlan stays null when the user
 * cancels; on OK it holds a plan with Name, ImagePath, PlanImage and Scale 1.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ContManager.Properties;

namespace ContManager
{
    public class AddPlanForm : Form
    {
        /// <summary>
        /// nameBox starts with a default plan name, and imageBox holds the path that btnOk_Click
        /// loads, either typed in or filled by btnBrowse_Click.
        /// </summary>
        private TextBox nameBox = new TextBox();
        private TextBox imageBox = new TextBox();
        private Plan _plan = null;

        public AddPlanForm()
        {
            Label nameLabel = new Label();
            Label imageLabel = new Label();
            Button btnBrowse = new Button();
            Button btnOk = new Button();
            Button btnCancel = new Button();
            nameLabel.SetBounds(8, 11, 90, 20);
            nameLabel.Text = "Название:";
            nameBox.SetBounds(100, 8, 252, 20);
            nameBox.Text = "План";
            imageLabel.SetBounds(8, 39, 90, 20);
            imageLabel.Text = "Изображение:";
            imageBox.SetBounds(100, 36, 220, 20);
            btnBrowse.SetBounds(324, 35, 28, 22);
            btnBrowse.Text = "...";
            btnBrowse.Click += new EventHandler(btnBrowse_Click);
            btnOk.SetBounds(196, 68, 75, 23);
            btnOk.Text = "Ок";
            btnOk.Click += new EventHandler(btnOk_Click);
            btnCancel.SetBounds(277, 68, 75, 23);
            btnCancel.Text = "Отмена";
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { nameLabel, nameBox, imageLabel, imageBox, btnBrowse, btnOk, btnCancel });
            // Enter runs btnOk_Click, which decides whether the dialog closes; Esc closes it
            // through btnCancel's DialogResult.
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(360, 99);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Добавить план";
        }

        public Plan CreatedPlan
        {
            get { return _plan; }
        }

        /// <summary>
        /// Opens in the folder last used for an image and, on OK, writes the chosen file's folder
        /// back to the settings, which the main window saves when it closes.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Изображения|*.png;*.bmp;*.jpg;*.jpeg;*.gif|Все файлы|*.*";
            dlg.InitialDirectory = Settings.Default.LastImagePath;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                imageBox.Text = dlg.FileName;
                Settings.Default.LastImagePath = Path.GetDirectoryName(dlg.FileName);
            }
        }

        /// <summary>
        /// The OK button has no DialogResult of its own, so the dialog stays open until an image
        /// has loaded and DialogResult is set at the end.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            Image img = null;
            try
            {
                img = Image.FromFile(imageBox.Text);
            }
            catch
            {
                // Any failure to load, including an empty or missing path, shows a message and
                // returns with _plan still unset, so the user can correct the path and try again.
                MessageBox.Show("Не удается загрузить изображение.");
                return;
            }
            _plan = new Plan();
            _plan.Name = nameBox.Text;
            _plan.ImagePath = imageBox.Text;
            _plan.PlanImage = img;
            _plan.Scale = 1;
            // Setting DialogResult closes the modal dialog, after which the caller reads
            // CreatedPlan.
            DialogResult = DialogResult.OK;
        }
    }
}
