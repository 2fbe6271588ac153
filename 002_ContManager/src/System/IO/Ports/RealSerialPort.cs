/*
 * Drives a serial port through Win32 calls in Win32Com. Port name or number, baud rate, buffer
 * sizes and timeouts are set first. Open then opens the handle, applies 8-N-1 framing at the baud
 * rate, recomputes the timeouts and sizes the buffers. Read and Write are blocking calls that
 * return the byte count the system reports, and Write can prefix each message with a break and a
 * sync byte.
 */
using System;

namespace System.IO.Ports
{
    public class RealSerialPort
    {
        private bool _autoTimeouts = true;
        /// <summary>
        /// The gap that ends a message, measured in byte times; it sets ReadIntervalTimeout when
        /// timeouts are automatic.
        /// </summary>
        private double _bytesBetweenMessages = 1.5;
        /// <summary>
        /// Both sizes stay 0 unless set before Open, which passes them to SetupComm.
        /// </summary>
        private int _readBufferSize;
        private int _writeBufferSize;
        private bool _sendSyncSequence;
        private string _portName = "COM1:";
        private Win32Com.COMMTIMEOUTS _timeouts = new Win32Com.COMMTIMEOUTS();
        private Win32Com.DCB _portDcb = new Win32Com.DCB();
        /// <summary>
        /// IntPtr.Zero means no handle has been opened, and Close then does nothing.
        /// </summary>
        private IntPtr _port = IntPtr.Zero;
        private int _baudRate = 9600;


        public RealSerialPort()
        {
            CalculateTimeouts();
        }

        public bool Open()
        {
            _port = Win32Com.CreateFile(_portName, 
                Win32Com.GENERIC_READ + Win32Com.GENERIC_WRITE,
                0,
                IntPtr.Zero,
                Win32Com.OPEN_EXISTING,
                0,
                IntPtr.Zero);
            if (_port == new IntPtr(-1)) return false; //INVALID_HANDLE_VALUE
            // Each later step returns false at its first failed call, leaving the opened handle in
            // _port for Close.
            if (!Win32Com.BuildCommDCB(String.Format("baud={0} parity=N data=8 stop=1", _baudRate), ref _portDcb)) return false;
            if (!Win32Com.SetCommState(_port, ref _portDcb)) return false;
            // Recomputed here so a BaudRate set after construction shapes the timeouts; with
            // AutoTimeouts off, the values set through the properties are kept.
            CalculateTimeouts();
            if (!Win32Com.SetCommTimeouts(_port, ref _timeouts)) return false;
            if (!Win32Com.SetupComm(_port, (uint)_readBufferSize, (uint)_writeBufferSize)) return false;
            return true;
        }

        public void CalculateTimeouts()
        {
            if (!_autoTimeouts) return;
            // One byte takes 10 bit times (start, 8 data, stop). At 9600 baud that is about 1.04
            // ms, giving an interval timeout of 2 + 12 = 14 ms, a total constant of 1 + 2 = 3 ms
            // and a per-byte multiplier of 1 + 30 = 31 ms.
            double mSecPerByte = 10.0/_baudRate * 1000;
            _timeouts.ReadIntervalTimeout = Math.Max((uint)Math.Round(_bytesBetweenMessages * mSecPerByte), (uint)1) + 12;
            _timeouts.ReadTotalTimeoutConstant = Math.Max((uint)Math.Round(mSecPerByte), (uint)1) + 2;
            _timeouts.ReadTotalTimeoutMultiplier = Math.Max((uint)Math.Round(mSecPerByte), (uint)1) + 30;
            // With both write values at zero, writes use no total timeout.
            _timeouts.WriteTotalTimeoutConstant = 0;
            _timeouts.WriteTotalTimeoutMultiplier = 0;
        }

        public bool AutoTimeouts
        {
            get { return _autoTimeouts; }
            set { _autoTimeouts = value; }
        }

        public double BytesIntervalBetweenMessages
        {
            get {  return _bytesBetweenMessages; }
            set { _bytesBetweenMessages = value; }
        }

        public uint ReadIntervalTimeout
        {
            get { return _timeouts.ReadIntervalTimeout; }
            set { _timeouts.ReadIntervalTimeout = value; }
        }

        public uint ReadTotalTimeoutMultiplier
        {
            get {return _timeouts.ReadTotalTimeoutMultiplier; }
            set { _timeouts.ReadTotalTimeoutMultiplier = value; }
        }

        public uint ReadTotalTimeoutConstant
        {
            get { return _timeouts.ReadTotalTimeoutConstant;}
            set { _timeouts.ReadTotalTimeoutConstant = value; }
        }

        public uint WriteTotalTimeoutMultiplier
        {
            get { return _timeouts.WriteTotalTimeoutMultiplier; }
            set { _timeouts.WriteTotalTimeoutMultiplier = value; }
        }

        public uint WriteTotalTimeoutConstant
        {
            get { return _timeouts.WriteTotalTimeoutConstant; }
            set { _timeouts.WriteTotalTimeoutConstant = value; }
        }

        public int ReadBufferSize
        {
            get { return _readBufferSize; }
            set { _readBufferSize = value; }
        }

        public int WriteBufferSize
        {
            get { return _writeBufferSize; }
            set { _writeBufferSize = value; }
        }

        public bool Close()
        {
            if (_port == IntPtr.Zero) return true;
            Win32Com.CancelIo(_port);
            if (!Win32Com.CloseHandle(_port)) return false;
            return true;
        }

        public string PortName
        {
            get { return _portName; }
            set { _portName = value; }
        }

        public int PortNumber
        {
            set
            {
                // Names from COM10 up need the device-namespace prefix for CreateFile, so 3 gives
                // "COM3:" and 12 gives "\\.\COM12".
                if (value < 10)
                    _portName = "COM" + value + ":";
                else
                    _portName = @"\\.\COM" + value;
            }
        }

        public int Write(byte[] buffer, int count)
        {
            // The break and sync byte go out before every message, not once per connection.
            if (_sendSyncSequence)
            {
                SendBreakChar();
                SendSyncChar();
            } 
            UInt32 retVal = 0;
            Win32Com.WriteFile(_port, buffer, (uint)count, out retVal, IntPtr.Zero);
            return (int)retVal;
        }

        public int Read(byte[] buffer, int count)
        {
            UInt32 retVal = 0;
            // Returns once count bytes arrive or a timeout expires, so the result may be less than
            // count, even 0.
            Win32Com.ReadFile(_port, buffer, (uint)count, out retVal, IntPtr.Zero);
            return (int)retVal;
        }

        public int BaudRate
        {
            get { return _baudRate; }
            set
            {
                _baudRate = value;
            }
        }

        public bool SendSyncroSequence
        {
            get { return _sendSyncSequence; }
            set { _sendSyncSequence = value; }
        }

        public bool BreakState
        {
            set
            {
                if (value) 
                    Win32Com.SetCommBreak(_port);
                else 
                    Win32Com.ClearCommBreak(_port);
            }
        }

        public void SendBreakChar()
        {
            // 11 bit times in whole milliseconds, rounded up: 2 ms at 9600 baud, so the break lasts
            // at least 11 bits; the pause after it is a twelfth of that.
            long mSecFor11Bit = (11000 + _baudRate - 1) / _baudRate;
            BreakState = true;
            System.Threading.Thread.Sleep(new TimeSpan(mSecFor11Bit * TimeSpan.TicksPerMillisecond));
            BreakState = false;
            System.Threading.Thread.Sleep(new TimeSpan(mSecFor11Bit * TimeSpan.TicksPerMillisecond / 12)); 
        }

        public bool SendSyncChar()
        {
            // 0x55 is the alternating bit pattern 01010101; the result is true only if the one
            // byte was reported written.
            byte[] buf = {0x55};
            UInt32 intWritten = 0;
            Win32Com.WriteFile(_port, buf, 1, out intWritten, IntPtr.Zero);
            return intWritten == 1;
        }
    }
}
