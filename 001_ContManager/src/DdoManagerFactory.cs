/*
 * Builds a DdoManager from an XML device description. Create links a new DdoModel and ElementView
 * to the manager held by the factory, then InitFromXml loads the file and fills both. Before any
 * section is read, PreProcess expands _repeat blocks and then splices in _include files. The
 * sections are then handled in document order: Channels builds the input and output port trees
 * together with their folder views, while the other sections set static data, visual settings,
 * parameters, scripts and commands. Folders with a propGroup attribute are recorded so that a
 * later ParamGroup of that name can be attached to the folder's port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Drawing;


namespace ContManager
{
    /// <summary>
    /// Holds one DdoManager for its whole life: the constructor creates it, and Create and every
    /// parse helper write into that same instance through manager.Model and manager.View.
    /// </summary>
    class DdoManagerFactory
    {
        private DdoManager manager = null;
        /// <summary>
        /// ResultProc given to input channels that have no result attribute; InitFromXml resets it
        /// on each Inputs section before the channels under it are parsed.
        /// </summary>
        private UInt16 defResultProc = 0;
        /// <summary>
        /// Links a folder's propGroup name to that folder's port. ParseFolder fills it while
        /// Channels are parsed, and ParseParamGroup reads it to set the port's PropertyGroup, so
        /// the link only forms when Channels comes before SpecificSection. A repeated propGroup
        /// value makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, Port> propGrpChannelMap = new Dictionary<string, Port>();

        /// <summary>
        /// Preprocessor vocabulary: &lt;_include src params&gt; splices in another description,
        /// &lt;_repeat start count var&gt; copies its content with $var (default $repeat) replaced
        /// by a counter, and ';' separates include parameters and tag lists.
        /// </summary>
        private string KIncludeTag = "_include";
        private string KRepeatTag = "_repeat";
        private string KSrcAttr = "src";
        private string KParamsAttr = "params";
        private string KStartAttr = "start";
        private string KCountAttr = "count";
        private string KVarAttr = "var";
        private string KDefaultRepeatReplace = "repeat";
        private string KParamsSeparator = ";";


        /// <summary>
        /// Only the manager is built here; its model and view are created and attached in Create.
        /// </summary>
        public DdoManagerFactory(string filePath)
        {
            manager = new DdoManager(filePath);
        }

        public DdoManager Create(Point position, string filePath)
        {
            // Model, view and manager are linked both ways before parsing, because InitFromXml and
            // its helpers reach the model and the folder views only through manager.Model and
            // manager.View.
            DdoModel model = new DdoModel();
            model.Manager = manager;
            manager.Model = model;


            ElementView view = new ElementView(model);
            view.Manager = manager;
            manager.View = view;
            view.MoveTo(position);
            view.Model = model;
          

            // Any exception from loading or parsing, such as malformed XML, a missing required
            // attribute or a bad number, is reported with the file path and yields null;
            // manager.Create and the menu setup then never run for this manager.
            try
            {
                InitFromXml(filePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка в описании: \n" + filePath + "\n" + ex.Message);
                return null;
            }

          
            manager.Create();

            manager.AddMenuItem("Изменить маску", new EventHandler(manager.ChangeMaskMenu_Click));
            manager.FillBaseMenu();

            return manager;
        }

        /// <summary>
        /// Loads the description, preprocesses it and dispatches each root child by element name,
        /// skipping unknown names. Sections run in document order, which matters because
        /// VisualProperties and SpecificSection look up things that the Channels section creates.
        /// </summary>
        public void InitFromXml(string file)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;

            string fullFileName = PathTools.FormFullDescriptionFileName(file);
            // Comments are dropped by the reader settings, and with both resolvers set to null no
            // external DTD or entity is fetched while loading.
            XmlTextReader textReader = new XmlTextReader(fullFileName);
            textReader.XmlResolver = null;
            XmlReader reader = XmlReader.Create(textReader, settings);
            XmlDocument descrDoc = new XmlDocument();
            descrDoc.XmlResolver = null;
            descrDoc.Load(reader);
            // Load has already read the whole file into descrDoc, so the reader can be closed
            // before the tree is preprocessed.
            textReader.Close();
            // Rewrites the tree in place, so the section loop below works on the expanded content.
            PreProcess(descrDoc.DocumentElement, descrDoc);
            XmlNodeList rootChannelNode = descrDoc.DocumentElement.ChildNodes;
            // Ищем главные секции Inputs, Outputs, OutputTemplate
            foreach (XmlNode node in rootChannelNode)
            {                
                if (node.Name.Equals("StaticSection"))
                {
                    ParseStaticSection(node);
                }
                else if (node.Name.Equals("VisualProperties"))
                {
                    // Rearrange entries find views by name inside the input and output folders, so
                    // they only take effect if Channels appears earlier in the file.
                    ParseVisualProperties(node);
                }
                else if (node.Name.Equals("Channels"))
                {
                    // Зашли в секцию каналов
                    foreach (XmlNode cnlNode in node)
                    {
                        // Each Inputs section resets the default result to 0xFA50 and may override
                        // it with a hex defaultResult attribute, e.g. "1F" gives 31; an empty
                        // attribute keeps 0xFA50.
                        if (cnlNode.Name.Equals("Inputs"))
                        {
                            // Обнаружили секцию входов
                            // Готовим по умолчанию результат подтвержденных пакетов - все кроме всплывших таймаутов
                            defResultProc = 0xFA50;
                            // Если указно целочисленное значение для результата подтвержденного пакета по умолчанию - парсим его
                            if ( (cnlNode.Attributes["defaultResult"] != null) && (cnlNode.Attributes["defaultResult"].Value.CompareTo(string.Empty) != 0) )
                            {
                                defResultProc = System.Convert.ToUInt16(cnlNode.Attributes["defaultResult"].Value, 16);
                            }
                            // Парсим все это дерьмо
                            ParseFolderRec(cnlNode, manager.Model.Inputs, manager.View.InputFolder, LinkDirection.ELeft);
                        }
                        else if (cnlNode.Name.Equals("OutputTemplate"))
                        {
                            // Обнаружили описание выходного порта
                            string outputName = cnlNode.Attributes["name"].Value;
                            // The template is a standalone OutputPort stored on the model and not
                            // added to any folder; a missing name attribute throws a
                            // NullReferenceException, which Create catches and reports.
                            OutputPort templ = new OutputPort(manager.Model, outputName);
                            if (cnlNode.Attributes["tag"] != null) templ.AddTags(GetParamsList(cnlNode.Attributes["tag"].Value));
                            if (cnlNode.Attributes["defaultPoint"] != null) templ.PointDescription = cnlNode.Attributes["defaultPoint"].Value;
                            manager.Model.OutputTemplate = templ;

                        }
                        else if (cnlNode.Name.Equals("Outputs"))
                        {                            
                            // count="var" marks the number of outputs as variable and adds an
                            // OutputCountFlag property; any other count value is ignored.
                            if (cnlNode.Attributes["count"] != null)
                                if (cnlNode.Attributes["count"].Value.Equals("var"))
                                {
                                    manager.Model.VariableOutputsCount = true;
                                    manager.Model.Properties.Add(new OutputCountFlag(manager.Model));
                                }
                            ParseFolderRec(cnlNode, manager.Model.Outputs, manager.View.OutputFolder, LinkDirection.ERight);
                        
                            // Taken right after the Outputs tree is parsed, so it records the size
                            // of manager.Model.Outputs as the file describes it.
                            manager.Model.MinimalOutputsCount = manager.Model.Outputs.Count;

                                
                        }
                        
                    }                  
                }
                else if (node.Name.Equals("SpecificSection"))
                {   // Парсим параметры
                    // Parameters, configuration data and scripts; ParamGroup names in this section
                    // are matched against propGroup folders already seen in Channels.
                    ParseFlags(node);
                }
                else if (node.Name.Equals("Commands"))
                {
                    // Парсим команды
                    ParseCommands(node);
                }
            }
        }

        /// <summary>
        /// Walks one level of a Channels subtree and recurses into Folder elements. dir selects the
        /// kind of port: ERight builds outputs and ELeft builds inputs. folder is the model port
        /// that receives new channels, and fldrv is the view that shows them; the two trees differ
        /// only for virtual folders and hidden channels.
        /// </summary>
        private void ParseFolderRec(XmlNode ioNode, Port folder, FolderView fldrv, LinkDirection dir)
        {
            bool hidden;
            foreach (XmlNode cnlNode in ioNode)
            {
                if (cnlNode.Name.CompareTo("Channel") == 0) //Канал
                {
                    // Создаем входной канал или выходной канал
                    if (dir == LinkDirection.ERight)
                    {
                        // Создаем выходной порт
                        OutputPort output = ParseOutput(cnlNode);
                        // A channel joins the model even when it is hidden; hidden only decides
                        // whether a view is created.
                        folder.Add(output);

                        hidden = false; // marker
                        if (cnlNode.Attributes["hidden"] != null)
                        {
                            // hidden is parsed as an integer: any nonzero value such as 1 hides
                            // the channel, 0 or a missing attribute shows it, and non-numeric text
                            // makes int.Parse throw.
                            hidden = int.Parse(cnlNode.Attributes["hidden"].Value) != 0;
                        }
                        if (!hidden)
                        {
                            OutputPortView view = new OutputPortView(output.ModelName, output);
                            output.Visible = true;
                            fldrv.AddPort(view);
                        }
                    }
                    else
                    {
                        // Создаем входной порт
                        InputPort input = ParseInputChannel(defResultProc, cnlNode);
                        // Input channels take the result default of the enclosing Inputs section,
                        // held in defResultProc.
                        folder.Add(input);

                        hidden = false; // marker
                        if (cnlNode.Attributes["hidden"] != null)
                        {
                            hidden = int.Parse(cnlNode.Attributes["hidden"].Value) != 0;
                        }
                        if (!hidden)
                        {
                            InputPortView view = new InputPortView(input.ModelName, input);
                            input.Visible = true;
                            fldrv.AddPort(view);
                        }
                    }
                }
                else if (cnlNode.Name.CompareTo("Folder") == 0)
                {
                    // Разбираем папку

                    bool _virtual = true;
                    // Folders are virtual unless virtual="false": a virtual folder still gets its
                    // own view, but its channels go into the parent model port, so the model stays
                    // flat while the view is nested.
                    if (cnlNode.Attributes["virtual"] != null)
                    {
                        _virtual = bool.Parse(cnlNode.Attributes["virtual"].Value);
                    }

                    // ParseFolder builds the folder's port and view together; for a virtual folder
                    // that port is left out of the model tree.
                    FolderView subfldr = ParseFolder(cnlNode, dir);
                    fldrv.AddFolder(subfldr);
                    if (!_virtual)
                        folder.Add(subfldr.Channel);

                    // Recursion continues with the parent port for virtual folders and with the
                    // folder's own port otherwise, always using the new subfolder view.
                    ParseFolderRec(cnlNode, _virtual ? folder : subfldr.Channel, subfldr, dir);
                }
                else if (cnlNode.Name.CompareTo("SetFolder") == 0)
                {
                    // A SetFolder adds a group of folders switched by one property; see
                    // ParseSetFolder.
                    ParseSetFolder(folder, fldrv, dir, cnlNode);
                }
            }
        }

        /// <summary>
        /// Builds a PortSetFolder, constructed with "!", under folder and ties it to a
        /// SetFolderFlag whose values are the names of the child folders, indexed 0, 1, 2 in
        /// document order. Each child must be a Folder element with a name attribute, because
        /// ParseFolder returns null for other elements and subfldr.Channel then throws.
        /// </summary>
        private void ParseSetFolder(Port folder, FolderView fldrv, LinkDirection dir, XmlNode channelNode)
        {
            PortSetFolder _set = new PortSetFolder(manager.Model, "!");
            _set.Visible = true;

            folder.Add(_set);

            SetFolderFlag flag = null;

            string flagName = channelNode.Attributes["name"].Value;
            CustomFlag _flag = manager.Model.Properties.FindByName(flagName);
            // SetFolder elements that share a name share one flag: if a property of exactly type
            // SetFolderFlag with that name exists, this set is added to it instead of creating a
            // new flag, and category is read only when the flag is created.
            if (_flag != null && _flag.GetType() == typeof(SetFolderFlag))
            {
                flag = (SetFolderFlag)_flag;
                flag.AddFolder(_set);
            }
            else
            {
                flag = new SetFolderFlag(_set, manager.Model);
                flag.Name = flagName;
                if (channelNode.Attributes["category"] != null) flag.Category = channelNode.Attributes["category"].Value;

                manager.Model.Properties.Add(flag);
            }
            
            string def = string.Empty;
            if (channelNode.Attributes["default"] != null) def = channelNode.Attributes["default"].Value;

            // index is the position among the element's children, e.g. children Fast and Slow
            // become values Fast at 0 and Slow at 1.
            int index = 0;
            foreach (XmlNode subNode in channelNode)
            {
                flag.AddValue(subNode.Attributes["name"].Value, index);


                FolderView subfldr = ParseFolder(subNode, dir);
                fldrv.AddFolder(subfldr);
                // Child folders always join the set as real ports; their virtual attribute is not
                // read here.
                _set.Add(subfldr.Channel);
                
                ParseFolderRec(subNode, subfldr.Channel, subfldr, dir);
                index++;
            }

            // Without a default attribute, the flag starts at its first possible value.
            if (def != string.Empty) flag.Value = def;
            else flag.Value = (string)flag.GetPossibleValues()[0];
            
        }

        /// <summary>
        /// Applies the colors and the type name to the element view when those attributes exist,
        /// then handles each Rearrange child.
        /// </summary>
        private void ParseVisualProperties(XmlNode nodeTp)
        {
            if (nodeTp.Attributes["BaseColor"] != null)
            {
                manager.View.RectangleColor = ColorUtils.StringToColor(nodeTp.Attributes["BaseColor"].Value);
            }
            if (nodeTp.Attributes["BaseNameColor"] != null)
            {
                manager.View.ModelNameColor = ColorUtils.StringToColor(nodeTp.Attributes["BaseNameColor"].Value);
            }
            if (nodeTp.Attributes["BaseName"] != null)
            {
                manager.View.ObjectTypeName = nodeTp.Attributes["BaseName"].Value;
            }

            // Перетасовки сделаем позже
            foreach (XmlNode cnlNode in nodeTp)
            {
                if (cnlNode.Name.CompareTo("Rearrange") == 0)
                {
                    ParseNodesRearrange(cnlNode);
                }
            }
        }

        /// <summary>
        /// Reorders views inside one folder: listed names move to the front in the listed order,
        /// and the rest keep their order after them. E.g. with views A,B,C,D and entries C then A,
        /// C goes to slot 0 and A to slot 1, giving C,A,B,D. Names that are not found are skipped
        /// and take no slot.
        /// </summary>
        private void ParseNodesRearrange(XmlNode rearrangeNode)
        {
            if (rearrangeNode.Attributes["folder"] == null) return;
            string folder = rearrangeNode.Attributes["folder"].Value;
            FolderView f = null;
            // Inputs and Outputs mean the top folders. Any other name is searched among the input
            // views first, then the output views, and if it names a view that is not a folder, the
            // cast throws.
            if (folder == "Inputs")
            {
                f = manager.View.InputFolder;
            }
            else if (folder == "Outputs")
            {
                f = manager.View.OutputFolder;
            }
            else
            {
                f = (FolderView)manager.View.InputFolder.GetViewByName(folder);
                if (f == null) f = (FolderView)manager.View.OutputFolder.GetViewByName(folder);
            }
            if (f != null)
            {
                int order = 0;                
                BaseObjectView temp;
                foreach (XmlNode cnlNode in rearrangeNode)
                {
                    if (cnlNode.Attributes["name"] != null)
                    {
                        temp = f.GetViewByName(cnlNode.Attributes["name"].Value);
                        if (temp != null)
                        {
                            f.Remove(temp);
                            f.Insert(order, temp);
                            order++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies device-level values into the manager and the model; unknown children are ignored,
        /// and a later duplicate overwrites an earlier one.
        /// </summary>
        private void ParseStaticSection(XmlNode phList)
        {

            foreach (XmlNode phNode in phList.ChildNodes)
            {

                if (phNode.Name.Equals("Name"))
                {
                    // Обнаружили имя устройства - парсим его
                    manager.Name = phNode.InnerText;
                }
                else if (phNode.Name.Equals("Type"))
                {
                    manager.Model.ModelName = phNode.InnerText;
                }
                else if (phNode.Name.Equals("MaxCount"))
                {
                    // Обнаружили ограничение на число объектов в одной КС - парсим его
                    manager.MaxCount = System.Convert.ToInt32(phNode.InnerText);
                }
                else if (phNode.Name.Equals("ID"))
                {
                    manager.Model.UnitType = phNode.InnerText;
                }
                else if (phNode.Name.Equals("Mask"))
                {
                    // Mask is hex, e.g. "FF" gives 255; without a visibility attribute, the
                    // visibility mask equals the mask itself.
                    manager.Model.UnitMask = System.Convert.ToUInt32(phNode.InnerText, 16);
                    if (phNode.Attributes["visibility"] != null)
                    {
                        manager.Model.UnitMaskVisibility = System.Convert.ToUInt32(phNode.Attributes["visibility"].Value, 16);
                    }
                    else
                    {
                        manager.Model.UnitMaskVisibility = manager.Model.UnitMask;
                    }
                }
                else if (phNode.Name.Equals("UnitInfo"))
                {
                    // UnitInfo is hex and must fit in 16 bits, otherwise Convert.ToUInt16 throws
                    // an OverflowException.
                    manager.Model.UnitInfo = System.Convert.ToUInt16(phNode.InnerText, 16);
                }
            }
        }

        /// <summary>
        /// Creates the port and view for a Folder element and returns null for any other element.
        /// The defaults are the name "**FLDR", visible and minimized. Input folders get an
        /// InputPort; output folders get an OutputPort that can also carry named, strIdx and
        /// strOffset settings.
        /// </summary>
        private FolderView ParseFolder(XmlNode channelNode, LinkDirection dir)
        {
            FolderView ret = null;
            if (channelNode.Name != "Folder") return ret;
            
            string fldrName = "**FLDR";            
            if (channelNode.Attributes["name"] != null)
                fldrName = channelNode.Attributes["name"].Value;

            bool fldrVisible = true;
                if (channelNode.Attributes["visible"] != null)
                    fldrVisible = bool.Parse(channelNode.Attributes["visible"].Value);

            FolderState state = FolderState.EMinimized;
                if (channelNode.Attributes["minimized"] != null)
                {
                    // minimized="false" opens the folder fully, while "true" or a missing
                    // attribute keeps it minimized.
                    state = bool.Parse(channelNode.Attributes["minimized"].Value) ? FolderState.EMinimized : FolderState.EFull;
                }
                    
                if (dir == LinkDirection.ELeft)
                {
                    InputPort fldr = new InputPort(manager.Model, fldrName, true);
                    ret = new InputFolderView(fldr);
                }
                else
                { 
                    OutputPort fldr = new OutputPort(manager.Model, fldrName, true);
                    if (channelNode.Attributes["named"] != null)
                    {
                        fldr.Named = bool.Parse(channelNode.Attributes["named"].Value);
                    }
                    // strIdx and strOffset are applied after named, so either one forces Named to
                    // true even when named="false" is given.
                    if (channelNode.Attributes["strIdx"] != null)
                    {
                        fldr.StrIdx = int.Parse(channelNode.Attributes["strIdx"].Value);
                        fldr.Named = true;
                    }
                    if (channelNode.Attributes["strOffset"] != null)
                    {
                        fldr.StrOffset = int.Parse(channelNode.Attributes["strOffset"].Value);
                        fldr.Named = true;
                    }
                    ret = new OutputFolderView(fldr);
                }

                ret.Visible = fldrVisible;
                ret.State = state;

            // Recorded for ParseParamGroup, which later attaches the group of this name to the
            // folder's port.
            if (channelNode.Attributes["propGroup"] != null)
            {
                propGrpChannelMap.Add(channelNode.Attributes["propGroup"].Value, ret.Channel);
            }

            // index and offset set the port's CompileIndex and CompileOffset as integers; channels
            // read the same attributes.
            if (channelNode.Attributes["index"] != null)
            {
                ret.Channel.CompileIndex = int.Parse(channelNode.Attributes["index"].Value);
            }
            if (channelNode.Attributes["offset"] != null)
            {
                ret.Channel.CompileOffset = int.Parse(channelNode.Attributes["offset"].Value);
            }

            return ret;
        }

        /// <summary>
        /// Repeats run before includes, so a _repeat can contain _include elements that are copied
        /// and then each expanded, while a _repeat brought in by an included file is not expanded.
        /// </summary>
        private void PreProcess(XmlNode node, XmlDocument descrDoc)
        {
            PreProcessRepeats(node, descrDoc);
            PreProcessIncludes(node, descrDoc);
        }

        /// <summary>
        /// Expands each _repeat child of node into copies of its content placed where the _repeat
        /// stood, then recurses. The defaults are start 1, count 1 and variable $repeat. E.g.
        /// start="3" count="2" var="n" yields the content twice, first with $n replaced by 3 and
        /// then by 4; count="0" simply removes the element.
        /// </summary>
        private void PreProcessRepeats(XmlNode node, XmlDocument descrDoc)
        {
            if (node == null) return;

            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode curNode = node.ChildNodes[i];
                if (curNode.Name.CompareTo(KRepeatTag) == 0)
                {
                    int start = 1;
                    if (curNode.Attributes[KStartAttr] != null) start = int.Parse(curNode.Attributes[KStartAttr].Value);
                    int stop = start + 1;
                    // stop is exclusive: start 3 with count 2 gives stop 5, so the counters are 3
                    // and 4.
                    if (curNode.Attributes[KCountAttr] != null) stop = start + int.Parse(curNode.Attributes[KCountAttr].Value);

                    string replace = "$";
                    if (curNode.Attributes[KVarAttr] != null) replace += curNode.Attributes[KVarAttr].Value;
                    else replace += KDefaultRepeatReplace;

                    string innerXML = curNode.InnerXml;
                    StringBuilder sb = new StringBuilder(innerXML.Length * (stop - start));

                    for (; start < stop; start++)
                    {
                        // This is plain text replacement over the serialized XML, so the
                        // placeholder is also replaced inside attribute values and nested
                        // elements.
                        sb.Append(innerXML.Replace(replace, start.ToString()));
                    }

                    // Evaluates each {expr} in the expanded text with ExpressionCalc.Calc and
                    // writes the integer result in its place, e.g. "{2*3}" becomes "6".
                    // Expressions that still hold a '$' are left as they are, so a nested _repeat
                    // can substitute its own variable into them first.
                    int start_open = -1, stop_close = -1;
                    string expr;
                    do
                    {
                        start_open = sb.ToString().IndexOf('{', start_open + 1);
                        if ((start_open >= 0) && (start_open < sb.Length)) stop_close = sb.ToString().IndexOf('}', start_open + 1);
                        if ((start_open >= 0) && (stop_close > start_open))
                        {
                            expr = sb.ToString().Substring(start_open+1, stop_close - start_open - 1);
                            if (!expr.Contains("$"))
                            {
                                int calculated = ExpressionCalc.Calc(expr);
                                sb.Remove(start_open, stop_close - start_open + 1);
                                sb.Insert(start_open, calculated);
                            }
                        }
                    } while (start_open > 0);

                    // Assigning InnerXml parses the expanded text, which must be well-formed
                    // element content, into child nodes of the _repeat element.
                    curNode.InnerXml = sb.ToString();

                    XmlNode afterNode = curNode;
                    bool firstImportedNode = true;
                    XmlNode retNode = null;
                    // Clones are inserted one after another behind the _repeat element so they
                    // keep their order; retNode remembers the first clone and stays null when the
                    // expansion produced no nodes.
                    foreach (XmlNode child in curNode.ChildNodes)
                    {
                        XmlNode newNode = child.CloneNode(true);
                        afterNode = node.InsertAfter(newNode, afterNode);

                        if (firstImportedNode)
                        {
                            retNode = afterNode;
                            firstImportedNode = false;
                        }
                    }

                    node.RemoveChild(curNode);
                    curNode = retNode;
                    // After the removal, the first clone sits at index i. The recursive call below
                    // handles its subtree, and i-- makes the loop visit that index again, so a
                    // clone that is itself a _repeat is expanded on the next pass.
                    i--;
                }
                PreProcessRepeats(curNode, descrDoc);
            }
        }

        /// <summary>
        /// Replaces each _include child of node with the children of the root element of the named
        /// file, read from PathTools.DescriptionsFolder. The included root must have the same
        /// element name as node, otherwise an XmlException is thrown, which Create reports. An
        /// _include without src is left in the tree.
        /// </summary>
        private void PreProcessIncludes(XmlNode node, XmlDocument descrDoc)
        {
            if (node == null) return;

            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode curNode = node.ChildNodes[i];
                if (curNode.Name.CompareTo(KIncludeTag) == 0)
                {
                    if (curNode.Attributes[KSrcAttr] != null)
                    {
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.IgnoreComments = true;

                        String fileName = PathTools.DescriptionsFolder + curNode.Attributes[KSrcAttr].Value;
                        XmlTextReader textReader = new XmlTextReader(fileName);
                        textReader.XmlResolver = null;
                        XmlReader readerChannelDescr = XmlReader.Create(textReader, settings);
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(readerChannelDescr);
                        textReader.Close();
                        if (doc.DocumentElement.Name.CompareTo(node.Name) != 0)
                            throw new XmlException("Ошибка в обработке include. Не получается включить файл " + fileName);
                        
                        
                        if (curNode.Attributes[KParamsAttr] != null)
                        {
                            // Parameters replace $1, $2 and so on, in order, across the whole
                            // included document; e.g. params="A;B" turns $1 into A and $2 into B.
                            string[] _params = GetParamsList(curNode.Attributes[KParamsAttr].Value);
                            for (int ii = 0; ii < _params.Length; ii++)
                            {
                                string repl = "$" + (ii + 1).ToString();
                                doc.InnerXml = doc.InnerXml.Replace(repl, _params[ii]);
                            }
                        }

                        
                        XmlNodeList cnlNodes = doc.DocumentElement.ChildNodes;

                        XmlNode afterNode = curNode;
                        bool firstImportedNode = true;
                        XmlNode retNode = null;

                        foreach (XmlNode newNode in cnlNodes)
                        {
                            // ImportNode copies the node into descrDoc, which InsertAfter needs
                            // for a node that comes from another document.
                            XmlNode theClone = descrDoc.ImportNode(newNode, true);
                            afterNode = node.InsertAfter(theClone, afterNode);

                            if (firstImportedNode)
                            {
                                retNode = afterNode;
                                firstImportedNode = false;
                            }
                        }

                        node.RemoveChild(curNode);
                        curNode = retNode;
                        // As in PreProcessRepeats, the loop returns to the first imported node, so
                        // an imported node that is itself an _include is expanded on the next
                        // pass.
                        i--;
                    }
                }
                PreProcessIncludes(curNode, descrDoc);
            }
        }

        /// <summary>
        /// Splits a ';'-separated list into trimmed parts after dropping one trailing separator;
        /// e.g. " a; b ;c; " gives a, b and c, and an empty string gives an empty array. Empty
        /// parts between separators are kept, so "a;;b" gives a, an empty string and b.
        /// </summary>
        private string[] GetParamsList(string p)
        {
            if (p == string.Empty) return new string[0];
            p = p.Trim();
            if (p.LastIndexOf(KParamsSeparator) == p.Length - 1)
                p = p.Substring(0, p.Length - 1); // remove trailing separator
            List<string> pptsList = new List<string>(p.Length / 2);
            int finish = 0, start = 0;
            finish = p.IndexOf(KParamsSeparator);
            while (finish != -1)
            {
                pptsList.Add(p.Substring(start, finish - start).Trim());
                start = finish + 1;
                finish = p.IndexOf(KParamsSeparator, start);                    
            }
            pptsList.Add(p.Substring(start).Trim()); // last part of the string
            return pptsList.ToArray();
        }
        
        #region Парсинг каналов

        /// <summary>
        /// Builds an output channel from its attributes, with name required. The tag list becomes
        /// tags, and named, strIdx and strOffset follow the same rule as for output folders. Only
        /// connect actions found inside action children are kept.
        /// </summary>
        private OutputPort ParseOutput(XmlNode channelNode)
        {
            string name = channelNode.Attributes["name"].Value;
            OutputPort output = new OutputPort(manager.Model, name);

            if (channelNode.Attributes["tag"] != null)
            {
                output.AddTags(GetParamsList(channelNode.Attributes["tag"].Value));
            }
            
            if (channelNode.Attributes["defaultPoint"] != null) output.PointDescription = channelNode.Attributes["defaultPoint"].Value;

            if (channelNode.Attributes["named"] != null)
            {
                output.Named = bool.Parse(channelNode.Attributes["named"].Value);
            }
            if (channelNode.Attributes["strIdx"] != null)
            {
                output.StrIdx = int.Parse(channelNode.Attributes["strIdx"].Value);
                output.Named = true;
            }
            if (channelNode.Attributes["strOffset"] != null)
            {
                output.StrOffset = int.Parse(channelNode.Attributes["strOffset"].Value);
                output.Named = true;
            }

            if (channelNode.Attributes["index"] != null)
            {
                output.CompileIndex = int.Parse(channelNode.Attributes["index"].Value);
            }
            if (channelNode.Attributes["offset"] != null)
            {
                output.CompileOffset = int.Parse(channelNode.Attributes["offset"].Value);
            }




            // Обнаружили тег action - обрабатываем его
            foreach (XmlNode actionListNode in channelNode)
            {
                if (actionListNode.Name == "action")
                {
                    foreach (XmlNode actionNode in actionListNode)
                    {
                        ConnectAction action = ParseAction(actionNode);
                        if (action != null) output.AddAction(action);
                    }
                }
            }
            
            return output;
        }

        /// <summary>
        /// Builds an input channel, with name required. A hex result attribute sets ResultProc;
        /// otherwise the section default passed in applies. Each ResValue child with both name and
        /// val adds a named result byte, and connect actions are collected as for outputs.
        /// </summary>
        private InputPort ParseInputChannel(UInt16 defResultProc, XmlNode channelNode)
        {
            string name = channelNode.Attributes["name"].Value;
            InputPort input = new InputPort(manager.Model, name);

            if (channelNode.Attributes["tag"] != null)
            {
                input.AddTags(GetParamsList(channelNode.Attributes["tag"].Value));
            }

            // An empty result attribute counts as missing and falls back to the default.
            if ( (channelNode.Attributes["result"] != null) && (channelNode.Attributes["result"].Value != string.Empty) )
            {
                // Есть описание результат пакета
                input.ResultProc = System.Convert.ToUInt16(channelNode.Attributes["result"].Value, 16);
            }
            else
            {
                // Иначе по умолчанию
                input.ResultProc = defResultProc;
            }
            
            if (channelNode.Attributes["index"] != null)
            {
                input.CompileIndex = int.Parse(channelNode.Attributes["index"].Value);
            }
            if (channelNode.Attributes["offset"] != null)
            {
                input.CompileOffset = int.Parse(channelNode.Attributes["offset"].Value);
            }

            foreach (XmlNode node in channelNode)
            {
                if (node.Name == "ResValue")
                {
                    if (node.Attributes["name"] != null && node.Attributes["val"] != null)
                    {
                        string res_name = node.Attributes["name"].Value;
                        // val is hex and must fit in a byte, so "1F" is accepted while "1FF"
                        // throws an OverflowException.
                        byte res_val = System.Convert.ToByte((node.Attributes["val"].Value), 16);
                        input.AddResultDescription(res_name, res_val);
                    }
                }
                else if (node.Name == "action")
                {
                    foreach (XmlNode actionNode in node)
                    {
                        ConnectAction action = ParseAction(actionNode);
                        if (action != null) input.AddAction(action);
                    }
                }
            }
            return input;
        }


        /// <summary>
        /// Only connect elements produce an action; any other element returns null, which the
        /// callers skip. src and dest are required, outparam is optional, and the action is bound
        /// to the current model.
        /// </summary>
        private ConnectAction ParseAction(XmlNode action)
        {
            ConnectAction result = null;
            if (action.Name == "connect")
            {
                if (action.Attributes["outparam"] == null)
                {
                    result = new ConnectAction(ActionType.Connect, action.Attributes["src"].Value, action.Attributes["dest"].Value);
                }
                else
                {
                    result = new ConnectAction(ActionType.Connect, action.Attributes["src"].Value, action.Attributes["dest"].Value, action.Attributes["outparam"].Value);
                }
                result.Element = manager.Model;
            }
            return result;
        }

        #endregion

        #region Парсинг параметров

        /// <summary>
        /// Handles the SpecificSection children confdata, Actions, Param and ParamGroup, and stores
        /// the text of Compile unparsed as ParamsScript.
        /// </summary>
        public void ParseFlags(XmlNode flagsRoot)
        {
            foreach (XmlNode node in flagsRoot)
            {
                // The confdata text is a run of 0x tokens turned into bytes in a buffer of size
                // bytes (decimal, default 255); crcStart is hex.
                if (node.Name == "confdata")
                {
                    // определяем размер конфигурационных данных - пока по умолчанию 255
                    int size = 255;                    
                    if (node.Attributes["size"] != null) size = System.Convert.ToInt32(node.Attributes["size"].Value);
                    if (node.Attributes["crcStart"] != null) manager.Model.CrcStartValue = System.Convert.ToUInt16(node.Attributes["crcStart"].Value, 16);

                    byte[] confBytes = new byte[size];
                    Regex cnfRgx = new Regex(@"0x([0-9a-fA-F]+)[\s]*", RegexOptions.Multiline);
                    string strBytes = node.InnerText;
                    
                    // confStart advances only by each match's length, so the tokens must follow
                    // each other with nothing but whitespace between them; trimming makes the
                    // first token start at offset 0.
                    strBytes = strBytes.TrimStart(new char[] { '\n', '\r', '\t', ' ' });
                    
                    int confStart = 0;
                    int confSize = 0;
                    while (cnfRgx.IsMatch(strBytes, confStart))
                    {
                        Match cm = cnfRgx.Match(strBytes, confStart);
                        string b = cm.Groups[1].Value;
                        confStart += cm.Length;
                        // The token's width picks the byte count, high byte first: 1 to 2 hex
                        // digits give one byte, 3 to 4 give two, and more give four. E.g. "0x1
                        // 0x0203" fills 01, 02, 03. More than 8 digits overflow Convert.ToUInt32.
                        if (b.Length <= 2)
                        {
                            byte bb = System.Convert.ToByte(b, 16);
                            confBytes[confSize] = bb;
                            confSize++;
                        }
                        else if (b.Length <= 4)
                        {
                            ushort bb = System.Convert.ToUInt16(b, 16);
                            confBytes[confSize] = (byte)(bb >> 8 & 0xFF);
                            confBytes[confSize + 1] = (byte)(bb & 0xFF);
                            confSize += 2;
                        }
                        else
                        {
                            uint bb = System.Convert.ToUInt32(b, 16);
                            confBytes[confSize] = (byte)(bb >> 24 & 0xFF);
                            confBytes[confSize + 1] = (byte)(bb >> 16 & 0xFF);
                            confBytes[confSize + 2] = (byte)(bb >> 8 & 0xFF);
                            confBytes[confSize + 3] = (byte)(bb & 0xFF);
                            confSize += 4;
                        }
                    }
                    
                    // The whole buffer is stored, not just the confSize bytes that were filled, so
                    // the tail stays zero.
                    manager.Model.ConfigurationData = confBytes;
                }
                else if (node.Name == "Actions")
                {
                    ParseScripts(node);
                }
                else if (node.Name.CompareTo("Param") == 0) //Параметр
                {
                    ParseParam(node, manager.Model.Properties.Folder);
                }
                else if (node.Name.CompareTo("ParamGroup") == 0)
                {
                    ParseParamGroup(node, manager.Model.Properties.Folder);
                }
                else if (node.Name.CompareTo("Compile") == 0)
                {
                    manager.Model.ParamsScript = node.InnerText;
                }
            }
        }

        /// <summary>
        /// CreateFlag picks the flag type from the node; a null result is dropped and not added to
        /// root.
        /// </summary>
        private CustomFlag ParseParam(XmlNode flagNode, FlagFolder root)
        {
            CustomFlag flag = CustomFlag.CreateFlag(flagNode, manager.Model);
            if (flag == null)
            {
                return null;
            }

            root.AddFlag(flag);
            return flag;
        }

        /// <summary>
        /// Builds a FlagFolder from a ParamGroup element, recursing into nested groups, and adds it
        /// to root after its content. A name that matches a propGroup folder gives that folder's
        /// port this group. The cathegory attribute applies to the QuickSet and to the Params
        /// directly inside; nested groups read their own.
        /// </summary>
        private FlagFolder ParseParamGroup(XmlNode flagNode, FlagFolder root)
        {
            FlagFolder group = new FlagFolder();
            XmlNodeList nodeList = flagNode.ChildNodes;

            if (flagNode.Attributes["name"] != null)
            {
                group.Name = flagNode.Attributes["name"].Value;
                if (propGrpChannelMap.ContainsKey(group.Name))
                {
                    propGrpChannelMap[group.Name].PropertyGroup = group;
                }
            }

            string category = string.Empty;
            if (flagNode.Attributes["cathegory"] != null)
            {
                category = flagNode.Attributes["cathegory"].Value;
            }

            foreach (XmlNode node in nodeList)
            {
                if (node.Name.CompareTo("QuickSet") == 0)
                {
                    // Each Preset with a name becomes a value of the quick flag, and its Set
                    // children become a QuickSetVals added to the group, once per preset and in
                    // the same order. The flag then starts at its first possible value.
                    QuickSetFlag quickFlag = new QuickSetFlag(group, manager.Model);
                    group.QuickFlag = quickFlag;
                    quickFlag.Category = category;
                    foreach (XmlNode p in node)
                    {
                        if (p.Name.CompareTo("Preset") == 0 && p.Attributes["name"] != null)
                        {
                            string pname = p.Attributes["name"].Value;
                            quickFlag.AddPreset(pname);

                            QuickSetVals vals = new QuickSetVals();
                            foreach (XmlNode v in p)
                            {
                                if (v.Name.CompareTo("Set") == 0)
                                {
                                    // Set needs both name and val; a missing one throws a
                                    // NullReferenceException.
                                    string sname = v.Attributes["name"].Value;
                                    string sval = v.Attributes["val"].Value;
                                    vals.AddPropertyData(sname, sval);
                                }
                            }
                            group.AddQuickSet(vals);
                        }
                    }

                    quickFlag.Value = (string)quickFlag.GetPossibleValues()[0];
                }
                else if (node.Name.CompareTo("ParamGroup") == 0)
                {
                    ParseParamGroup(node, group);
                }
                else if (node.Name.CompareTo("Param") == 0)
                {
                    CustomFlag flag = ParseParam(node, group);
                    if (category != string.Empty && flag != null) flag.Category = category;
                }
            }

            root.AddFolder(group);

            if (flagNode.Attributes["visible"] != null)
            {
                group.Visible = bool.Parse(flagNode.Attributes["visible"].Value);
            }

            return group;
        }

        /// <summary>
        /// For each OnPropertyChange, registers on the model, keyed by its name and val, actions
        /// that set the visibility of a named view (ViewVisibility) or property (PropVisibility)
        /// from the visibile attribute. name, val and visibile are all required.
        /// </summary>
        private void ParseScripts(XmlNode flagNode)
        {
            foreach (XmlNode node in flagNode.ChildNodes)
            {
                if (node.Name.CompareTo("OnPropertyChange") == 0)
                {
                    string pname = node.Attributes["name"].Value;
                    string val = node.Attributes["val"].Value;

                    foreach (XmlNode compNode in node.ChildNodes)
                    {
                        if (compNode.Name.CompareTo("ViewVisibility") == 0)
                        {
                            string viewName = compNode.Attributes["name"].Value;
                            bool viewVisible = bool.Parse(compNode.Attributes["visibile"].Value);
                            ViewVisibilityAction action = new ViewVisibilityAction(viewName, viewVisible);
                            manager.Model.AddOnPropertyChangeAction(pname, val, action);
                        }
                        else if (compNode.Name.CompareTo("PropVisibility") == 0)
                        {
                            string proppName = compNode.Attributes["name"].Value;
                            bool proppVisible = bool.Parse(compNode.Attributes["visibile"].Value);
                            PropVisibilityAction action = new PropVisibilityAction(proppName, proppVisible);
                            manager.Model.AddOnPropertyChangeAction(pname, val, action);
                        }
                    }
                }
            }
        }


        #endregion

        #region Парсинг команд
        /// <summary>
        /// Registers each Command that has both a name and a hex code; commands lacking either are
        /// skipped, and a code for which IsCommandListed reports true is not added again.
        /// </summary>
        public void ParseCommands(XmlNode paramsRoot)
        {
            foreach (XmlNode node in paramsRoot)
            {
                if (node.Name == "Command")
                {
                    if ( (node.Attributes["name"] != null) && (node.Attributes["code"] != null) )
                    {
                        UInt16 code = System.Convert.ToUInt16(node.Attributes["code"].Value, 16);
                        if (!manager.Model.IsCommandListed(code))
                        {
                            manager.Model.AddCommand(node.Attributes["name"].Value, code);
                        }
                    }
                }
            }
        }
        
        #endregion



    }
}
