/*
 * A canvas element manager that ties a description file path to a DdoModel and an ElementView. It
 * writes and reads that model to and from XML in two stages. Save and Load handle the element
 * itself and its model. SaveConnections and LoadConnections handle the model's input and output
 * port channels and the view's folder layout. Clone runs both stages through a throwaway in-memory
 * XmlDocument, and port indices only resolve once the model exists, so element data must be loaded
 * before connections. Model and View are the base-class objects cast to the concrete types.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace ContManager
{
    /// <summary>
    /// Менеджер контейнера управления
    /// </summary>
    public class DdoManager : BaseObjectManager
    {
        /// <summary>
        /// атрибут содержащий путь к файлу описания
        /// </summary>
        private const string KPathAttribute = "path";

        /// <summary>
        /// максимальный размер описания в памяти устройства
        /// </summary>
        private int _maxCount = 100000; // 100Kb

        /// <summary>
        /// Путь к файлу описания
        /// </summary>
        protected string confFileName = string.Empty;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="descrPath">Путь к файлу описания</param>
        public DdoManager(string descrPath)
        {
            // The description path is kept as given and later written in Save and reused by
            // CloneDdoOnly to build a new instance.
            exportName = "DdoManager";
            confFileName = descrPath;
        }

        /// <summary>
        /// Создает менеджер контейнера программиста
        /// </summary>
        /// <param name="position">Позиция на канве</param>
        /// <param name="filePath">Путь к файлу с описанием модели</param>
        /// <returns>Созданный менеджер</returns>
        public static DdoManager Create(Point position, string filePath)
        {
            // The factory receives the file path both when it is built and when Create is called
            // on it.
            DdoManagerFactory factory = new DdoManagerFactory(filePath);
            return factory.Create(position, filePath);
        }

        /// <summary>
        /// Включает и вызывает диалог управления масками
        /// </summary>
        public void ChangeMaskMenu_Click(object sender, EventArgs e)
        {
            // The dialog starts from the model's current mask and visibility, and its Result is
            // stored back into the model once the modal dialog returns.
            ChangeMaskForm frm = new ChangeMaskForm(Model.UnitMask, Model.UnitMaskVisibility);
            frm.ShowDialog();
            // сохраняем результат
            Model.UnitMask = frm.Result;
            frm.Dispose();
        }

        /// <summary>
        /// Доступ к максимальному размеру описания в памяти устройства
        /// </summary>
        public int MaxCount
        {
            get { return _maxCount; }
            set { _maxCount = value; }
        }

        /// <summary>
        /// Создает ОУ
        /// </summary>
        public override void Create()
        {
        }

        public override void Save(XmlNode listRoot, XmlDocument doc)
        {
            // The base attributes are written first, and then the path attribute and the model
            // data are added to the same node.
            base.Save(listRoot, doc);
            listRoot.Attributes.Append(doc.CreateAttribute(KPathAttribute));
            // Backslashes are turned into forward slashes before taking the file name, so a path
            // written with either separator style gives the bare file name.
            listRoot.Attributes[KPathAttribute].Value =
                PathTools.FormRelDescriptionFileName(Path.GetFileName(confFileName.Replace('\\', '/')));

            Model.Save(listRoot, doc);
        }

        public override void Load(XmlNode infoNode)
        {
            // Only the base data and the model data are read here. The description path comes from
            // the constructor.
            base.Load(infoNode);
            Model.Load(infoNode);
        }

        /// <summary>
        /// These element names are written by SaveConnections and matched by LoadConnections, so
        /// both must keep the same values.
        /// </summary>
        public static string KInputsTag = "Inputs";
        public static string KOutputsTag = "Outputs";
        private static string KFoldersTag = "Folders";

        /// <summary>
        ///  Сохранить все op/ip и связи в xml
        /// </summary>
        public override void SaveConnections(XmlNode connectionsRoot, XmlDocument doc)
        {
            // Folder ports are not written themselves. Their direct child ports are written in
            // their place, so the Inputs list holds only channels.
            XmlNode root = doc.CreateNode(XmlNodeType.Element, KInputsTag, null);
            foreach (Port p in Model.Inputs)
            {
                if (!p.IsFolder)
                {
                    p.Save(root, doc);
                }
                else
                {
                    foreach (InputPort ip in p)
                    {
                        ip.Save(root, doc);
                    }
                }
            }

            connectionsRoot.AppendChild(root);
            root = doc.CreateNode(XmlNodeType.Element, KOutputsTag, null);
            foreach (Port p in Model.Outputs)
            {
                if (!p.IsFolder)
                {
                    p.Save(root, doc);
                }
                else
                {
                    foreach (OutputPort op in p)
                    {
                        op.Save(root, doc);
                    }
                }
            }

            connectionsRoot.AppendChild(root);

            // сохраняем текущую структуру папок
            root = doc.CreateNode(XmlNodeType.Element, KFoldersTag, null);
            // The folder structure is written after both port lists, under its own element, by the
            // view.
            View.SaveConnections(root, doc);
            connectionsRoot.AppendChild(root);
        }

        public override void LoadConnections(XmlNode connectionsNode)
        {
            // Child elements are dispatched by name, and any other name is skipped.
            foreach (XmlNode node in connectionsNode.ChildNodes)
            {
                if (node.Name.Equals(KInputsTag))
                {
                    foreach (XmlNode chNode in node.ChildNodes)
                    {
                        // A negative index is skipped, and an index with no matching port in this
                        // model is silently ignored.
                        int chIndex = Convert.ToInt32(chNode.Attributes[InputPort.KIndexAttr].Value);
                        if (chIndex < 0)
                            continue;
                        InputPort port = Model.GetInputByGlobalIdx(chIndex);
                        if (port != null)
                            port.Load(chNode);
                    }
                }
                else if (node.Name.Equals(KOutputsTag))
                {
                    foreach (XmlNode chNode in node.ChildNodes)
                    {
                        int chIndex = Convert.ToInt32(chNode.Attributes[OutputPort.KIndexAttr].Value);
                        if (chIndex < 0)
                            continue;
                        OutputPort port = Model.GetOutputByGlobalIndex(chIndex);
                        if (port != null)
                            port.Load(chNode);
                    }
                }
                else if(node.Name.Equals(KFoldersTag))
                {
                    // Folder data is handed to the view as a whole node.
                    View.LoadConnections(node);
                }
            }
        }

        public override object Clone()
        {
            // Cloning runs in two passes: CloneDdoOnly rebuilds the element and model, and then
            // the links are copied. InputPort.Load resolves links flagged as owned inside the
            // clone's own model. Other links go through MainManager by unit index, so the clone
            // connects to the same outside outputs as the original.
            DdoManager clone = CloneDdoOnly();
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateNode(XmlNodeType.Element, "Clone", null);
            SaveConnections(root, doc);
            clone.LoadConnections(root);
            return clone;
        }

        public DdoManager CloneDdoOnly()
        {
            DdoManager clone = Create(View.Position, confFileName);

            // первый раз НУЖНО для последующного LoadConnections
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateNode(XmlNodeType.Element, "Clone", null);
            // Save and Load run through a throwaway node, so the clone receives this element's
            // data without the two sharing it.
            Save(root, doc);
            clone.Load(root);
            return clone;
        }

        public override void Delete()
        {
            // Every input and output port is deleted before the base removal. InputPort.Delete
            // drops all of that port's links first.
            foreach (Port p in Model.Inputs)
            {
                p.Delete();
            }

            foreach (Port p in Model.Outputs)
            {
                p.Delete();
            }

            base.Delete();
        }

        public override string GetName()
        {
            // The display name lives on the model, so ToString and renaming both read and write
            // Model.Name.
            return Model.Name;
        }

        public override void SetName(string n)
        {
            Model.Name = n;
        }

        public override string ToString()
        {
            return GetName();
        }

        [Browsable(false)]
        public new ElementView View { get { return (ElementView) base.View; } set { base.View = value; } }
        [Browsable(false)]
        public new DdoModel Model { get { return (DdoModel) base.Model; } set { base.Model = value; } }
    }
}
