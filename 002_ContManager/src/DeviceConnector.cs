/*
 * Finds a controller on one of the machine's serial ports and then polls it on a background
 * thread. StartReciever stores the target address and ID and starts ExchangeThread. That thread
 * scans the ports listed in the registry and identifies the device either with a discovery request
 * (UpdateCurrentState) or with a full-state request (GetFullDeviceState). It then raises
 * DeviceConnected and, if found, polls about once a second. Every exchange goes through
 * SendCommandRecieveAnswer, which appends a CRC, retries and strips the CRC from the answer; each
 * poll's answer is split into per-device event codes for the events log and a state block for the
 * widget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO.Ports;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ContManager
{
  /// <summary>
  /// Класс, реализующий бизнес-логику Монитора. Класс-синглтон.
  /// </summary>
  class DeviceConnector
  {
    /// <summary>
    /// Lazily created by the Static property on first access.
    /// </summary>
    private static DeviceConnector _devConStatic = null;

    /// <summary>
    /// One port object reused for every port tried; PortNumber is changed before each Open.
    /// </summary>
    private RealSerialPort _port = new RealSerialPort();
    /// <summary>
    /// Shared between the UI side (StartReciever, StopConnection) and the exchange thread; read and
    /// written only under threadContinueLock.
    /// </summary>
    private bool _continueConnectionRequests = true;
    /// <summary>
    /// Address and ID are kept as separate low and high bytes because they are copied straight into
    /// request packets and compared byte by byte against answers.
    /// </summary>
    private byte devAddrL;
    private byte devAddrH;
    private byte devIdL;
    private byte devIdH;
    /// <summary>
    /// Sequence byte placed in each full-state request; it cycles within 0..15.
    /// </summary>
    private byte requestIndex = 1;
    private int _defaultPort = 0;

    public delegate void DeviceConnectedDelegate(bool connected, ushort DeviceId, ushort DeviceAddr);
    public event DeviceConnectedDelegate DeviceConnected;

    private object threadContinueLock = new object();
    private Thread _readingThread = null;

    /// <summary>
    /// Order matters: the i-th entry receives the i-th two-bit event code parsed by ParseEvent.
    /// </summary>
    private List<PhysicalManager> deviceListToUpdate = new List<PhysicalManager>(1000);

    #region constants

    public const ushort KCrcStartVal = 0;
    public const byte KVersion = 1;
    public const int KRequestPacketLen = 5;
    /// <summary>
    /// Size of the read buffer, including the two trailing CRC bytes.
    /// </summary>
    public const int KAnswerPacketLen = 69;

    public const int KMaxRetryAttempts = 10;
    public const int KSleepTimeIntervalMs = 100;
    public const int KDevBaudrate = 9600;

    public const int KMaxPackagesCount = 1024;

    #endregion constants

    public const int KLogMessageLength = 16;

    public DeviceConnector()
    {
    }

    public static DeviceConnector Static
    {
      get
      {
        if (_devConStatic == null)
          _devConStatic = new DeviceConnector();
        return _devConStatic;
      }
    }

    /// <summary>
    /// Bit-by-bit CRC-16 over the first aLength bytes, shifting right and XOR-ing the constant
    /// whenever a set low bit falls out. Appending the result low byte first makes the CRC over the
    /// whole packet come out zero, which is the test applied to answers below.
    /// </summary>
    public UInt16 GetCRC16(byte[] pcBlock, Int32 aLength, UInt16 startVal)
    {
      ushort crc = startVal;
      ushort len = 0;
      ushort lengh = (ushort)aLength;
      while (lengh-- > 0)
      {
        crc ^= pcBlock[len++];
        for (byte i = 0; i < 8; i++)
          crc = ((crc & 1) > 0) ? (ushort)((crc >> 1) ^ 0x8409) : (ushort)(crc >> 1);
      }
      return crc;
    }

    private void SendCommandRecieveAnswer(byte[] command, int commandSize, byte[] answer, out int answerSize)
    {
      // Copy of the command with room for the two CRC bytes, low byte first; e.g. CRC 0x1234 is
      // written as 0x34 then 0x12.
      byte[] TmpBuffer = new byte[commandSize + 2];
      int i;
      for (i = 0; i < commandSize; i++)
      {
        TmpBuffer[i] = command[i];
      }
      UInt16 crc = GetCRC16(TmpBuffer, commandSize, KCrcStartVal);
      TmpBuffer[commandSize] = (byte)(crc % 256);
      TmpBuffer[commandSize + 1] = (byte)(crc / 256);
      var retryAttempts = 0;
      answerSize = 0;

      bool responseReceived = false;
      // Up to KMaxRetryAttempts (10) rounds; a short write skips reading and counts as a failed
      // attempt. On total failure answerSize stays 0.
      do
      {
        retryAttempts++;
        LogTools.Log(String.Format("** SendRecv ** попытка: {0} ", retryAttempts));
        int written = _port.Write(TmpBuffer, commandSize + 2);
        LogTools.Log(String.Format("** SendRecv ** отправлено: {0} ", commandSize + 2));
        if (written == commandSize + 2)
        {
          byte[] _answer = new byte[KAnswerPacketLen];
          int read = _port.Read(_answer, KAnswerPacketLen);
          LogTools.Log(String.Format("** SendRecv ** прочитано: {0} ", read));
          // An answer must be longer than its two CRC bytes, and its CRC over all read bytes, CRC
          // included, must be zero.
          if (read > 2 && GetCRC16(_answer, read, KCrcStartVal) == 0)
          {
            // Copies only the payload and never past the caller's buffer, while answerSize still
            // reports the full payload length.
            for (int j = 0; j < read - 2 && j < answer.Length; j++)
            {
              answer[j] = _answer[j];
            }
            answerSize = read - 2;
            LogTools.Log(String.Format("** SendRecv ** готово, ответ без обрамлений занимает {0} ", answerSize));
            responseReceived = true;
          }
          else
          {
            LogTools.Log("** SendRecv ** црц не совпало! спросим еще");
          }
        }
      } while (retryAttempts < KMaxRetryAttempts && !responseReceived);
    }

    #region bytes to smth

    /// <summary>
    /// Reads four bytes little-endian: e.g. 01 02 00 00 gives 0x0201 = 513. Returns 0 when the four
    /// bytes do not fit, so 0 is also the out-of-range result.
    /// </summary>
    public static uint BytesToUint(byte[] array, int offset)
    {
      if (offset + 4 > array.GetLength(0)) return 0;

      uint res = 0;
      for (int i = offset + 3; i >= offset; i--)
      {
        res *= 256;
        res += array[i];
      }
      return res;
    }

    /// <summary>
    /// Little-endian: bytes 0x34, 0x12 give 0x1234; returns 0 when two bytes do not fit.
    /// </summary>
    public static ushort BytesToUshort(byte[] array, int offset)
    {
      if (offset + 2 > array.GetLength(0)) return 0;

      ushort res = (ushort)(array[offset + 1] * 256 + array[offset]);
      return res;
    }

    #endregion bytes to smth

    /// <summary>
    /// Sends the two-byte discovery request and, on a 5-byte payload, takes its first four bytes as
    /// device address and ID, low byte first. ExchangeThread uses it when no address or ID is
    /// configured; the fifth byte is not read.
    /// </summary>
    public bool UpdateCurrentState()
    {
      LogTools.Log("-- Получение текущего состояния.... ");
      byte[] answer = new byte[10];
      byte[] request = new byte[2];
      request[0] = 0xfe;
      request[1] = 0x4;
      int answerLen = 0;
      SendCommandRecieveAnswer(request, 2, answer, out answerLen);
      LogTools.Log(String.Format("-- Получение текущего сост. размер ответа: {0} ", answerLen));
      if (answerLen != 5) return false;
      devAddrL = answer[0];
      devAddrH = answer[1];
      devIdL = answer[2];
      devIdH = answer[3];
      return true;
    }

    /// <summary>
    /// Records the target and starts the exchange thread if none exists or the previous one has
    /// finished. If a thread is still running, it only re-enables the continue flag, and that
    /// thread reads the new address and ID on its next request.
    /// </summary>
    public void StartReciever(UInt16 deviceId, UInt16 deviceAddr, int port)
    {
      _defaultPort = port;
      this.DeviceAddr = deviceAddr;
      this.DeviceID = deviceId;
      if (_readingThread == null)
      {
        _readingThread = new Thread(new ParameterizedThreadStart(ReadingThread));
        _readingThread.Start(this);
      }
      else
      {
        if (!_readingThread.IsAlive)
        {
          _readingThread = new Thread(new ParameterizedThreadStart(ReadingThread));
          _readingThread.Start(this);
        }
        else
          lock (threadContinueLock)
          {
            _continueConnectionRequests = true;
          }
      }
    }

    /// <summary>
    /// Thread entry point; the instance arrives as the start argument.
    /// </summary>
    private static void ReadingThread(object obj)
    {
      (obj as DeviceConnector).ExchangeThread();
    }

    /// <summary>
    /// True when either ID byte is non-zero.
    /// </summary>
    public bool IsDeviceKnown
    {
      get
      {
        return devIdH + devIdL > 0;
      }
    }

    /// <summary>
    /// Combines or splits the ID bytes: 0x1234 is stored as devIdH 0x12 and devIdL 0x34.
    /// </summary>
    public ushort DeviceID
    {
      get
      {
        return (ushort)(devIdH * 256 + devIdL);
      }
      set
      {
        devIdH = (byte)(value / 256);
        devIdL = (byte)(value % 256);
      }
    }

    public ushort DeviceAddr
    {
      get
      {
        return (ushort)(devAddrH * 256 + devAddrL);
      }
      set
      {
        devAddrL = (byte)(value % 256);
        devAddrH = (byte)(value / 256);
      }
    }

    /// <summary>
    /// Runs on the reading thread: port search first, then polling until StopConnection clears the
    /// flag.
    /// </summary>
    private void ExchangeThread()
    {
      _port.Close();
      //detect ports
      RegistryKey masterkey = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
      if (masterkey == null)
      {
        StateInfo.Static.SetState("Порты не найдены.");
        return;
      }
      String[] devnames = masterkey.GetValueNames();
      int[] portnumbers = new int[masterkey.ValueCount];

      // Each value is a port name such as COM12: the text up to its last digit is kept, and the
      // part after the first three characters is parsed, giving 12.
      for (int i = 0; i < masterkey.ValueCount; i++)
      {
        String val = (String)masterkey.GetValue(devnames[i]);
        char[] anyOf = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        string portName = val.Substring(0, val.LastIndexOfAny(anyOf) + 1);
        portnumbers[i] = Int32.Parse(val.Substring(3, portName.Length - 3));
      }
      LogTools.Log("----------------Поиск устройства------------");
      StateInfo.Static.SetState("Поиск устройства...");
      _port.BaudRate = KDevBaudrate;
      _port.AutoTimeouts = false;
      _port.ReadIntervalTimeout = 100;
      _port.ReadTotalTimeoutConstant = 2000;
      _port.ReadTotalTimeoutMultiplier = 1;
      _port.WriteTotalTimeoutConstant = 2;
      _port.WriteTotalTimeoutMultiplier = 0;
      bool deviceFound = false;
      bool continueConnectionRequests = false;
      // Resets the flag so a search starts even after an earlier StopConnection, and takes a local
      // copy for the loop condition.
      lock (threadContinueLock)
      {
        _continueConnectionRequests = true;
        continueConnectionRequests = _continueConnectionRequests;
      }
      while (!deviceFound && continueConnectionRequests)
      {
        // One-second pause before each pass over all ports.
        Thread.Sleep(1000);
        foreach (int portn in portnumbers)
        {
          _port.PortNumber = portn;
          // A stop request ends the current pass; the outer loop then sees the flag and exits.
          lock (threadContinueLock)
          {
            if (!_continueConnectionRequests)
              break;
          }
          LogTools.Log(String.Format("-- Проверяется порт {0}", portn));
          StateInfo.Static.SetState(String.Format("Проверяется порт {0}", portn));
          if (_port.Open())
          {
            // Without a configured address or ID, the discovery request identifies whatever device
            // answers; otherwise the port is accepted only if the configured device answers a
            // full-state request.
            if (this.DeviceID == 0 || this.DeviceAddr == 0)
            {
              if (!this.UpdateCurrentState())
              {
                _port.Close();
                continue;
              }
              deviceFound = true;
              break;
            }
            else
            {
              byte[] answer = new byte[128];
              int answerSize;

              if (!this.GetFullDeviceState(answer, out answerSize))
              {
                _port.Close();
              }
              else
              {
                deviceFound = true;
                break;
              }
            }
          }
        }
        StateInfo.Static.SetState("Ожидание...");
        lock (threadContinueLock)
        {
          continueConnectionRequests = _continueConnectionRequests;
        }
      }
      // Raised on this worker thread with the outcome of the search, found or not.
      if (DeviceConnected != null)
      {
        DeviceConnected(deviceFound, this.DeviceID, this.DeviceAddr);
      }
      if (!deviceFound)
      {
        StateInfo.Static.SetState("Устройство не найдено.");
        _port.Close();
        return;
      }

      StateInfo.Static.SetState("Подключено...");
      Thread.Sleep(500);
      // Set again so polling starts even if a stop was requested during the last search pass.
      lock (threadContinueLock)
      {
        _continueConnectionRequests = true;
      }
      do
      {
        byte[] Answer = new byte[128];
        int AnswerSize = 0;
        if (GetFullDeviceState(Answer, out AnswerSize))
        {
          // Bytes 6 and 7 hold the number of monitored devices, low byte first; event codes start
          // at offset 12 and the widget state at offset 8.
          int devCount = Answer[7] * 256 + Answer[6];

          //вывод журнала событий
          ParseEvent(Answer, 12, devCount);

          //обновление состояния на виджете
          MonitorUI.StateWidgetStatic.UpdateState(Answer, 8);

          StateInfo.Static.SetState("Соединение активно...");
          Thread.Sleep(1000);
        }
        else
        {
          StateInfo.Static.SetState("Ошибка чтения...");
          Thread.Sleep(1000);
        }
        lock (threadContinueLock)
        {
          continueConnectionRequests = _continueConnectionRequests;
        }
      } while (continueConnectionRequests);
      _port.Close();
      StateInfo.Static.SetState("Бездействие.");
    }

    /// <summary>
    /// Sends the 10-byte full-state request to the stored address and ID. It accepts the answer
    /// only if bytes 0 to 3 echo the address and ID and byte 5 is zero.
    /// </summary>
    private bool GetFullDeviceState(byte[] answ, out int answSize)
    {
      // Starting from the initial 1, the sequence runs 2, 3 … 15, 0, 1, 2 …
      requestIndex++;
      if (requestIndex > 15) requestIndex = 0;

      byte[] request = new byte[10];
      // The high bit is set on the address low byte in requests; the echoed byte is compared
      // without it.
      request[0] = (byte)(devAddrL | 0x80);
      request[1] = this.devAddrH;
      request[2] = this.devIdL;
      request[3] = this.devIdH;
      request[4] = requestIndex;
      request[5] = 0x00;
      request[6] = 0x00;
      request[7] = 0x00;
      request[8] = 0x00;
      request[9] = 0x00;
      answSize = 0;
      SendCommandRecieveAnswer(request, request.Length, answ, out answSize);
      if (answSize != 0 && answ[0] == this.devAddrL && answ[1] == this.devAddrH
          && answ[2] == this.devIdL && answ[3] == this.devIdH && answ[5] == 0)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Only clears the flag; the worker thread notices it at its next check and closes the port
    /// itself.
    /// </summary>
    public void StopConnection()
    {
      lock (threadContinueLock)
      {
        _continueConnectionRequests = false;
      }
    }

    /// <summary>
    /// Event codes are packed four per byte, two bits each, lowest bits first; e.g. byte 0xE4
    /// yields codes 0, 1, 2, 3. Codes for positions past deviceListToUpdate are skipped but still
    /// counted. Returns false, stopping early, once no forms are open.
    /// </summary>
    public bool ParseEvent(byte[] msg, int offset, int devCount)
    {
      EventsLog log = MonitorUI.EvtLogStatic;

      // Ceiling of devCount / 4, e.g. 9 devices need 3 bytes.
      int byteCountForEvents = (devCount / 4) + ((devCount % 4 > 0) ? 1 : 0);

      int procdIndex = 0;
      for (int i = offset; i < (offset + byteCountForEvents) && i < msg.Length; i++)
      {
        byte b = msg[i];
        for (int j = 0; j < 4; j++)
        {
          int code = b % 4;
          if (procdIndex < deviceListToUpdate.Count)
          {
            if (Application.OpenForms.Count == 0)
              return false;
            log.AddEvent(deviceListToUpdate[procdIndex], (EventType)code);
          }
          procdIndex++;
          b /= 4;
          if (procdIndex >= devCount)
            break;
        }
        if (procdIndex >= devCount)
          break;
      }
      return true;
    }

    public void AddMonitoredDevice(PhysicalManager dm)
    {
      deviceListToUpdate.Add(dm);
    }

    public void ClearMonitoredDevicesList()
    {
      deviceListToUpdate.Clear();
    }
  }
}
