using System;
using System.Collections.Generic;
using System.Xml;

namespace ContManager
{
    /// <summary>
    /// Входной порт (выход из контейнера)
    /// </summary>
    public class InputPort : Port
    {
        /// <summary>
        /// Делегат вызываемый в случае подключения или отключения выходного порта
        /// </summary>
        public delegate void OnOutputsChanged();
        /// <summary>
        /// Событие изменения состава списка подключенных выходных портов
        /// </summary>
        public event OnOutputsChanged OutputsChanged;
        /// <summary>
        /// Имя тега входного канала
        /// </summary>
        public static string KInputTag = "InputChannel";
        /// <summary>
        /// Имя тега ссылок
        /// </summary>
        public static string KLinkTag = "Link";

        /// <summary>
        /// Имя атрибута Name
        /// </summary>
        public static string KNameAttr = "name";
        /// <summary>
        /// Имя атрибута класса обработки
        /// </summary>
        public static string KResultProcAttr = "resultProc";
        /// <summary>
        /// Имя атрибута параметра слияния
        /// </summary>
        public static string KMergeParamAttr = "mergeParam";
        /// <summary>
        /// Имя атрибута порядка слияния
        /// </summary>
        public static string KMergeAttr = "merge";
        /// <summary>
        /// Имя атрибута номера выходного канала
        /// </summary>
        public static string KOutIndexAttr = "out";
        /// <summary>
        /// Имя атрибута содержащего порядковый номер модуля
        /// </summary>
        public static string KUnitIndexAttr = "unit";
        /// <summary>
        /// Имя атрибута, указывающего, что выходной порт принадлежит
        /// тому же элементу, что и входной
        /// </summary>
        public static string KOwnedIndexAttr = "owned";

        /// <summary>
        /// Имя атрибута содержащего порядковый номер входа в списке
        /// </summary>
        public static string KIndexAttr = "index";
        private List<OutputPort> _links = new List<OutputPort>(50);
        protected ushort _resultProc = 0xFFF0;
        protected int _mergeParam = 0;
        protected MergeType _merging = MergeType.EMax;

        /// <summary>
        /// Конструктор входной точки подключения
        /// </summary>
        /// <param name="p">Владелец - менеджер  ОУ</param>
        /// <param name="n">Имя входной точки подключения</param>
        public InputPort(DdoModel p, string n) : base(p, n)
        {
        }

        public InputPort(DdoModel p, string n, bool folder) : base(p, n, folder)
        {
        }


        protected List<OutputPort> Outputs
        {
            get { return _links; }
        }

        /// <summary>
        /// Числом подключенных выходных портов
        /// </summary>
        public int OutputsCount()
        {
            return Outputs.Count;
        }

        /// <summary>
        /// Получить выходной порт по номеру
        /// </summary>
        public OutputPort Output(int index)
        {
            if (index >= OutputsCount())
                return null;
            return Outputs[index];
        }

        /// <summary>
        /// Класс обработки
        /// </summary>
        public ushort ResultProc
        {
            get { return _resultProc; }
            set { _resultProc = value; }
        }

        /// <summary>
        /// Параметр задает место очистки за счет логических операций
        /// </summary>
        public int MergeParam
        {
            get { return _mergeParam; }
            set { _mergeParam = value; }
        }

        public MergeType Merging
        {
            get { return _merging; }
            set { _merging = value; }
        }

        /// <summary>
        /// Добавить выходной порт к списку подключенных
        /// </summary>
        public void AddOutput(OutputPort om)
        {
            if (Outputs.Contains(om))
                return;
            Outputs.Add(om);
            if (OutputsChanged != null)
                OutputsChanged();
            om.PerformActions();
            om.AcceptConnection();
            PerformActions();
        }

        /// <summary>
        /// Добавить выходной порт в определенную позицию
        /// </summary>
        /// <param name="pos">позиция вставки</param>
        public void InsertOutput(OutputPort wm, int pos)
        {
            if (Outputs.Contains(wm))
                return;
            Outputs.Insert(pos, wm);
            wm.AcceptConnection();
            if (OutputsChanged != null)
                OutputsChanged();
        }

        /// <summary>
        /// Добавить список выходных портов к подключенным
        /// </summary>
        public void AddOutputs(OutputPort[] oms)
        {
            foreach (OutputPort p in oms)
            {
                if (Outputs.Contains(p))
                    continue;
                Outputs.Add(p);
                p.AcceptConnection();
                p.PerformActions();
            }
            if (OutputsChanged != null)
                OutputsChanged();
            PerformActions();
        }

        /// <summary>
        /// Удалить выходной порт
        /// </summary>
        public void RemoveOutput(OutputPort om)
        {
            if (!Outputs.Remove(om)) return;
            om.AcceptDisconnection();
            if (OutputsChanged != null)
                OutputsChanged();
        }

        /// <summary>
        /// Удалить все выходные порты
        /// </summary>
        public void RemoveAllOutputs()
        {
            foreach (OutputPort p in Outputs)
            {
                p.AcceptDisconnection();
            }
            Outputs.Clear();
            if (OutputsChanged != null)
                OutputsChanged();
        }

        /// <summary>
        /// Присутствие выходного порта
        /// </summary>
        public bool ContainsOutput(OutputPort om)
        {
            return Outputs.Contains(om);
        }

        private Dictionary<string, byte> resultDescriptions = new Dictionary<string, byte>(16);

        /// <summary>
        /// Конвертирует текстовое описание результата в его значение (для HEX-значений результатов)
        /// </summary>
        public byte ConvertDescriptionTextToVal(string name)
        {
            byte res = 0;
            if (resultDescriptions.ContainsKey(name))
                res = resultDescriptions[name];
            else
                res = Convert.ToByte(name, 16);
            return res;
        }

        /// <summary>
        /// Конвертирует значения результата в его текстовое описание (для HEX-значений результатов)
        /// </summary>
        public string ConvertDescriptionValToText(byte val)
        {
            if (resultDescriptions.ContainsValue(val))
            {
                foreach (string res in resultDescriptions.Keys)
                {
                    if(resultDescriptions[res]==val)
                        return res;
                }
                return string.Empty;
            }
            else
            {
                return (val%16).ToString("X1");
            }
        }
        
        /// <summary>
        /// описания результатов (прежде должна вызываться Clear)
        /// </summary>
        public void AddResultDescription(string name, byte val)
        {
            resultDescriptions.Add(name, val);
        }

        /// <summary>
        /// Получиь количество описаний
        /// </summary>
        public int GetResDescriptionsCount()
        {
            return resultDescriptions.Count;
        }

        /// <summary>
        /// Получиь описание по индексу
        /// </summary>
        public string GetResDescriptionName(int idx)
        {
            int i = 0;
            foreach (string s in resultDescriptions.Keys)
            {
                if (i == idx)
                    return s;
                i++;
            }
            return string.Empty;
        }

        /// <summary>
        /// Получить все имена описания результатов в виде массива
        /// </summary>
        public string[] GetResDescriptionNames()
        {
            int i = 0;
            string[] names=new string[resultDescriptions.Count];
            foreach (string s in resultDescriptions.Keys)
            {
                names[i] = s;
                i++;
            }
            return names;
        }

        /// <summary>
        /// Сохраняет входной канал и его связи в xml
        /// </summary>
        /// <param name="listRoot">Корень для сохранения в нем канала</param>
        /// <param name="doc">Документ, в котором мы сохраняем</param>
        /// <returns>Созданный узел канала</returns>
        public override XmlNode Save(XmlNode listRoot, XmlDocument doc)
        {
            XmlNode chNode = doc.CreateNode(XmlNodeType.Element, KInputTag, null);
            chNode.Attributes.Append(doc.CreateAttribute(KIndexAttr));
            chNode.Attributes[KIndexAttr].Value = GetChannelIndex().ToString();

            if (!Name.Equals(ModelName))
            {
                chNode.Attributes.Append(doc.CreateAttribute(KNameAttr));
                chNode.Attributes[KNameAttr].Value = Name;
            }

            chNode.Attributes.Append(doc.CreateAttribute(KMergeAttr));
            chNode.Attributes[KMergeAttr].Value = ((int)Merging).ToString();

            chNode.Attributes.Append(doc.CreateAttribute(KMergeParamAttr));
            chNode.Attributes[KMergeParamAttr].Value = MergeParam.ToString();

            chNode.Attributes.Append(doc.CreateAttribute(KResultProcAttr));
            chNode.Attributes[KResultProcAttr].Value = ResultProc.ToString();

            foreach (OutputPort pm in Outputs)
            {
                XmlNode node = doc.CreateNode(XmlNodeType.Element, KLinkTag, null);
                node.Attributes.Append(doc.CreateAttribute(KUnitIndexAttr));
                node.Attributes[KUnitIndexAttr].Value =
                    ConfiguratorUI.MainManager.GetObjectIndex(pm.ElementModel.Manager).ToString();

                node.Attributes.Append(doc.CreateAttribute(KOutIndexAttr));
                node.Attributes[KOutIndexAttr].Value = pm.GetChannelIndex().ToString();

                bool owned = pm.ElementModel == ElementModel;
                node.Attributes.Append(doc.CreateAttribute(KOwnedIndexAttr));
                node.Attributes[KOwnedIndexAttr].Value = owned.ToString();
                
                chNode.AppendChild(node);
            }

            listRoot.AppendChild(chNode);
            return chNode;
        }

        public override void Load(XmlNode chanNode)
        {
            if (chanNode.Name.Equals(KInputTag))
            {
                if (Name.Equals(ModelName))
                {
                    if (chanNode.Attributes[KNameAttr] != null)
                        Name = chanNode.Attributes[KNameAttr].Value;
                }
                if (chanNode.Attributes[KMergeAttr] != null)
                    Merging = (MergeType) Convert.ToInt32(chanNode.Attributes[KMergeAttr].Value);
                if (chanNode.Attributes[KMergeParamAttr] != null)
                    MergeParam = Convert.ToInt32(chanNode.Attributes[KMergeParamAttr].Value);

                if (chanNode.Attributes[KResultProcAttr] != null)
                    ResultProc = Convert.ToUInt16(chanNode.Attributes[KResultProcAttr].Value);

                foreach (XmlNode node in chanNode.ChildNodes)
                {
                    if (node.Name.Equals(KLinkTag))
                    {
                        int unitIndex = Convert.ToInt32(node.Attributes[KUnitIndexAttr].Value);
                        int outchIndex = Convert.ToInt32(node.Attributes[KOutIndexAttr].Value);
                        bool owned = Convert.ToBoolean(node.Attributes[KOwnedIndexAttr].Value);

                        OutputPort om = null;
                        if (owned)
                            om = ElementModel.GetOutputByGlobalIndex(outchIndex);
                        else
                            om = ((DdoManager) ConfiguratorUI.MainManager.GetObject(unitIndex)).Model.
                                     GetOutputByGlobalIndex(outchIndex);

                        if (om != null)
                            AddOutput(om);
                    }
                }
            }
        }

        public override bool IsConnected
        {
            get
            {
                return (Outputs.Count > 0);
            }
        }

        /// <summary>
        /// Действия которые должны выполнять после подключения выходного порта с входным портом
        /// </summary>
        private List<Action> actions = new List<Action>(20);

        public void AddAction(Action a)
        {
            a.Element = ElementModel;
            actions.Add(a);
        }

        public void ClearActions()
        {
            actions.Clear();
        }

        public void PerformActions()
        {
            foreach (ConnectAction action in actions)
            {
                action.Execute();
            }
        }

        // Реализация интерфейса ITreeNode, в виде обёртки
        /// <summary>
        /// Предок порта (родительский узел дерева)
        /// </summary>
        public new InputPort GetTop()
        { return (InputPort)imp.GetTop(); }
        /// <summary>
        /// Родительский порт для порта. Вызывает обновление
        /// содержимого дерева при изменении
        /// </summary>
        public new InputPort Parent { get { return (InputPort)imp.Parent; } set { imp.Parent = value; } }
        /// <summary>
        /// Вставить дочерний порт
        /// </summary>
        public new void Insert(int index, InputPort item) { imp.Insert(index, item); }
        /// <summary>
        /// Добавить дочерний порт
        /// </summary>
        public new void Add(InputPort item) { imp.Add(item); }
        /// <summary>
        /// Копировать дочерние порты в массив
        /// </summary>
        public new void CopyTo(InputPort[] array, int arrayIndex) { imp.CopyTo(array, arrayIndex); }
        /// <summary>
        /// Удалить порт из коллекции
        /// </summary>
        public new bool Remove(InputPort item) { return imp.Remove(item); }

        /// <summary>
        /// Удалить
        /// </summary>
        internal override void Delete()
        {
            RemoveAllOutputs();
            base.Delete();
        }
    }
}
