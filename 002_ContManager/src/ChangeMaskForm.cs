/*
 * Edits a 32-bit mask through 32 checkboxes, one per bit, created in bit order inside
 * flowLayoutPanel1. The constructor builds the boxes and then loads the starting value through the
 * Result setter. The caller reads Result after the form closes to get the edited mask. Checkbox
 * index i always stands for bit i, because the panel holds only these boxes in the order they were
 * added.
 */
using System;
using System.Windows.Forms;

namespace ContManager
{
    public partial class ChangeMaskForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Entry i labels bit i (value 2 to the power i), so reordering the array relabels the
        /// bits.
        /// </summary>
        string[] maskNames = new string[32] { "Тревога - тампер открыт", "Внешняя неиспр.", "Внутренняя неиспр.", "Неиспр. питания",
                                              "Реконфигурация", "Тестирование", "Сброс устройства", "Перезапуск устройства",
                                              "Повторная тревога", "Повторная неисправность", "Автоматика отключена",
                                              "Внимание", "Пожар", "Запуск", "Тушение", "Тушение завершено", "Дымоудаление", "Инспекция",
                                              "Резерв", "Резерв", "Резерв", "Резерв", "Резерв", "Резерв", "Резерв", "Резерв", "Резерв",
                                              "Устройство блокированно", "Звук отключен", "Устройство несконфигурированно", "Усптройство недоступно", "Сост. определенное элементом"};

        public ChangeMaskForm(UInt32 startVal)
        {
            InitializeComponent();

            for (int i = 0; i < 32; i++)
            {
                CheckBox checkBox = new CheckBox();
                checkBox.Text = maskNames[i];
                checkBox.AutoSize = true;

                this.flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                this.flowLayoutPanel1.Controls.Add(checkBox);
            }
            // Must follow the loop, since the setter indexes checkboxes 0 to 31.
            Result = startVal;
        }

        public UInt32 Result
        {
            // Get the state of the checkboxes and calculate hex value
            get
            {
                UInt32 retVal = 0;
                UInt32 metVal = 1;
                for (int i = 0; i < 32; i++)
                {
                    // Adds 2 to the power i for each checked box i; with boxes 0 and 3 checked the
                    // result is 1 + 8 = 9.
                    retVal += (GetCheckboxValue(i) ? metVal : 0);
                    metVal *= 2;                    
                }
                return retVal;
            }
            // Set values using value
            set 
            {                
                UInt32 tmp = value;
                for (int i = 0; i < 32; i++)
                {
                    // Takes the lowest bit, then shifts right each step; a value of 9 checks boxes
                    // 0 and 3 and clears the rest.
                    SetCheckboxValue(i, tmp % 2 > 0);
                    tmp = tmp / 2;
                }                
            }
        }

        // Getter of value of certain checkbox
        public bool GetCheckboxValue(int index)
        {
            CheckBox cb = (CheckBox)flowLayoutPanel1.Controls[index];
            return cb.Checked;
        }

        // Setter of value of certain checkbox
        public void SetCheckboxValue(int index, bool val)
        {
            CheckBox cb = (CheckBox)flowLayoutPanel1.Controls[index];
            cb.Checked = val;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
