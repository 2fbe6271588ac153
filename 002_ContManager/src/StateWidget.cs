/*
 * Turns a 32-bit device status word into a text summary and a color on a Label. UpdateState reads
 * the word from a byte buffer at the given offset and reparses only when it differs from the last
 * value seen. ParseStatusBits names each set bit, joins the names with commas and colors the label
 * by the most severe flag found.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Drawing;

namespace ContManager
{
    public class StateWidget
    {
        /// <summary>
        /// A uint never equals null, so the first UpdateState call always reparses.
        /// </summary>
        private uint? was = null; // до первого слова состояния

        public StateWidget(Label textLabel)
        {
            _label = textLabel;
            // Placeholder text shown until the first status word is parsed.
            _label.Text = "...";
        }

        private Label _label;

        public void UpdateState(Byte[] buf, int offset)
        {
            uint n = DeviceConnector.BytesToUint(buf, offset);
            // An identical repeated word leaves the label's text and colors unchanged.
            if (n != was)
            {
                was = n;
                ParseStatusBits(n);
            }
        }

        private void ParseStatusBits(uint now) {
            // The capacity is only an initial size; the builder grows as needed.
            StringBuilder sb = new StringBuilder(1200);

            // Severity scale: 0 normal, 1 fault-type flags, 2 attention, 3 fire or manual start.
            // The highest level over all set bits wins.
            int maxSeverity = 0;

            // Tests bits 0 to 31 in ascending order, so the text lists flags in bit order. Each
            // single-bit value is cast to States to choose its text.
            for (int i = 0; i < 32; i++)
            {
                uint pow = 1;
                pow <<= i;
                States state = (States)pow;

                if ((now & pow) != 0)
                {
                    string s = "";
                    switch(state)
                    {
                        case States.BS_Config:
                            s = " Реконфигурация";
                            break;
                       case States.BS_NoConfig:
                            s = " Несконфигурирован";
                            break;                        
                        case States.BS_Inspection:
                            s = " Инспекция";
                            break;                        
                        case States.BS_LinkCut:
                            s = " Обрыв связи";
                            // Severity only rises, so a later lower-level flag never lowers a
                            // value already reached.
                            if (maxSeverity < 1)
                                maxSeverity = 1;
                            break;
                        case States.BS_NoLink:
                            s = " Нет связи";
                            if (maxSeverity < 1)
                                maxSeverity = 1;
                            break;
                        case States.BS_UnitSpecific:
                            s = " Особое";
                            break;
                        case States.BS_Locked:
                            s = " Блокирован";
                            break;
                        case States.BS_BadPower:
                            s = " Неисправность питания";
                            if (maxSeverity < 1)
                                maxSeverity = 1;
                            break;
                        case States.BS_ManStart:
                            s = " Ручной пуск";
                            if (maxSeverity < 3)
                                maxSeverity = 3;
                            break;
                        case States.BS_DistStart:
                            s = " Дистанционный пуск";
                            break;
                        case States.BS_Desmoke:
                            s = " Дымоудаление";
                            break;
                        case States.BS_Defire:
                            s = " Тушение";
                            break;
                        case States.BS_DefireCompl:
                            s = " Тушение завершено";
                            break;
                        case States.BS_NoSound:
                            s = " Звук отключен";
                            if (maxSeverity < 1)
                                maxSeverity = 1;
                            break;
                        case States.BS_ReservePower:
                            s = " Резервное питание";
                            if (maxSeverity < 1)
                                maxSeverity = 1;
                            break;
                        case States.BS_Start:
                            s = " Запуск";
                            break;
                        case States.BS_Fire:
                            s = " \"ПОЖАР\"";
                            // Fire shares the top severity 3 with manual start, above attention at
                            // 2.
                            if (maxSeverity < 3)
                                maxSeverity = 3;
                            break;
                        case States.BS_Attension:
                            s = " \"Внимание\"";
                            if (maxSeverity < 2)
                                maxSeverity = 2;
                            break;
                        case States.BS_RepAlarm:
                            s = " Повторная тревога";
                            if (maxSeverity < 1)
                                maxSeverity = 1;
                            break;
                        case States.BS_RepFault:
                            s = " Повторная неисправность";
                            if (maxSeverity < 1)
                                maxSeverity = 1;
                            break;
                        
                        case States.BS_Reset:
                            s = " Сброс";
                            break;
                        case States.BS_Restart:
                            s = " Перезапуск";
                            break;    
                        case States.BS_Test:
                            s = " Тестирование";
                            break;
                        case States.BS_Manual:
                            s = " Автоматика отключена";
                            if (maxSeverity < 1)
                                maxSeverity = 1;
                            break;
                        case States.BS_IntFault:
                            s = " Внутренняя неисправность";
                            if (maxSeverity < 1)
                                maxSeverity = 1;
                            break;
                        case States.BS_ExtFault:
                            s = " Внешняя неисправность";
                            if (maxSeverity < 1)
                                maxSeverity = 1;
                            break;
                        case States.BS_Alarm:
                            s = " Тампер открыт";
                            if (maxSeverity < 1)
                                maxSeverity = 1;
                            break;

                    }
                    
                    // Each entry is a leading space, the text and a trailing comma.
                    sb.Append(s);
                    sb.Append(",");
                }
            }
                
            // No set bits leaves the builder empty, so the all-normal text is shown.
            if (sb.Length == 0)
                sb.Append("Все нормально");
            else
            {
                // Otherwise trims the first entry's leading space and the final comma: two entries
                // "A" and "B" give " A, B," which becomes "A, B".
                sb.Remove(0, 1);
                sb.Remove(sb.Length - 1, 1);
            }
            _label.Text = sb.ToString();

            // Colors by severity: yellow for 1, orange-red for 2, dark red with white text for 3.
            // Level 0 restores the default control colors, so clearing all flags brings back the
            // normal look.
            switch (maxSeverity)
            {
                case 1:
                    _label.BackColor = Color.Yellow;
                    _label.ForeColor = Color.Black;
                    break;
                case 2:
                    _label.BackColor = Color.OrangeRed;
                    _label.ForeColor = Color.Black;
                    break;
                case 3:
                    _label.BackColor = Color.DarkRed;
                    _label.ForeColor = Color.White;
                    break;
                default:
                    _label.BackColor = Control.DefaultBackColor;
                    _label.ForeColor = Control.DefaultForeColor;
                    break;
            }
        }
    }
}
