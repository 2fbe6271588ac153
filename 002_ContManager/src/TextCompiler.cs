using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace ContManager
{
	/// <summary>
	/// Compiles the configuration of all units to a text config file for the board.
	/// </summary>
	class TextCompiler
	{
		private string KTab = "    ";
		private string KSpace = " ";
		private string KUnit = "Unit";
		private string KUnitEnd = "UnitEnd";
		private string KData = "Data";
		private string KEndData = "EndData";
		
		private string KMask = "Mask";
		private string KInfo = "Info";
		private string KConfig = "Config";
		private string KString = "String";
		private string KList = "List";
		private string KOut = "Out";
		private string KFrom = "From";
		private string KResult = "Result";
		private string KEnd = "END";
		private string KAction = "Action";
		private string KInstr = "Instr";
		private string KTo = "to";
		private string KActEnd = "ActEnd";
		
		private string KStringParam = "string";
		private string K0x = "0x";
			
		public void Compile(String fileName)
		{
			//Create a new file or overwrite existent file
			using (StreamWriter fileStream = new StreamWriter(fileName, false, Encoding.GetEncoding(1251)))
			{
				DdoModel model;

				// Foreach MonitorUI.MainManager.Controllers
				// Append it's DdoModel - call AppendDdoModel (fileStream, model);
				foreach (BaseObjectManager man in MonitorUI.MainManager.Controllers)
				{
					model = ((DdoManager)man).Model;
					AppendDdoModel(fileStream, model);
				}

				// Output to fileStream END
				fileStream.WriteLine(KEnd);
			}
		}
		
		public void AppendDdoModel(StreamWriter fileStream, DdoModel model)
		{
			StringBuilder tmp = new StringBuilder(100, 250);

			// Append Unit header
			// Unit <name> <ID> <PARAM0>
			// Unit              HexaDIn04               0x0104
			tmp.Append(KUnit);
			tmp.Append(KSpace);
			tmp.Append(model.UnitType);
			tmp.Append(KSpace);
			tmp.Append(K0x);
			tmp.Append(model.Param0.ToString("X4"));

			fileStream.WriteLine(tmp.ToString());
			tmp.Remove(0, tmp.Length);			
			
			// Mask 0x00000001
			tmp.Append(KTab);
			tmp.Append(KMask);
			tmp.Append(KSpace);
			tmp.Append(K0x);
			tmp.Append(model.UnitMask.ToString("X8"));

			fileStream.WriteLine(tmp.ToString());
			tmp.Remove(0, tmp.Length);
			
			// Info 0x01FF
			tmp.Append(KTab);
			tmp.Append(KInfo);
			tmp.Append(KSpace);
			tmp.Append(K0x);
			tmp.Append(model.UnitInfo.ToString("X4"));
			
			fileStream.WriteLine(tmp.ToString());
			tmp.Remove(0, tmp.Length);
			
			// Config
			tmp.Append(KTab);
			tmp.Append(KConfig);
			fileStream.WriteLine(tmp.ToString());

			// Output to fileStream unit name as string
			// String 0 HexaDIn04
			AppendString(fileStream, model.Name, 0);
			string strParam = KStringParam + "0";

			// Other strings
			int i = 0;
			bool IsString = true;
			String tmpStr;
			do
			{
				tmpStr = "";
				try
				{
					// Get string with param name
					model.CompilerParams[strParam].GetString(out tmpStr);
				}
				catch 
				{
					IsString = false;	
				}

				// Raw string to output
				if (IsString)
				{
					AppendString(fileStream, tmpStr, i + 1);
				}
				
				i++;
				strParam = KStringParam + i.ToString();
			} while (IsString);

			// For every element in Model.Inputs
			for (int j = 0; j < model.Inputs.Count; j++)
			{
				AppendList (fileStream, model, j);
			}

			// For every element in Model.Outputs
			for (int j = 0; j < model.Outputs.Count; j++)
			{
				AppendActions (fileStream, model, j);
			}
			
			AppendDevConfig (fileStream, model);
			
			// Output to fileStream end of unit (UnitEnd)
			// UnitEnd
			tmp.Remove(0, tmp.Length);
			tmp.Append(KTab);
			tmp.Append(KUnitEnd);
			
			fileStream.WriteLine(tmp.ToString());
			// intial string
			fileStream.WriteLine("");
		}

		// Append plain string to file (without primary headers)
		public void AppendString(StreamWriter fileStream, string txt, int stringIndex)
		{
			// String 
			StringBuilder tmp = new StringBuilder(60, 60);
			tmp.Append(KTab);
			tmp.Append(KTab);
			tmp.Append(KString);
			tmp.Append(KSpace);
			
			// <StringIndex> 
			tmp.Append(stringIndex);
			tmp.Append(KSpace);

			// replace spaces with '_' characters and trim to 20 characters
			string str = txt.Replace(' ', '_');
			if (str.Length > 20)
			{
				str = str.Substring(0, 20);
			}
				
			// <STR>
			tmp.Append(str);
			
			fileStream.WriteLine(tmp.ToString());
		}
		
		// Compute CRC16 of the block
		public ushort GetCRC16(byte[] pcBlock, int aLength, ushort startVal)
		{
			ushort crc = startVal;
			ushort i = 0;

			ushort len = (ushort)aLength;

			while (len-- > 0)
			{
				crc ^= pcBlock[i];
				i++;
				
				for (byte j = 0; j < 8; j++)
				{
					crc = ((crc & 0x0001) != 0) ? (ushort)((crc >> 1) ^ 0x8409) : (ushort)(crc >> 1);
				}
			}

			return crc;
		}

		// Append Model DevConfig data
		public void AppendDevConfig(StreamWriter fileStream, DdoModel model)
		{
			if (model.ConfigurationData == null || (model.ConfigurationData.Length == 0))
			{
				return;
			}

			StringBuilder tmp = new StringBuilder(60, 60);

			// Data
			tmp.Append(KTab);
			tmp.Append(KTab);
			tmp.Append(KData);
			tmp.Append(KSpace);
			// 0x000003143806020000002C000011007F
			tmp.Append("0x00");
			fileStream.WriteLine(tmp.ToString());
			
			// add space for 2 CRC bytes
			int totalLength = model.ConfigurationData.Length + 2;

			// divergence on 4 byte margin
			if ((model.ConfigurationData.Length + 2) % 4 != 0)
			{
				totalLength += (4 - (model.ConfigurationData.Length + 2) % 4);
			}
			byte[] dataToWrite = new byte[totalLength];

			for (int i = 0; i < model.ConfigurationData.Length; i++)
			{
				dataToWrite[i] = model.ConfigurationData[i];
			}

			// last two bytes are the CRC
			ushort crc = GetCRC16(dataToWrite, totalLength - 2, model.CrcStartValue);
			dataToWrite[totalLength - 2] = (byte)(crc % 256);
			dataToWrite[totalLength - 1] = (byte)(crc / 256);

			for (int i = 0; i < totalLength; i += 4)
			{
				uint dataDword = (uint)(dataToWrite[i] + dataToWrite[i + 1] * 256 + dataToWrite[i + 2] * 256 * 256 + dataToWrite[i + 3] * 256 * 256 * 256);

				tmp.Remove(0, tmp.Length);
				tmp.Append(KTab);
				tmp.Append(KTab);
				tmp.Append(KTab);
				tmp.Append(dataDword.ToString("X8"));
				
				fileStream.WriteLine(tmp.ToString());
			}
			
			// EndData
			tmp.Remove(0, tmp.Length);
			tmp.Append(KTab);
			tmp.Append(KTab);
			tmp.Append(KEndData);
			
			fileStream.WriteLine(tmp.ToString());
		}
		
		// Append list (part of Ddo model)
		public void AppendList(StreamWriter fileStream, DdoModel model, int inputChannelIndex)
		{
			// Zero size inputs don't needed for module
			if ((model.Inputs.Count == 0) || (model.Inputs[inputChannelIndex].OutputsCount() == 0))
			{
				return;
			}

			StringBuilder tmp = new StringBuilder(60, 60);

            // List index mergType param   
			// List 0     SINGLE 	0    
			tmp.Append(KTab);
			tmp.Append(KTab);
			tmp.Append(KList);
			tmp.Append(KSpace);
			tmp.Append(inputChannelIndex);
			tmp.Append(KSpace);
			tmp.Append(MergingEnumToString(model.Inputs[inputChannelIndex].Merging));
			tmp.Append(KSpace);
			tmp.Append(model.Inputs[inputChannelIndex].MergeParam);
			
			fileStream.WriteLine(tmp.ToString());
			
			// Out n' from index
			for (int i = 0; i < model.Inputs[inputChannelIndex].OutputsCount(); i++)
			{
				OutputChannel active = model.Inputs[inputChannelIndex].Output(i);
				int indexOverall;

				// find manager index of given output
				indexOverall = MonitorUI.MainManager.Controllers.IndexOf(active.Parent.Manager);

				// find output channel index in unit
				int idxInUnit = active.Parent.Outputs.IndexOf(active);

				tmp.Remove(0, tmp.Length);
				tmp.Append(KTab);
				tmp.Append(KTab);
				tmp.Append(KTab);
				// Out 1 from 3
				tmp.Append(KOut);
				tmp.Append(KSpace);
				// index in Ddo.Output
				tmp.Append(idxInUnit);
				tmp.Append(KSpace);
				tmp.Append(KFrom);
				tmp.Append(KSpace);
				// index of element in Inputs
				tmp.Append(indexOverall);
				
				fileStream.WriteLine(tmp.ToString());
			}
				
			// Result msk
			tmp.Remove(0, tmp.Length);
			tmp.Append(KTab);
			tmp.Append(KTab);
			tmp.Append(KTab);
			// Result 0xFFFF
			tmp.Append(KResult);
			tmp.Append(KSpace);
			tmp.Append(K0x + model.Inputs[inputChannelIndex].ResultProc.ToString("X4"));

			fileStream.WriteLine(tmp.ToString());
		}

		// Append actions (part of Ddo model)
		public void AppendActions(StreamWriter fileStream, DdoModel model, int outChannelIndex)
		{
			// Zero size outputs don't needed for module
			if ((model.Outputs.Count == 0) || (model.Outputs[outChannelIndex].GetInstructionsCount() == 0))
			{
				return;
			}

			StringBuilder tmp = new StringBuilder(60, 60);

			// Action n where n is index
			tmp.Append(KTab);
			tmp.Append(KTab);
			// Action 0
			tmp.Append(KAction);
			tmp.Append(KSpace);
			// <idx>
			tmp.Append(outChannelIndex);
			
			fileStream.WriteLine(tmp.ToString());
			
			// For every instruction in channel
			// Instr 0x9023     to        1 (from Server EngSimulator-Analogic strings)
			for (int i = 0; i < model.Outputs[outChannelIndex].GetInstructionsCount(); i++)
			{
				Instruction instr = model.Outputs[outChannelIndex].GetInstruction(i);
				int indexOverall;

				// find manager index of given output
				indexOverall = MonitorUI.MainManager.Controllers.IndexOf(instr.Item);

				tmp.Remove(0, tmp.Length);
				tmp.Append(KTab);
				tmp.Append(KTab);
				tmp.Append(KTab);
				
				// Instr 0x8012 to 02
				tmp.Append(KInstr);
				tmp.Append(KSpace);
				// 0x9123
				tmp.Append(K0x + instr.Code.ToString("X4"));
				tmp.Append(KSpace);
				tmp.Append(KTo);
				tmp.Append(KSpace);
				// index of element in Inputs
				tmp.Append(indexOverall);

				fileStream.WriteLine(tmp.ToString());
			}

			// End of action ActEnd
			tmp.Remove(0, tmp.Length);
			tmp.Append(KTab);
			tmp.Append(KTab);
			tmp.Append(KTab);
			tmp.Append(KActEnd);
			
			fileStream.WriteLine(tmp.ToString());
		}

		// Convert mergeType to its string constant
		private string MergingEnumToString(MergeType mt)
		{
			switch (mt)
			{
				case MergeType.ESingle:
					return "SINGLE";
				case MergeType.EMin:
					return "MIN";
				case MergeType.EMax:
					return "MAX";
				case MergeType.ESum:
					return "SUM";
				case MergeType.EAllEqalToParam:
					return "ALL_EQ";
				case MergeType.EAnyEqalToParam:
					return "ANY_EQ";
				case MergeType.ESumEqalToParam:
					return "SUM_EQ";
				case MergeType.EAllGtThanParam:
					return "ALL_GT";
				case MergeType.EAnyGtThanParam:
					return "ANY_GT";
				case MergeType.ESumGtThanParam:
					return "SUM_GT";
				case MergeType.EAllLtThanParam:
					return "ALL_LT";
				case MergeType.EAnyLtThanParam:
					return "ANY_LT";
				case MergeType.ESumLtThanParam:
					return "SUM_LT";
			}

			return "SINGLE";
		}
 	}	
}
