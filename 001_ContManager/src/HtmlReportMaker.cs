/*
 * Builds a configuration report as an HTML document through XmlDocument and saves it to a file.
 * MakeHTMLReport drives the flow: InitOuputFile creates the head and returns BODY, and
 * CreateTextTitle and CreateTableHeader append to that body. CreateTableItem then appends one row
 * per object taken from ConfiguratorUI.MainManager. Each row holds the object's index as a system
 * code, the index drawn as two eight-character bit patterns, and the escaped name, comment and
 * additional info.
 */
using System;
using System.Xml;

namespace ContManager
{
    class HtmlReportMaker
    {
        /// <summary>
        /// Создает заголовочную часть выходного xml-документа.
        /// </summary>
        /// <param name="doc">Создаваемый документ.</param>
        public XmlNode InitOuputFile(XmlDocument doc)
        {
            // Elements are built through XmlDocument, so the output is well-formed markup and HTML
            // becomes the document root.
            XmlNode HTML = doc.CreateNode(XmlNodeType.Element, "HTML", null);
            doc.AppendChild(HTML);

            XmlNode HEAD = doc.CreateNode(XmlNodeType.Element, "HEAD", null);
            HTML.AppendChild(HEAD);

            XmlNode META = doc.CreateNode(XmlNodeType.Element, "META", null);
            HEAD.AppendChild(META);
            META.Attributes.Append(doc.CreateAttribute("http-equiv"));
            META.Attributes["http-equiv"].Value = "content-type";
            META.Attributes.Append(doc.CreateAttribute("content"));
            META.Attributes["content"].Value = "text/html; charset=UTF-8";

            XmlNode TITLE = doc.CreateNode(XmlNodeType.Element, "TITLE", null);
            HEAD.AppendChild(TITLE);
            TITLE.InnerText = "Конфигурация системы";

            XmlNode BODY = doc.CreateNode(XmlNodeType.Element, "BODY", null);
            HTML.AppendChild(BODY);
            BODY.Attributes.Append(doc.CreateAttribute("style"));
            BODY.Attributes["style"].Value = "font-family: Arial, Tahoma, Verdana, sans-serif";


            XmlNode STYLE = doc.CreateNode(XmlNodeType.Element, "STYLE", null);
            BODY.AppendChild(STYLE);
            STYLE.InnerText = ".tbl {border-color: Black;  border-collapse: collapse;}";

            XmlNode title = doc.CreateNode(XmlNodeType.Element, "P", null);
            BODY.AppendChild(title);
            title.Attributes.Append(doc.CreateAttribute("style"));
            title.Attributes["style"].Value = "font-size: 10px;";
            // The version of the running assembly and the local time of generation are stamped at
            // the top of the report.
            title.InnerText = "Версия конфигуратора: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            title = doc.CreateNode(XmlNodeType.Element, "P", null);
            BODY.AppendChild(title);
            title.Attributes.Append(doc.CreateAttribute("style"));
            title.Attributes["style"].Value = "font-size: 10px;";
            title.InnerText = "Время создания: " + DateTime.Now.ToShortTimeString() + " " + DateTime.Now.ToShortDateString();

            // Callers append all further content to this BODY node.
            return BODY;
        }

        /// <summary>
        /// Создает заголовок документа.
        /// </summary>
        /// <param name="doc">Докуемнт.</param>
        /// <param name="body">Тело документа.</param>
        /// <param name="title">Текст заголовка.</param>
        private void CreateTextTitle(XmlDocument doc,
                                     XmlNode body,
                                     string title,
                                     bool alignCenter)
        {
            // Every title is a 20px paragraph; alignCenter adds the align attribute.
            XmlNode para = doc.CreateNode(XmlNodeType.Element, "P", null);
            body.AppendChild(para);
            para.Attributes.Append(doc.CreateAttribute("style"));
            para.Attributes["style"].Value = "font-size: 20px;";
            para.InnerText = title;

            if (alignCenter)
            {
                para.Attributes.Append(doc.CreateAttribute("align"));
                para.Attributes["align"].Value = "center";
            }
        }

        /// <summary>
        /// Characters GenerateLedsString uses for set and clear bits.
        /// </summary>
        private string KOneSIgn = "*";
        private string KZeroSign = "o";

        /// <summary>
        /// Создает заголовочную часть таблицы
        /// </summary>
        /// <param name="doc">Докумен.</param>
        /// <param name="body">Тело документа.</param>
        /// <param name="title">Заголовок таблицы.</param>
        /// <param name="columns">Массив заголовков колонок.</param>
        /// <param name="cl_width">Массив ширин колонок (в процентах от ширины таблицы).</param>
        /// <param name="cl_count">Количество элементов в массивах.</param>
        /// <returns></returns>
        public XmlNode CreateTableHeader(XmlDocument doc,
                                         XmlNode body,
                                         string title,
                                         string[] columns,
                                         int[] cl_width,
                                         int cl_count)
        {
            XmlNode table = doc.CreateNode(XmlNodeType.Element, "TABLE", null);
            body.AppendChild(table);

            // Атрибут tabel
            table.Attributes.Append(doc.CreateAttribute("class"));
            table.Attributes["class"].Value = "tbl";
            // Аттрибуты border
            table.Attributes.Append(doc.CreateAttribute("width"));
            table.Attributes["width"].Value = "100%";
            table.Attributes.Append(doc.CreateAttribute("border"));
            table.Attributes["border"].Value = "1";

            // Заголовок таблицы.
            XmlNode tr = doc.CreateNode(XmlNodeType.Element, "TR", null);
            // The first row is one bold title cell stretched across the table.
            table.AppendChild(tr);
            XmlNode td = doc.CreateNode(XmlNodeType.Element, "TD", null);
            tr.AppendChild(td);
            td.Attributes.Append(doc.CreateAttribute("class"));
            td.Attributes["class"].Value = "tbl";
            td.Attributes.Append(doc.CreateAttribute("style"));
            td.Attributes["style"].Value = "font-size: 16px;";
            td.Attributes.Append(doc.CreateAttribute("align"));
            td.Attributes["align"].Value = "center";
            td.Attributes.Append(doc.CreateAttribute("colspan"));
            td.Attributes["colspan"].Value = cl_count.ToString() + "%";
            XmlNode burl = doc.CreateNode(XmlNodeType.Element, "B", null);
            td.AppendChild(burl);
            burl.InnerText = title;

            // Строка заголовков колонок. //
            tr = doc.CreateNode(XmlNodeType.Element, "TR", null);
            table.AppendChild(tr);

            // One header cell per column, with its width taken from cl_width as a percentage.
            // cl_width and columns need at least cl_count entries, or indexing throws.
            for (int i = 0; i < cl_count; i++)
            {
                td = doc.CreateNode(XmlNodeType.Element, "TD", null);
                tr.AppendChild(td);
                td.Attributes.Append(doc.CreateAttribute("class"));
                td.Attributes["class"].Value = "tbl";
                td.Attributes.Append(doc.CreateAttribute("width"));
                td.Attributes["width"].Value = cl_width[i].ToString() + "%";
                td.Attributes.Append(doc.CreateAttribute("align"));
                td.Attributes["align"].Value = "center";

                // The first heading spans two cells because data rows carry one more cell than
                // there are headings. The system code and the bit pattern both sit under it, as
                // with 4 headings over 5 data cells in MakeHTMLReport.
                if (i == 0)
                {
                    td.Attributes.Append(doc.CreateAttribute("colspan"));
                    td.Attributes["colspan"].Value = "2";
                }

                td.InnerText = columns[i];
            }
            return table;

        }

        /// <summary>
        /// Создает строку таблицы.
        /// </summary>
        /// <param name="doc">Документ.</param>
        /// <param name="table">Таблица.</param>
        /// <param name="columns">Массив строк таблицы.</param>
        /// <param name="cl_count">Количество элементов в массиве.</param>
        public void CreateTableItem(XmlDocument doc,
                                    XmlNode table,
                                    string[] columns,
                                    string[] styles,
                                    int cl_count)
        {
            XmlNode tr = doc.CreateNode(XmlNodeType.Element, "TR", null);
            table.AppendChild(tr);

            for (int i = 0; i < cl_count; i++)
            {
                XmlNode td = doc.CreateNode(XmlNodeType.Element, "TD", null);
                tr.AppendChild(td);
                td.Attributes.Append(doc.CreateAttribute("class"));
                td.Attributes["class"].Value = "tbl";
                if (styles[i] != string.Empty)
                {
                    td.Attributes.Append(doc.CreateAttribute("style"));
                    td.Attributes["style"].Value = styles[i];
                }

                // InnerXml parses the text as markup, so callers pass escaped text or well-formed
                // fragments such as the nobr and br tags from GenerateLedsString. Malformed text
                // throws XmlException.
                td.InnerXml = columns[i];
            }

        }

        public void MakeHTMLReport(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode body = InitOuputFile(doc);

            // Заголовочная часть.
            CreateTextTitle(doc, body, "Название объекта", true);

            // Описание таблицы.
            string[] columns = new string[5] {"Сист.код", "Наименование", "Примечание", "Доп.инфо", null };
            // Four widths for the four headings; the first 7 percent covers both the code cell and
            // the bit-pattern cell.
            int[] cl_width = new int[4] {7, 26, 60, 7 };
            // Only the bit-pattern column gets a style: a small monospace font so the characters
            // line up.
            string[] styles = new string[5] { null, "font-size: 12px; font-family: Courier;", null, null, null };

            // Элементы
            XmlNode table = CreateTableHeader(doc, body, "Элементы", columns, cl_width, 4);

            ObjController o = ConfiguratorUI.MainManager;
            // The columns array is reused for every row, with each entry overwritten before its
            // row is built. Every object must be a DdoManager, or the cast throws.
            for (int i = 0; i < o.GetObjectsCount(); i++)
			{
                DdoManager m = (DdoManager)o.GetObject(i);
                // The index is padded to four digits, e.g. object 7 gives "#0007*".
                columns[0] = "#" + i.ToString("d4") + "*";
                columns[1] = GenerateLedsString(i);
                // Free text is escaped because CreateTableItem parses cells as markup.
                columns[2] = System.Security.SecurityElement.Escape(m.Model.Name);
                columns[3] = System.Security.SecurityElement.Escape(m.Model.Comment);
                columns[4] = System.Security.SecurityElement.Escape(m.Model.AdditionalInfo);

                CreateTableItem(doc, table, columns, styles, 5);
			}

            doc.Save(fileName);
        }

        private string GenerateLedsString(int i)
        {
            // The upper line shows bits 8 to 15 of the index and the lower line bits 0 to 7, each
            // as eight characters with * for 1 and o for 0. For example, index 261 gives
            // "ooooooo*" over "ooooo*o*".
            string leds =Convert.ToString(i / 0x100 % 0x100, 2);
            leds = fillWithZeroes(leds);
            string addr = Convert.ToString(i % 0x100, 2);
            addr = fillWithZeroes(addr);

            leds = leds.Replace("0", KZeroSign).Replace("1", KOneSIgn);
            addr = addr.Replace("0", KZeroSign).Replace("1", KOneSIgn);

            // Each line is wrapped in nobr so the pattern does not break inside it, and br puts
            // the two on separate lines.
            return "<nobr>" + leds + "</nobr><br/><nobr>" + addr + "</nobr>";
        }

        private string fillWithZeroes(string v1)
        {
            // Left-pads to eight characters; longer strings are returned unchanged.
            while (v1.Length < 8)
            {
                v1 = v1.Insert(0, "0");
            }
            return v1;
        }
    }
}
