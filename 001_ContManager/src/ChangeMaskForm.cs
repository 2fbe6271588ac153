/*
 * Shows one check box per named bit and lets the user set or clear those bits in a 32-bit value.
 * The bit names come from the child elements of an XML description file, read once and kept in a
 * static array for every later instance. Check box i stands for bit i, with the first XML element
 * as bit 0. The constructor loads the start value into the boxes and hides the boxes whose bit is
 * clear in the mask. Result rebuilds the value from the boxes after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ContManager
{
    public class ChangeMaskForm : Form
    {
        private FlowLayoutPanel flowLayoutPanel1;
        private Button button1;

        /// <summary>
        /// Shared by all instances and loaded on first use, so edits to the XML file are not seen
        /// until the process restarts.
        /// </summary>
        private static string[] maskNames = null;
        public ChangeMaskForm(uint startVal, uint mask)
        {
            InitializeComponent();
            
            if(maskNames == null)
            {
                maskNames = readMaskNamesFromBaseOuts();
            }

            // Panel controls must be only these check boxes, added in name order, because the
            // index helpers below treat Controls[i] as bit i.
            for (int i = 0; i < maskNames.Length; i++)
            {
                CheckBox cb = new CheckBox();
                cb.Text = maskNames[i];
                cb.AutoSize = true;
                flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                flowLayoutPanel1.Controls.Add(cb);
            }

            Result = startVal;

            // Example: mask 5 (binary 101) with three names shows boxes 0 and 2 and hides box 1.
            // Bits above the name count are ignored.
            uint tmpMask = mask;
            for(int i = 0; i < maskNames.Length; i++)
            {
                SetCheckboxVisibility(i, tmpMask % 2 > 0);
                tmpMask /= 2;
            }
        }

        string KMaskNameContainer = "_baseouts.xml"; 
        private string[] readMaskNamesFromBaseOuts()
        {
            List<string> res = new List<string>();

            XmlDocument doc = new XmlDocument();
            // With no resolver, the document does not fetch external DTDs or entities while
            // loading.
            doc.XmlResolver = null;
            doc.Load(PathTools.DescriptionsFolderFileName(KMaskNameContainer));
            XmlNodeList ln = doc.DocumentElement.ChildNodes;
            foreach (XmlNode node in ln)
            {
                // Every child element of the root needs a "name" attribute; the order of the
                // children sets the bit order.
                res.Add(node.Attributes["name"].Value);
            }

            return res.ToArray();
        }

        public uint Result
        {
            // Reads Checked regardless of visibility, so hidden bits keep the values loaded from
            // startVal. Example: boxes 0 and 2 checked gives 1 + 4 = 5. Start bits at or beyond
            // maskNames.Length are lost.
            get 
            {
                uint res = 0;
                uint add = 1;
                for (int i = 0; i < maskNames.Length; i++)
                {
                    res += GetCheckboxValue(i) ? add : 0;
                    add *= 2;
                }
                return res;
            }
            set
            {
                // Peels off the lowest bit each pass. Example: 6 (binary 110) checks boxes 1 and 2
                // and clears box 0.
                uint tmp = value;
                for (int i = 0; i < maskNames.Length; i++)
                {
                    SetCheckboxValue(i, tmp % 2 > 0);
                    tmp /= 2;
                }
            }
        }

        public bool GetCheckboxValue(int index)
        {
            CheckBox cb = (CheckBox)flowLayoutPanel1.Controls[index];
            return cb.Checked;
        }

        public void SetCheckboxValue(int index, bool val)
        {
            CheckBox cb = (CheckBox)flowLayoutPanel1.Controls[index];
            cb.Checked = val;
        }

        public void SetCheckboxVisibility(int index, bool visibility)
        {
            CheckBox cb = (CheckBox)flowLayoutPanel1.Controls[index];
            cb.Visible = visibility;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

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

        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(12, 12);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(654, 192);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(591, 210);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "ОК";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // ChangeMaskForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(678, 241);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangeMaskForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Изменение маски";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
