using System;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;


namespace ContManager
{
	public class DdoManager : BaseObjectManager
	{
		public static string KInputsTag = "Inputs";
		public static string KOutputsTag = "Outputs";
		private const string KPathAttribute = "path";

		private int _maxCount = 100000;	// number of currently present elements
		
		
		public DdoManager() {
			exportName = "DdoManager";
		}

		public static DdoManager Create(System.Drawing.Point position, string filePath)
		{
			// Create the Object
			DdoManager man = new DdoManager();

			// Create the View
			ConnectableGroupedObjectView view = new ConnectableGroupedObjectView();
			view.Manager = man;
			man.View = view;

			// Create the Model
			DdoModel model = new DdoModel();
			model.Manager = man;
			man.Model = model;

			// Manage changable parts.
			view.MoveTo(position);
			view.Model = model;
			view.IsPhysical = man.IsPhysicalViewAvailable(filePath);
			
			// Initialization of output channels and params
			man.InitFromXml(filePath);

			// let manager define some additional and specific input/output channels
			man.Create();
			// add additional menu
			man.AddMenuItem("Изменить маску", new System.EventHandler(man.ChangeMaskMenu_Click));
			man.FillBaseMenu();

			return man;
		}

		public void ChangeMaskMenu_Click(object sender, EventArgs e)
		{
			ChangeMaskForm dialog = new ChangeMaskForm(Model.UnitMask);
			dialog.ShowDialog();
			Model.UnitMask = dialog.Result;
		}

		private Color stringToColor(string paramValue)
		{
			int R = int.Parse(paramValue.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
			int G = int.Parse(paramValue.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
			int B = int.Parse(paramValue.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

			return Color.FromArgb(R, G, B);
		}
			
		public void ParseFlags(XmlNode flagsRoot)
		{
			// flags root is SpecificSection or DevConfigParams
			foreach (XmlNode flag in flagsRoot)
			{
				// parse configuration data given as hex values, other nodes as custom flags

				if (flag.Name == "confdata")
				{
					int totalSize = 255;
					if (flag.Attributes["size"] != null)
					{
						totalSize = Convert.ToInt32(flag.Attributes["size"].Value);
					}
					if (flag.Attributes["crcStart"] != null)
					{
						Model.CrcStartValue = Convert.ToUInt16(flag.Attributes["crcStart"].Value, 16);
					}
					
					byte[] confDataArray = new byte[totalSize];
					Regex cnfRgx = new Regex(@"0x([0-9a-fA-F]+)[\s]*", RegexOptions.Multiline);

					// parse all byte hex sequences xNU byte config sequence 
					string confData = flag.InnerText;
					confData = confData.TrimStart('\n', '\r', '\t', ' ');
					int currentPos = 0;
					int nextData = 0;

					while (cnfRgx.IsMatch(confData, currentPos))
					{
						Match mm = cnfRgx.Match(confData, currentPos);
						string val = mm.Groups[1].Value;
						currentPos = mm.Index + mm.Length;
						// write byte, word or dword value to array
						if (val.Length <= 2)
						{
							// conf byte
							byte valByte = Convert.ToByte(val, 16);
							confDataArray[nextData] = valByte;
							++nextData;
						}
						else if (val.Length <= 4)
						{
							// conf word (Big Endian)
							ushort valWord = Convert.ToUInt16(val, 16);
							confDataArray[nextData] = (byte)((valWord >> 8) & 0xff);
							confDataArray[nextData + 1] = (byte)(valWord & 0xff);
							nextData += 2;
						}
						else
						{
							// conf dword (Big Endian)
							uint valDword = Convert.ToUInt32(val, 16);
							confDataArray[nextData] = (byte)((valDword >> 24) & 0xff);
							confDataArray[nextData + 1] = (byte)((valDword >> 16) & 0xff);
							confDataArray[nextData + 2] = (byte)((valDword >> 8) & 0xff);
							confDataArray[nextData + 3] = (byte)(valDword & 0xff);
							nextData += 4;
						}
					}
					Model.ConfigurationData = confDataArray;
				}
				else
				{
					CustomFlag param = CustomFlag.CreateFlag(flag, Model);
					if (param != null)
					{
						if (flag.Attributes["dest"] != null)
						{
							param.Linker = ParamLinker.CreateParamLinker(flag.Attributes["dest"].Value, Model);
						}
						Model.Properties.Add(param);
					}
				}
			}
		}

		public void ParseCommands(XmlNode paramsRoot)
		{
			// flags root is Commands
			foreach (XmlNode command in paramsRoot)
			{
				if((command.Name == "Command") && 
					(command.Attributes["name"] != null) && 
                    (command.Attributes["code"] != null))
				{
					ushort com = Convert.ToUInt16(command.Attributes["code"].Value, 16);
					if (!Model.IsCommandListed(com))
					{
						Model.AddCommand(command.Attributes["name"].Value, com);
					}
				}
			}
		}
		
		public int MaxCount
		{
			get { return _maxCount; }
		}

		public void InitFromXml(string file)
		{
			// Store cfile to parse physical view in next
			confFileName = file;

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            XmlTextReader textReader = new XmlTextReader(file);
            textReader.XmlResolver = null;
            XmlReader reader = XmlReader.Create(textReader, settings);
			
			XmlDocument list = new XmlDocument();
			list.Load(reader);
			textReader.Close();
			
			XmlNodeList moduleRoot = list.DocumentElement.ChildNodes;

			foreach (XmlNode node in moduleRoot)
			{
				if (node.Name.Equals("StaticSection"))
				{
					// we've found base module info block
					XmlNodeList subNode = node.ChildNodes;
					foreach (XmlNode name in subNode)
					{
						if (name.Name.Equals("Name"))
						{
							Name = name.InnerText;
						}
						else if (name.Name.Equals("Type"))
						{
							Model.ModelName = name.InnerText;
						}
						else if (name.Name.Equals("MaxCount"))
						{
							_maxCount = Convert.ToInt32(name.InnerText);
						}
						else if (name.Name.Equals("ID"))
						{
							Model.UnitType = name.InnerText;
						}
						else if (name.Name.Equals("Mask"))
						{
							Model.UnitMask = Convert.ToUInt32(name.InnerText, 16);
						}
						else if (name.Name.Equals("UnitInfo"))
						{
							Model.UnitInfo = Convert.ToUInt16(name.InnerText, 16);
						}
					}
				}
				else if (node.Name.Equals("VisualProperties"))
				{
					// Parse XML block like:
					// <VisualProperties 	BaseColor="80FF80FF"  
					// 						BaseNameColor="000000" 
					// 						BaseName="Частота*" />

					if (node.Attributes["BaseColor"] != null)
					{
						View.RectangleColor = stringToColor(node.Attributes["BaseColor"].Value);
					}
					
					if (node.Attributes["BaseNameColor"] != null)
					{
						View.ModelNameColor = stringToColor(node.Attributes["BaseNameColor"].Value);
					}
					
					if (node.Attributes["BaseName"] != null)
					{
						View.ObjectTypeName = node.Attributes["BaseName"].Value;
					}


					if (node.Attributes["width"] != null)
					{
						int tmp = Int32.Parse(node.Attributes["width"].Value);
						Size size = new Size(tmp, View.Size.Height);
						View.Size = size;
					}
					
					if (node.Attributes["height"] != null)
					{
						int tmp = Int32.Parse(node.Attributes["height"].Value);
						Size size = new Size(View.Size.Width, tmp);
						View.Size = size;
					}
				}
				else if (node.Name.Equals("Channels"))
				{
					foreach (XmlNode chans in node)
					{
						// foreach input or output
						if (chans.Name.Equals("Inputs"))
						{
							List<WiresInfoLoadHelper> wiresList = new List<WiresInfoLoadHelper>(250);

							// default result processing parameter
							UInt16 defResult = 0xFAF0;
							
							int inIndex = 0;
							if (chans.Attributes["defaultResult"] != null)
							{
								defResult = Convert.ToUInt16(chans.Attributes["defaultResult"].Value, 16);
							}

							foreach (XmlNode input in chans)
							{
								string tmpName = input.Attributes["name"].Value;
								InputChannel active = new InputChannel(Model, tmpName);
								Model.Inputs.Add(active);

								if (input.Attributes["result"] != null)
								{
									active.ResultProc = Convert.ToUInt16(input.Attributes["result"].Value, 16);
								}
								else
								{
									active.ResultProc = defResult;
								}
								
								// if this element wasn't they're expected kind
								if (input.Attributes["hidden"] == null)
								{
									// then draw this element DdoInput
									WiresInfoLoadHelper wl = new WiresInfoLoadHelper();
									wl.idx = inIndex;
									// default wires position
									if (input.Attributes["pos"] != null)
									{
										wl.WantedPosition = Convert.ToInt32(input.Attributes["pos"].Value);
									}

									wiresList.Add(wl);
								}

								// check children element for ResValue
								foreach (XmlNode resValue in input)
								{
									if ((resValue.Name == "ResValue") && 
										(resValue.Attributes["name"] != null) && 
	                                    (resValue.Attributes["val"] != null))
									{
										string res_name = resValue.Attributes["name"].Value;
										byte res_val = Convert.ToByte(resValue.Attributes["val"].Value, 16);

										active.AddResultDescription(res_name, res_val);
									}
								}

								inIndex++;
							}

							wiresList.Sort();
							FinallyArrange(wiresList);

							foreach (WiresInfoLoadHelper wire in wiresList)
							{
								InputChannel input = Model.Inputs[wire.idx];
								InputChannelView ichannel = new InputChannelView(input.Name, input);
								View.AddLinkPointGroup(ichannel);
								input.Visible = true;
							}
						}
						else if (chans.Name.Equals("Outputs"))
						{
							// the same processing for input channels
							List<WiresInfoLoadHelper> wiresList = new List<WiresInfoLoadHelper>(250);
							int outIndex = 0;
							int outParamIndex = 0;
							foreach (XmlNode output in chans)
							{
								// append output channel to model
								string tmpName = output.Attributes["name"].Value;

								OutputChannel outputM = new OutputChannel(tmpName);
								Model.Outputs.Add(outputM);
								outputM.Parent = Model;

								if (output.Attributes["dest"] != null)
								{
									CompilerParam cp = new CompilerParam(Model, "outname", outIndex);

									if (cp != null)
									{
										Model.CompilerParams.Add(output.Attributes["dest"].Value, cp);
										outParamIndex++;
									}
								}
                                

								// if this element wasn't they're expected kind
								if (output.Attributes["hidden"] == null)
								{
									// then draw this element DdoInput
									WiresInfoLoadHelper wl = new WiresInfoLoadHelper();
									wl.idx = outIndex;
									// default wires position
									if (output.Attributes["pos"] != null)
									{
										wl.WantedPosition = Convert.ToInt32(output.Attributes["pos"].Value);
									}

									wiresList.Add(wl);
								}

								outIndex++;
							}
							
							wiresList.Sort();
							FinallyArrange(wiresList);

							foreach (WiresInfoLoadHelper wire in wiresList)
							{
								OutputChannel output = Model.Outputs[wire.idx];
								OutputChannelView ochannel = new OutputChannelView(output.ModelName, output);
								View.AddLinkPointGroup(ochannel);
								output.Visible = true;
							}
						}
					}
				}
				else if (node.Name.Equals("SpecificSection"))
				{
					// Has configuration flags or constant parameters
					ParseFlags(node);
				}
				else if (node.Name.Equals("Commands"))
				{
					// Has commands that can be sent to device from mspp-JTAG
					ParseCommands(node);
				}
			}
		}

		/// <summary>
		/// Suppose all inputs are at OK-positions, so no double fit can occur
		/// </summary>
		/// <param name="positions"></param>
		private void FinallyArrange(List<WiresInfoLoadHelper> positions)
		{
			int count = positions.Count;
			
			for (int i = count - 1, j = 0; i >= 0; i--)
			{
				// if wire wants a fixed position..
				if (positions[j].WantedPosition != -1)
				{
					WiresInfoLoadHelper wir = positions[j];
					positions.RemoveAt(j);
					// just don't allow hung above or below the List. Of course one more check needed to prevent from "double KВТ".
					positions.Insert(Math.Min(count - 1, wir.WantedPosition), wir);
					
					// we've just moved upper position so next one descends, we don't need increment current position
					// otherwise we should not move to the next as previous still ounpositioned
					if (wir.WantedPosition < j)
						j++;
				}
				else
				{
					// not bad but can be better, we just hope that all "bad" connections appears at the end
					j++;
				}
			}
		}

		// Helper class for rearrange process of wires
		//
		// we need perform rough sort of wires on loading
		// to load wires that are closest to top of model 
		// without any empty spaces between them 
		// (gaps can be moved by default-intialized wires)
		private class WiresInfoLoadHelper : IComparable 
		{
			// desired wire position - plain number. 
			public int WantedPosition = -1;
			
			// model index
			public int idx;

			public int CompareTo(object obj)
			{
				if (obj is WiresInfoLoadHelper) 
				{
					WiresInfoLoadHelper wir = (WiresInfoLoadHelper)obj;
					int comp = WantedPosition.CompareTo(wir.WantedPosition);
					if (comp == 0)
					{
						return idx.CompareTo(wir.idx);
					}

					return comp;
				}
				else
				{
					throw new ArgumentException("object is not a WiresInfoLoadHelper");
				}
			}
			
			override public string ToString()
			{
				return WantedPosition + " " + idx;
			}
		}

		#region class methods
		
		public PhysicalManager CreatePhysicalManager(Point pos)
		{
			return null;
		}

		public bool IsPhysicalViewAvailable()
		{
			bool ret = false;

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            XmlTextReader textReader = new XmlTextReader(confFileName);
            textReader.XmlResolver = null;
            XmlReader reader = XmlReader.Create(textReader, settings);
			XmlDocument list = new XmlDocument();
			list.Load(reader);
			textReader.Close();
			
			XmlNodeList moduleRoot = list.DocumentElement.ChildNodes;

			foreach (XmlNode node in moduleRoot)
			{
				if (node.Name.Equals("PhysicalViewParams"))
				{
					ret = true;
				}
			}

			return ret;
		}

		public bool IsPhysicalViewAvailable(string filePath)
		{
			bool ret = false;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            XmlTextReader textReader = new XmlTextReader(filePath);
            textReader.XmlResolver = null;
            XmlReader reader = XmlReader.Create(textReader, settings);
            XmlDocument list = new XmlDocument();
			list.Load(reader);
			textReader.Close();
			
			XmlNodeList moduleRoot = list.DocumentElement.ChildNodes;

			foreach (XmlNode node in moduleRoot)
			{
				if (node.Name.Equals("PhysicalViewParams"))
				{
					ret = true;
				}
			}

			return ret;
		}

		#region Virtual functions from BaseObjectManager

		// create special elements of Módule
		public override void Create()
		{}

		public override void Save(XmlNode listRoot, XmlDocument doc)
		{
			base.Save(listRoot, doc);
			
			// write path only - no physical params!
			listRoot.Attributes.Append(doc.CreateAttribute(KPathAttribute));
			listRoot.Attributes[KPathAttribute].Value = confFileName;

			Model.Save(listRoot, doc);
		}

		public override void Load(XmlNode infoNode)
		{
			base.Load(infoNode);
			Model.Load(infoNode);
		}
		

		public override void SaveConnections(XmlNode connectionsRoot, XmlDocument doc)
		{
			// input
			// connections are stored as numbers of channels which we need to reconstruct

			XmlNode inputs = doc.CreateNode(XmlNodeType.Element, KInputsTag, null);
			foreach (InputChannel ich in Model.Inputs)
			{
				ich.Save(inputs, doc);
			}
			
			// and to save changes to connectionRoot we need to append them (?)
			connectionsRoot.AppendChild(inputs);

			XmlNode outputs = doc.CreateNode(XmlNodeType.Element, KOutputsTag, null);
			foreach (OutputChannel och in Model.Outputs)
			{
				och.Save(outputs, doc);
			}
			
			connectionsRoot.AppendChild(outputs);
		}

		public override void LoadConnections(XmlNode connectionsNode)
		{
			foreach (XmlNode in_out in connectionsNode.ChildNodes)
			{
				if (in_out.Name.Equals(KInputsTag))
				{
					foreach (XmlNode input in in_out.ChildNodes)
					{
						int index = Convert.ToInt32(input.Attributes[InputChannel.KIndexAttr].Value);
						Model.Inputs[index].Load(input);
					}
				}
				else if (in_out.Name.Equals(KOutputsTag))
				{
					foreach (XmlNode output in in_out.ChildNodes)
					{
						int index = Convert.ToInt32(output.Attributes[OutputChannel.KIndexAttr].Value);
						Model.Outputs[index].Load(output);
					}
				}
			}
		}

		public override object Clone()
		{
			// Find the highest manager
			DdoManager master = Create(View.Position, confFileName);

			XmlDocument doc = new XmlDocument();
			XmlNode localRoot = doc.CreateNode(XmlNodeType.Element, "Clone", null);
			
			Save(localRoot, doc);
			master.Load(localRoot);
			
			XmlNode localConnectionsRoot = doc.CreateNode(XmlNodeType.Element, "Clone", null);
			SaveConnections(localConnectionsRoot, doc);
			
			master.LoadConnections(localConnectionsRoot);

			return master;
		}

		public override void Delete()
		{
			base.Delete();
		}

		public override string GetName()
		{
			return Model.Name;
		}

		public override void SetName(string n)
		{
			Model.Name = n;
		}

		public override string ToString()
		{
			return this.GetName();
		}
        #endregion

        #endregion
        #region class properties

        [System.ComponentModel.Browsable(false)]
		public ConnectableGroupedObjectView View
		{
			get { return (ConnectableGroupedObjectView)base.View; }
			set { base.View = value; }
		}

		[System.ComponentModel.Browsable(false)]
		public DdoModel Model
		{
			get { return (DdoModel)base.Model; }
			set { base.Model = value; }
		}
        protected string confFileName = string.Empty;
        #endregion
	}	
}
