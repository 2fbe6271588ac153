using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ContManager
{
	// класс, собственно, выполняющий компиляцию модели MainManager.Controllers в файл
	// в текстовом формате, по указанному в Compile() пути
	class TextCompiler
	{
		#region Members

		// кэшированные индексы входных и выходных каналов
		// индекс хранится в виде смещения, может быть как положительным, так и отрицательным
		Dictionary<Port, int> inputIndices	= new Dictionary<Port, int>();
		Dictionary<Port, int> outputIndices	= new Dictionary<Port, int>();

		// директивы
		String KTab			= "    ";
		String KSpace		= " ";
		String KUnit		= "Unit";
		String KUnitEnd		= "UnitEnd";
		String KData		= "Data";
		String KEndData		= "EndData";
		String KMask		= "Mask";
		String KInfo		= "Info";
		String KConfig		= "Config";
		String KString		= "String";
		String KList		= "List";
		String KOut			= "Out";
		String KFrom		= "From";
		String KResult		= "Result";
		String KEnd			= "END";
		String KAction		= "Action";
		String KInstr		= "Instr";
		String KTo			= "to";
		String KActEnd		= "ActEnd";
		String K0x			= "0x";

		private const int KBytesInARow = 8;
		private const int KCrcLength = 2;

		#endregion

		ParamsCompiler paramsCompiler = new ParamsCompiler();

		// записывает файл компиляции для MainManager.Controllers в fileName
		public void Compile( string fileName, bool log )
		{
			using ( StreamWriter sw = new StreamWriter( fileName, false, Encoding.GetEncoding( 1251 ) ) )
			{
				StreamWriter logStream = null;
				if ( log )
				{
					logStream =  new StreamWriter( PathTools.FormFullDataFileName( "compile.log" ), false, Encoding.GetEncoding( 1251 ) );
					logStream.WriteLine( "Журнал компиляции файла " + fileName );
				}

				// мы должны разместить порты в одну последовательность, согласованную с массивом MainManager.Controllers
				
				inputIndices.Clear();
				outputIndices.Clear();

				DdoModel model;
				foreach( BaseObjectManager obj in ConfiguratorUI.MainManager.Controllers )
				{
					model = ( (DdoManager)obj ).Model;
					if( model.UnitType != string.Empty )
					{
						PrecalcChannelIdx( model.Inputs, inputIndices );
						PrecalcChannelIdx( model.Outputs, outputIndices );
					}
				}

				foreach( BaseObjectManager obj in ConfiguratorUI.MainManager.Controllers )
				{
					model = ( (DdoManager)obj ).Model;
					if(model.UnitType != string.Empty)
						AppendDdoModel(sw, model, logStream );
				}

				if ( logStream != null )
					logStream.Close();

				sw.WriteLine( KEnd );
			}
		}

		// вычисление индексов портов
		void PrecalcChannelIdx( Port rc, Dictionary<Port, int> dict )
		{
			int i = 0;
			int startFolderIndex;

			foreach ( Port p in rc )
			{
				if ( !p.IsFolder )
				{
					// если в порту указано явно смещение - то оно опрелеляет индекс, иначе индекс должен идти по порядку.

					if ( p.CompileIndex >= 0 )
					{
						// значит явно указано смещение
						i = p.CompileIndex;
					}

					dict.Add( p, i );
					i++;
				}
				else
				{
					// для папки индекс ее портов (а индекса у папки нет) вычисляется как явно заданный 
					// для папки или следующий за тем, что получился у предыдущих портов

					if ( p.Visible )
					{
						if ( p.CompileIndex >= 0 )
							i = p.CompileIndex;

						startFolderIndex = i;

						foreach ( Port subPort in p )
						{
							if ( subPort.CompileIndex >= 0 )
							{
								// значит явно указано смещение
								i = subPort.CompileIndex;
							}
							if ( subPort.CompileOffset > 0 )
							{
								// значит нужно сместить относительно начала группы
								i = startFolderIndex + subPort.CompileOffset;
							}

							dict.Add( subPort, i );
							i++;
						}
					}
				}
			}
		}

		//записывает РМ (параметры, комманды и т.д. во входной поток 
		public void AppendDdoModel( StreamWriter fileStream, DdoModel model, StreamWriter logStream )
		{
			if (logStream != null)
			{
				logStream.WriteLine( "================================================" );
				logStream.WriteLine( "Компилирую " + model.Name + ", типа " + model.ModelName );
				logStream.WriteLine();
				DumpProperties( model, logStream );
			}

			var sb = new StringBuilder(100, 250);

			// Записываем заголовок
			sb.Append(KUnit).Append(KSpace).Append(model.UnitType).Append(KSpace).Append(K0x);
			CustomFlag IDPribor = model.Properties.FindByName("ID прибора");
			if(IDPribor!=null)
				sb.Append(((IntegerFlag)IDPribor).Value.ToString("X4"));
			else
				sb.Append(model.Param0.ToString("X4"));
			fileStream.WriteLine(sb.ToString());

			//Записываем маску
			sb.Remove(0, sb.Length);
			sb.Append(KTab).Append(KMask).Append(KSpace).Append(K0x);
			sb.Append(model.UnitMask.ToString("X8"));
			fileStream.WriteLine(sb.ToString());

			// Записываем Info		
			sb.Remove(0, sb.Length);
			sb.Append(KTab).Append(KInfo).Append(KSpace).Append(K0x);
			sb.Append(model.UnitInfo.ToString("X4"));
			fileStream.WriteLine(sb.ToString());

			sb.Remove(0, sb.Length);
			sb.Append(KTab).Append(KConfig);
			fileStream.WriteLine(sb.ToString());
			// Записываем имя элемента
			AppendString(fileStream, model.Name, 0); // по затыке - всегда 0

			// теперь индексы названий каналов. Начинаем считать их с количества блоков
			int strCnt = 1; // затычка на количество блоков

			// Названия всех выходов задаются первыми. 
			// Теперь входные группы могут из сильной позиции перегружать имя выходного порта. 
			// А вот входных портов это никак не касается. 

			// Отработать названия выходов
			OutputPort op;
			Int32 startFolderIndex;
			foreach( Port p in model.Outputs )
			{
				if( !p.IsFolder )
				{
					op = (OutputPort)p;
					if( op.Named )
					{
						if( op.StrIdx > 0 )
						{
							// порту задан явный индекс названия
							strCnt = op.StrIdx;
						}
						AppendString(fileStream, p.Name, strCnt);
						strCnt++;
					}
				}//if( !p.IsFolder )
				else
				{
					// Группы портов. Мы рисуем. Ну не задают они действия - нет? Так и не шххерим.
					// а вот задают - заводим название. Теоретически оно ниоткуда не видно, но
					// параллельные провода вряд ли сделать. 
					if( p.Visible )
					{
						startFolderIndex = 0;
						if( p.Named )
						{
							if( p.StrIdx > 0 )
							{
								// группе задан явный индекс
								strCnt = p.StrIdx;
							}
							AppendString(fileStream, p.Name, strCnt);
							startFolderIndex = strCnt;
							strCnt++;
						}
						foreach( OutputPort subPort in p )
						{
							if( subPort.Named )
							{
								if( subPort.StrIdx > 0 )
								{
									// порту задан явный индекс названия
									strCnt = subPort.StrIdx;
								}
								if( subPort.StrOffset > 0 )
								{
									// порту задано смещение относительно начала группы
									strCnt = startFolderIndex + subPort.StrOffset;
								}
								AppendString(fileStream, subPort.Name, strCnt);
								strCnt++;
							}
						}
					}// if p.Visible
				}
			}

			// и теперь привязки входных портов

			int outCnt = 0;
			int inCnt = 0;
			int i;
			foreach( Port p in model.Inputs )
			{
				if( !p.IsFolder )
				{
					AppendList(fileStream, (InputPort)p, inCnt);
				}
				else if( p.Visible )
				{
					// входные группы портов (скрытые не индексируются и не компилируются)
					i = 0;
					inCnt++;
					foreach( InputPort subPort in p )
					{
						AppendList(fileStream, subPort, i);
						i++;
					}
				}
			}
			// и действия по входам
			// блоковый индекс теперь не нужен, используем просто индекс порта
			outCnt = 0;
			inCnt = 0;
			foreach( Port p in model.Outputs )
			{
				if( !p.IsFolder )
				{
					AppendActions(fileStream, (OutputPort)p, GetOutChannelIndex( p ));
					outCnt++;
				}
				else
				{
					// выходные группы портов
					i = 0;
					inCnt++;
					foreach( OutputPort subPort in p )
					{
						AppendActions(fileStream, subPort, p.CompileIndex == 0 ? ( 256 * inCnt ) : ( p.CompileIndex + i ) );
						i++;
					}
				}
			}

			AppendDevConfig( fileStream, model, logStream );

			sb.Remove(0, sb.Length);
			sb.Append(KTab).Append(KUnitEnd);
			fileStream.WriteLine(sb.ToString());

			fileStream.WriteLine( "" );
		}

		// Выдает в лог информацию о свойствах и их значениях
		private void DumpProperties( DdoModel model, StreamWriter logStream )
		{
			logStream.WriteLine("Список доступных свойств: ");

			CustomFlag[] flags = model.Properties.GetFullFlagsArray();
			var sb = new StringBuilder();

			foreach (CustomFlag cf in flags)
			{
				sb.Clear();

				sb.Append(cf.Category).Append(" / ").Append(cf.Name).Append(" = ");

				if (FlagsType.EInteger == cf.FlagType)
				{
					sb.Append((cf as IntegerFlag).Value);
				}
				else if (FlagsType.EBitfield == cf.FlagType)
				{
					sb.Append((cf as BitfieldFlag).GetConvertedValue());
				}

				logStream.WriteLine(sb.ToString());
			}
			logStream.WriteLine();
		}

		public void AppendString(StreamWriter fileStream, string txt, int stringIndex)
		{
			var sb = new StringBuilder(60, 60);
			sb.Append(KTab).Append(KTab).Append(KString).Append(KSpace);
			sb.Append(stringIndex).Append(KSpace);
			string name = txt.Replace(' ', '_');
			if (name.Length > 20)
				name = name.Substring(0, 20);
			sb.Append(name);
			fileStream.WriteLine(sb.ToString());
		}

		// считает CRC16 для кучки байт.

		public UInt16 GetCRC16(byte[] pcBlock, int aLength, UInt16 startVal)
		{
			UInt16 crc = startVal;
			UInt16 i = 0;
			UInt16 len = (UInt16)aLength;

			while( len-- > 0 )
			{
				crc ^= pcBlock[i];
				i++;
				for( Byte j = 0; j < 8; j++ )
				{
					crc = ( crc & 1 ) > 0 ? (UInt16)( ( crc >> 1 ) ^ 0x8409 ) : (UInt16)( crc >> 1 );
				}
			}

			return crc;
		}

		
		
		// Записывает файл конфигурации
		public void AppendDevConfig(StreamWriter fileStream, DdoModel model, StreamWriter logStream)
		{
			if(model.ConfigurationData == null || model.ConfigurationData.Length == 0)
				return;

			if (logStream != null)
			{
				logStream.WriteLine( "Cостояние конфигурации по умолчанию:" );
				DumpModelConfData( model, logStream );
				logStream.WriteLine();
			}

			var sb = new StringBuilder(60, 60);

			sb.Append(KTab).Append(KTab).Append(KData).Append(KSpace).Append( "0x00" );
			fileStream.WriteLine(sb.ToString());

			//Применяем параметры из коллекции 
			ParamsBuilder builder;
			if (model.ParamsScript != string.Empty)
			{
				builder = paramsCompiler.Compile(model, logStream);
				if (builder != null)
				{
					try
					{
						builder.Process();
						builder.UpdateModelConf();
					}
					catch ( Exception ex )
					{
						MessageBox.Show( "Ошибка в параметрах элемента \"" + model.Name + "\".\n" + ex.Message );
					}
				}
				else
				{
					MessageBox.Show("Ошибка в описании элемента \"" + model.Name + "\".\nВозможно файл описания поврежден."
						+ "\nПереустановите конфигуратор."
						, "Ошибка описания", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			if (logStream != null)
			{
				logStream.WriteLine("Cостояние конфигурации после применения свойств:");
				DumpModelConfData( model, logStream );
				logStream.WriteLine();
			}

			// считаем CRC16 для конфигурации
			// количество байт данных должно быть кратным 4 + 2 байта на контрольную сумму
			int len = model.ConfigurationData.Length + KCrcLength;
			if( ( model.ConfigurationData.Length + KCrcLength ) % 4 != 0 )
				len += 4 - ( model.ConfigurationData.Length + KCrcLength ) % 4;
			var pCRC = new byte[len];

			for( int i = 0; i < model.ConfigurationData.Length; i++ )
				pCRC[i] = model.ConfigurationData[i];

			UInt16 crc16 = GetCRC16( pCRC, len - KCrcLength, model.CrcStartValue );
			pCRC[len - KCrcLength] = (byte)( crc16 % 256 );
			pCRC[len - KCrcLength + 1] = (byte)( crc16 / 256 );

			// а теперь формируем строки
			for( int i = 0; i < len; i += 4 )
			{
				UInt32 a = (UInt32)( pCRC[i] + pCRC[i + 1] * 256 +
						pCRC[i + 2] * 65536 + pCRC[i + 3] * 16777216 );
				sb.Remove( 0, sb.Length );
				sb.Append(KTab).Append(KTab).Append(KTab).Append( a.ToString( "X8" ) );
				fileStream.WriteLine(sb.ToString());
			}


			sb.Remove(0, sb.Length);
			sb.Append(KTab).Append(KTab).Append(KEndData);
			fileStream.WriteLine(sb.ToString());
		}

		// Дамп конфигурации для заданного элемента в лог-файл
		private static void DumpModelConfData( DdoModel model, StreamWriter logStream )
		{
			var cS = new StringBuilder( 26 );

			for( int k = 0; k < model.ConfigurationData.Length; k++ )
			{
				if( k % KBytesInARow == 0 )
				{
					logStream.WriteLine( cS.ToString() );
					cS.Remove( 0, cS.Length );
				}

				string hexValue = String.Format( "{0,2:X2} ", model.ConfigurationData[k] );

				cS.Append( hexValue );
			}

			if( cS.Length > 0 )
			{
				logStream.WriteLine( cS.ToString() );
			}
		}

		public void AppendList(StreamWriter fileStream, InputPort ic, int chIdx)
		{
			if( ic.OutputsCount() == 0 )
			{
				return;
			}

			var sb = new StringBuilder(60, 60);
			sb.Append(KTab).Append(KTab).Append(KList).Append(KSpace);
			sb.Append(GetInChannelIndex(ic));
			sb.Append(KSpace);
			sb.Append(MergingEnumToString(ic.Merging));
			sb.Append(KSpace);
			sb.Append(ic.MergeParam);

			fileStream.WriteLine(sb.ToString());

			for( int j = 0; j < ic.OutputsCount(); j++ )
			{
				OutputPort outPort = ic.Output( j );
				if( outPort.ElementModel.UnitType == string.Empty || !outputIndices.ContainsKey( outPort ) ) continue;

				int unitN = ConfiguratorUI.MainManager.Controllers.IndexOf( outPort.ElementModel.Manager );
				int chOut = GetOutChannelIndex( outPort );

				sb.Remove(0, sb.Length);
				sb.Append(KTab).Append(KTab).Append(KTab).Append(KOut).Append(KSpace);
				sb.Append(chOut);
				sb.Append(KSpace)
					.Append(KFrom)
					.Append(KSpace);
				sb.Append(unitN);
				fileStream.WriteLine(sb.ToString());
			}

			sb.Remove(0, sb.Length);
			sb.Append(KTab).Append(KTab).Append(KTab).Append(KResult).Append(KSpace);
			sb.Append(K0x + ic.ResultProc.ToString("X4"));
			fileStream.WriteLine(sb.ToString());
		}

		// метод для получения порядкового номера канала по порту.
		// Порядковый номер может отличаться от индекса порта
		private int GetOutChannelIndex(Port oc)
		{
			return outputIndices[oc];
		}
		private int GetInChannelIndex(Port oc)
		{
			return inputIndices[oc];
		}

		public void AppendActions( StreamWriter fileStream, OutputPort output, int outChannelIndex )
		{
			if ( output.GetInstructionsCount() == 0 )
				return;

			var sb = new StringBuilder( 60, 60 );
			sb.Append( KTab ).Append( KTab ).Append( KAction ).Append( KSpace );
			sb.Append( GetOutChannelIndex( output ) );

			fileStream.WriteLine( sb.ToString() );

			for( int j = 0; j < output.GetInstructionsCount(); j++ )
			{
				Instruction instr = output.GetInstruction( j );
				int unitN = ConfiguratorUI.MainManager.Controllers.IndexOf( instr.Item );

				sb.Remove(0, sb.Length);
				sb.Append(KTab).Append(KTab).Append(KTab).Append(KInstr).Append(KSpace);
				sb.Append( K0x + instr.Code.ToString( "X4" ) );
				sb.Append(KSpace)
					.Append(KTo)
					.Append(KSpace);
				sb.Append( unitN );
				fileStream.WriteLine(sb.ToString());
			}

			sb.Remove(0, sb.Length);
			sb.Append(KTab).Append(KTab).Append(KTab).Append(KActEnd);
			fileStream.WriteLine(sb.ToString());
		}

		// Возвращает строковое представление перечисления типа агрегации по входу
		public static string MergingEnumToString( MergeType mt )
		{
			switch ( mt )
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

				default:
					return "SINGLE";
			}
		}
	}
}
