/*
 * Builds an HTML configuration report as an XmlDocument and saves it to a file. MakeHTMLReport
 * first calls InitOuputFile for the document skeleton and body, then adds a centred title. It next
 * calls CreateTableHeader for a four-column table and CreateTableItem once per object held by
 * MonitorUI.MainManager. Each helper appends to a node it is given, and the header returns its
 * table so that rows land after the header rows.
 */
using System;
using System.Xml;
using System.Reflection;

namespace ContManager
{
    class HtmlReportMaker
    {
        /// <summary>
        /// Creates the HTML root with a UTF-8 content-type META and a TITLE, then a BODY carrying
        /// the font style, the .tbl style rule and two small paragraphs with the executing assembly
        /// version and the current time and date. The BODY is returned so later content is appended
        /// after those paragraphs.
        /// </summary>
        public XmlNode InitOuputFile(XmlDocument doc)
        {
            XmlNode html = doc.CreateNode(XmlNodeType.Element, "HTML", null);
            doc.AppendChild(html);
            XmlNode head = doc.CreateNode(XmlNodeType.Element, "HEAD", null); 
            html.AppendChild(head);
            XmlNode meta=doc.CreateNode(XmlNodeType.Element, "META",null);
            head.AppendChild(meta);
            meta.Attributes.Append(doc.CreateAttribute("http-equiv"));
            meta.Attributes["http-equiv"].Value="content-type";
            meta.Attributes.Append(doc.CreateAttribute("content"));
            meta.Attributes["content"].Value="text/html; charset=UTF-8";
            XmlNode title = doc.CreateNode(XmlNodeType.Element, "TITLE", null);
             head.AppendChild(title);
             title.InnerText="Конфигурация системы";
            XmlNode body = doc.CreateNode(XmlNodeType.Element, "BODY",null); 
             html.AppendChild(body);
             body.Attributes.Append(doc.CreateAttribute("style"));
             body.Attributes["style"].Value="font-family: Arial, Tahoma, Verdana, sans-serif";
            XmlNode tableClass=doc.CreateNode(XmlNodeType.Element, "STYLE",null); 
             body.AppendChild(tableClass);
             // The tbl class is set on every table and cell built below, so they all share this
             // black collapsed border.
             tableClass.InnerText=	".tbl {border-color: Black;  border-collapse: collapse;}";
            XmlNode version=doc.CreateNode(XmlNodeType.Element, "P",null);
            body.AppendChild(version);
            version.Attributes.Append(doc.CreateAttribute("style"));
            version.Attributes["style"].Value = "font-size: 10px;";
            version.InnerText = "Версия конфигуратора: "+Assembly.GetExecutingAssembly().GetName().Version.ToString();
            version = doc.CreateNode(XmlNodeType.Element, "P", null);
            body.AppendChild(version);
            version.Attributes.Append(doc.CreateAttribute("style"));
            version.Attributes["style"].Value = "font-size: 10px;";
            version.InnerText = "Время создания: "+DateTime.Now.ToShortTimeString()+" "+DateTime.Now.ToShortDateString();
            return body;
        }

        /// <summary>
        /// Adds a 20px paragraph with the given text to body, centred only when alignCenter is
        /// true.
        /// </summary>
        void CreateTextTitle(XmlDocument doc, XmlNode body, string title, bool alignCenter)
        {
            XmlNode xtitle = doc.CreateNode(XmlNodeType.Element, "P", null);
            body.AppendChild(xtitle);
            xtitle.Attributes.Append(doc.CreateAttribute("style"));
            xtitle.Attributes["style"].Value = "font-size: 20px;";
            xtitle.InnerText = title;
            if (alignCenter)
            {
                xtitle.Attributes.Append(doc.CreateAttribute("align"));
                xtitle.Attributes["align"].Value = "center";
            }
        }

        /// <summary>
        /// Builds a full-width bordered table whose first row holds one cell with the title and
        /// whose second row holds one header cell per column. Both columns and cl_width need at
        /// least cl_count entries, or indexing throws.
        /// </summary>
        public XmlNode CreateTableHeader(XmlDocument doc, XmlNode body, string title, string[] columns, int[] cl_width, int cl_count)
        {
            
             XmlNode table = doc.CreateNode(XmlNodeType.Element, "TABLE",null);
             body.AppendChild(table);
             table.Attributes.Append(doc.CreateAttribute("class"));
             table.Attributes["class"].Value="tbl";
             table.Attributes.Append(doc.CreateAttribute("width"));
             table.Attributes["width"].Value = "100%";
             table.Attributes.Append(doc.CreateAttribute("border"));
             table.Attributes["border"].Value="1";

             XmlNode line = doc.CreateNode(XmlNodeType.Element, "TR", null);
             table.AppendChild(line);
              XmlNode ele = doc.CreateNode(XmlNodeType.Element, "TD", null);
               line.AppendChild(ele);
                ele.Attributes.Append(doc.CreateAttribute("class"));
                ele.Attributes["class"].Value="tbl";
                ele.Attributes.Append(doc.CreateAttribute("style"));
                ele.Attributes["style"].Value = "font-size: 16px;";
                ele.Attributes.Append(doc.CreateAttribute("align"));
                ele.Attributes["align"].Value="center";
                ele.Attributes.Append(doc.CreateAttribute("colspan"));
                ele.Attributes["colspan"].Value=cl_count.ToString()+"%";
                 XmlNode line_t = doc.CreateNode(XmlNodeType.Element, "TR", null);
                 ele.AppendChild(line_t);
                  line_t.InnerText=title;
            

             line = doc.CreateNode(XmlNodeType.Element, "TR", null);
             table.AppendChild(line);
             for(int i=0; i<cl_count; i++)
             {
                 ele = doc.CreateNode(XmlNodeType.Element, "TD", null);
                 line.AppendChild(ele);
                  ele.Attributes.Append(doc.CreateAttribute("class"));
                  ele.Attributes["class"].Value="tbl";
                  ele.Attributes.Append(doc.CreateAttribute("width"));
                  ele.Attributes["width"].Value=cl_width[i].ToString();
                  ele.Attributes.Append(doc.CreateAttribute("align"));
                  ele.Attributes["align"].Value="center";
                  ele.InnerText=columns[i];
             }

             // The table is returned so CreateTableItem can append data rows after the two header
             // rows.
             return table;

        }

        /// <summary>
        /// Appends one row of cl_count plain cells; as with the header, columns needs at least
        /// cl_count entries.
        /// </summary>
        public void CreateTableItem(XmlDocument doc, XmlNode table, string[] columns, int cl_count)
        {
             

             XmlNode line = doc.CreateNode(XmlNodeType.Element, "TR", null);
             table.AppendChild(line);
             for(int i=0; i<cl_count; i++)
             {
               XmlNode ele = doc.CreateNode(XmlNodeType.Element, "TD", null);
                 line.AppendChild(ele);
                  ele.Attributes.Append(doc.CreateAttribute("class"));
                  ele.Attributes["class"].Value="tbl";
                  ele.InnerText=columns[i];
             }
        }

        /// <summary>
        /// Builds the whole report in memory and saves it to fileName only at the end, so nothing
        /// is written if building throws.
        /// </summary>
        public void MakeHTMLReport(string fileName)
        {
            XmlDocument outputdoc = new XmlDocument();
            XmlNode body = InitOuputFile(outputdoc);

            CreateTextTitle(outputdoc, body, "Название объекта", true);

            string[] list=new string[4];
            list[0]="Сист.код";
            list[1]="Наименование";
            list[2]="Примечание";
            list[3]="Доп.инфо";
            int[] wid=new int[4];
            wid[0]=7;
            wid[1]=26;
            wid[2]=60;
            wid[3]=7;
            XmlNode div = CreateTableHeader(outputdoc, body, "Элементы", list, wid, 4);

            // Every object in MainManager is cast to DdoManager, so an object of any other type
            // makes the cast throw.
            ObjController controller = MonitorUI.MainManager;
            for(int i=0; i<controller.GetObjectsCount(); i++)
            {
                DdoManager m = (DdoManager)controller.GetObject(i);
                // The code column is the object's position padded to four digits, so index 7 gives
                // "#0007*".
                list[0]="#"+i.ToString("d4")+"*";
                list[1]=m.Model.Name;
                list[2]=m.Model.Comment;
                list[3] = m.Model.AdditionalInfo;
                // Reusing list for every row works because CreateTableItem copies each string into
                // the cell text at once.
                CreateTableItem(outputdoc, div, list, 4);
            }

            // XmlDocument.Save replaces any existing file with this name.
            outputdoc.Save(fileName);
        }

    }
}
