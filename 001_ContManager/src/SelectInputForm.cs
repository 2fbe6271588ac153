/*
 * Dialog that edits which input ports a given output port feeds. The left list shows every
 * main-manager object, and selecting one fills the middle list with its inputs. Double-clicking an
 * input copies it to the right list, and double-clicking there removes it. Both port lists are
 * owner-drawn so they can show names with model names and grey out chosen inputs. On OK,
 * ApplyChanges disconnects the output from all its current inputs and connects it to exactly the
 * inputs in the right list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ContManager
{
    public class SelectInputForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button bntOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListBox listItems;
        private System.Windows.Forms.ListBox inChannelsList;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ListBox selectedInputsList;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.GroupBox groupBox2;

        InputPort[] _result = null;
        /// <summary>
        /// The output being edited. Its current inputs seed the right list.
        /// </summary>
        OutputPort _channel = null;
        private System.ComponentModel.IContainer components = null;

        public SelectInputForm(OutputPort oc)
        {
            InitializeComponent();
            KeyPreview = true;
            KeyUp += new KeyEventHandler(KeyUp_handle);
            _channel = oc;
            StringBuilder sb = new StringBuilder(120);
            sb.Append("Ред. порта сост.: ");
            sb.Append(_channel.Name);
            // The title reads Name (ModelName), ElementName, and the parenthesis appears only when
            // the two names differ.
            if (_channel.Name != _channel.ModelName)
            {
                sb.Append(" (");
                sb.Append(_channel.ModelName);
                sb.Append(")");
            }
            sb.Append(", ");
            sb.Append(_channel.ElementModel.Name);
            this.Text = sb.ToString();
            // Owner drawing routes the painting of both port lists through the DrawItem handlers
            // below.
            selectedInputsList.DrawMode = DrawMode.OwnerDrawFixed;
            inChannelsList.DrawMode = DrawMode.OwnerDrawFixed;
            FillItems();
            // Starts from the output's existing connections, so OK without any edits reconnects
            // the same inputs.
            selectedInputsList.Items.AddRange(oc.GetInputs());
        }

        public InputPort[] Result
        {
            get { return _result;}
        }

        private void FillItems()
        {
            ObjController o = ConfiguratorUI.MainManager;
            for (int i = 0; i < o.GetObjectsCount(); i++)
            {
                listItems.Items.Add(o.GetObject(i));
            }

        }

        private void bntOk_Click(object sender, EventArgs e)
        {
            if (ApplyChanges())
                Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void listItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillInputs();
        }

        private void FillInputs()
        {
            inChannelsList.Items.Clear();
            if (listItems.SelectedIndex < 0) return;
            DdoModel model = ((DdoManager)listItems.SelectedItem).Model;
            // j counts the visible inputs placed so far. Visible inputs are inserted at j and
            // hidden ones are appended, so the visible ones come first in their original order.
            // For example, A visible, B hidden and C visible give A, C, B.
            int j = 0;
            for (int i = 0; i < model.Inputs.Count; i++)
            {
                if (!model.Inputs[i].IsFolder)
                {
                    if (model.Inputs[i].Visible)
                    {
                        inChannelsList.Items.Insert(j, model.Inputs[i]);
                        j++;
                    }
                    else
                        inChannelsList.Items.Add(model.Inputs[i]);
                }
                else
                {
                    // Folders are flattened one level. A hidden folder contributes none of its
                    // children, while hidden children of a visible folder are appended after the
                    // visible ones.
                    Port p = model.Inputs[i];
                    if (p.Visible)
                    {
                        for (int k = 0; k < p.Count; k++)
                        {
                            if (p[k].Visible)
                            {
                                inChannelsList.Items.Insert(j, p[k]);
                                j++;
                            }
                            else
                                inChannelsList.Items.Add(p[k]);
                        }
                    }
                }
            }
        }

        private void inChannelsList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            int index = inChannelsList.IndexFromPoint(e.X, e.Y);
            if (index < 0 || selectedInputsList.Items.Contains(inChannelsList.Items[index])) return;
            selectedInputsList.Items.Add(inChannelsList.Items[index]);
            // Repaints the middle list so the newly selected input turns light grey.
            inChannelsList.Refresh();
        }

        private void selectedInputsList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            int index = selectedInputsList.IndexFromPoint(e.X, e.Y);
            if (index < 0) return;
            selectedInputsList.Items.RemoveAt(index);
            // Repaints so the removed input loses its light grey colour.
            inChannelsList.Refresh();
        }

        private void inChannelsList_DrawItem(object sender, DrawItemEventArgs e)
        {

            // Guards against indices outside the item range; for example, WinForms passes -1 when
            // the list has no items.
            if (e.Index >= inChannelsList.Items.Count || e.Index < 0) return;
            e.DrawBackground();
            // Определяем цвет шрифта в зависимости от состояния, в котором находится элемент.
            Brush myBrush = Brushes.Black;
            InputPort inp = (InputPort)inChannelsList.Items[e.Index];
            if (!inp.Visible)
            {
                myBrush = Brushes.Gray;
            }
            // Being selected outranks being hidden, so a hidden input that is already chosen is
            // drawn light grey, not grey.
            if (selectedInputsList.Items.Contains(inp))
            {
                myBrush = Brushes.LightGray;
            }

            StringBuilder sb = new StringBuilder(100);
            sb.Append(inp.ModelName);
            // Builds Name (ModelName) by inserting in front of the model name. For example, Name
            // Door with ModelName In1 gives Door (In1), and equal names show just the model name.
            if (inp.ModelName != inp.Name)
            {
                sb.Insert(0, " (");
                sb.Insert(0, inp.Name);
                sb.Append(")");
            }
            e.Graphics.DrawString(sb.ToString(), e.Font, myBrush, e.Bounds, StringFormat.GenericDefault);
            e.DrawFocusRectangle();
        }

        private void selectedInputsList_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index < 0) return;
            // Определяем цвет шрифта в зависимости от состояния, в котором находится элемент.
            Brush myBrush = Brushes.Black;
            InputPort inp = (InputPort)selectedInputsList.Items[e.Index];

            StringBuilder sb = new StringBuilder(100);
            sb.Append(inp.ModelName);
            sb.Append(", ");
            sb.Append(inp.ElementModel.Name);
            // Same pattern with the element name inside the parenthesis: Door, In1 and device D
            // give Door (In1, D).
            if (inp.ModelName != inp.Name)
            {
                sb.Insert(0, " (");
                sb.Insert(0, inp.Name);
                sb.Append(")");
            }
            e.Graphics.DrawString(sb.ToString(), e.Font, myBrush, e.Bounds, StringFormat.GenericDefault);
            e.DrawFocusRectangle();
        }

        private bool ApplyChanges()
        {
            // With no output there is nothing to rewire, so the dialog is allowed to close.
            if (_channel == null) return true;
            ObjController o = ConfiguratorUI.MainManager;
            InputPort[] inp = _channel.GetInputs();
            // All existing links are removed first so that inputs dropped from the right list end
            // up disconnected. The right list then defines the complete new set.
            foreach (InputPort i in inp)
            {
                i.RemoveOutput(_channel);
            }
            foreach (object i in selectedInputsList.Items)
            {
                InputPort ip = (InputPort)i;
                ip.AddOutput(_channel);
            }
            return true;
        }

        /// <summary>
        /// Enter behaves like OK and Escape like Cancel.
        /// </summary>
        private void KeyUp_handle(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (ApplyChanges()) Close();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.bntOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.listItems = new System.Windows.Forms.ListBox();
            this.inChannelsList = new System.Windows.Forms.ListBox();
            this.label3 = new System.Windows.Forms.Label();
            this.selectedInputsList = new System.Windows.Forms.ListBox();
            this.label4 = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // bntOk
            // 
            this.bntOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bntOk.Location = new System.Drawing.Point(438, 409);
            this.bntOk.Name = "bntOk";
            this.bntOk.Size = new System.Drawing.Size(75, 23);
            this.bntOk.TabIndex = 0;
            this.bntOk.Text = "Ок";
            this.bntOk.UseVisualStyleBackColor = true;
            this.bntOk.Click += new System.EventHandler(this.bntOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(519, 409);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(70, 22);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 2);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Элемент:";
            // 
            // listItems
            // 
            this.listItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listItems.FormattingEnabled = true;
            this.listItems.Location = new System.Drawing.Point(3, 18);
            this.listItems.Name = "listItems";
            this.listItems.Size = new System.Drawing.Size(221, 355);
            this.listItems.TabIndex = 5;
            this.listItems.SelectedIndexChanged += new System.EventHandler(this.listItems_SelectedIndexChanged);
            // 
            // inChannelsList
            // 
            this.inChannelsList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.inChannelsList.FormattingEnabled = true;
            this.inChannelsList.Location = new System.Drawing.Point(3, 18);
            this.inChannelsList.Name = "inChannelsList";
            this.inChannelsList.Size = new System.Drawing.Size(213, 355);
            this.inChannelsList.TabIndex = 6;
            this.inChannelsList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.inChannelsList_MouseDoubleClick);
            this.inChannelsList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.inChannelsList_DrawItem);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 2);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(101, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Доступные порты:";
            // 
            // selectedInputsList
            // 
            this.selectedInputsList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.selectedInputsList.FormattingEnabled = true;
            this.selectedInputsList.Location = new System.Drawing.Point(3, 18);
            this.selectedInputsList.Name = "selectedInputsList";
            this.selectedInputsList.Size = new System.Drawing.Size(172, 355);
            this.selectedInputsList.TabIndex = 8;
            this.selectedInputsList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.selectedInputsList_MouseDoubleClick);
            this.selectedInputsList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.selectedInputsList_DrawItem);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 3);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(103, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Выбранные порты:";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(3, 16);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.label4);
            this.splitContainer1.Panel2.Controls.Add(this.selectedInputsList);
            this.splitContainer1.Size = new System.Drawing.Size(579, 368);
            this.splitContainer1.SplitterDistance = 407;
            this.splitContainer1.TabIndex = 15;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.label2);
            this.splitContainer2.Panel1.Controls.Add(this.listItems);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.label3);
            this.splitContainer2.Panel2.Controls.Add(this.inChannelsList);
            this.splitContainer2.Size = new System.Drawing.Size(407, 368);
            this.splitContainer2.SplitterDistance = 205;
            this.splitContainer2.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.splitContainer1);
            this.groupBox2.Location = new System.Drawing.Point(12, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(585, 387);
            this.groupBox2.TabIndex = 10;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Порты воздействий";
            // 
            // SelectInputForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(609, 456);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.bntOk);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(510, 472);
            this.Name = "SelectInputForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Редактирование порта состояния";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            this.splitContainer2.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
