/*
 * Base for recorders reached over a serial port, sharing one SerialPort set up in the constructor
 * with ASCII text, 100 ms timeouts, no handshake and a 9600 baud default. Open reconfigures and
 * reopens that port, and Close shuts it before the base close.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Windows.Forms;


namespace SoaringDotNET.Recorders
{
	public abstract class SerialConnectionRecorder : RecorderBase
	{
		protected SerialPort comPort;
		protected int preferedLineSpeed;
		protected object [] supportedLineSpeeds;


		public SerialConnectionRecorder() : base()
		{
			this.comPort = new SerialPort();
			this.comPort.Encoding = Encoding.ASCII;
			this.comPort.ReadTimeout = 100;
			this.comPort.WriteTimeout = 100;
            this.comPort.Handshake = System.IO.Ports.Handshake.None;

			this.connectionType = RecorderConnectionType.Serial;

			this.preferedLineSpeed = 9600;
			// Empty rather than null until a subclass fills it.
			this.supportedLineSpeeds = new object [0];
		}


		public int PreferedSpeed
		{
			get
			{
				return this.preferedLineSpeed;
			}
		}


		public object [] SupportedLineSpeeds
		{
			get
			{
				return this.supportedLineSpeeds;
			}
		}


		public override void Close()
		{
			if (this.comPort.IsOpen)
			{
				this.comPort.Close();
			}

			base.Close();
		}


        public override bool Open(string port, int speed)
        {
            bool ret = false;

            // Any open port is closed first so the new speed and name apply on reopen.
            if (this.comPort.IsOpen) 
            {
                this.comPort.Close();
            }

            this.comPort.BaudRate = speed;
            this.comPort.PortName = port;

            try
            {
                this.comPort.Open();
                ret = true;
            }
            catch (Exception e)
            {
                // Errors show a dialog and yield false; the exception is not rethrown.
                MessageBox.Show(e.Message, "IO Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
       
            return ret;
        }
	}
}
