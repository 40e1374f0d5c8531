/*
 * Emulates a two-channel amplifier on a serial port. Text commands from the host are answered with
 * (OK) or (ERR) and reported through events, and after (START) a background worker streams 11-byte
 * frames built from CSV rows in normal mode or from a generated pattern in test mode. getOneSample
 * turns each four-field row into a frame with 24-bit channel values, two single-byte values and an
 * XOR checksum. The started flag is shared by the receive handler, the worker and disconnect, and
 * clearing it is how STOP and disconnect halt a running transfer.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.IO.Ports;

namespace Smarting
{
	internal class SmartingSimulator
	{
		private bool started;
		private string currentFile;
		private string prevAnnotation;

		private static SmartingSimulator _instance;

		private SerialPort port;
		private BackgroundWorker bwSendData;

		//0=off, první bit ON/OFF ch1, druhý ON/OFF ch2
		int activeChannels;

		/// <summary>If not set, don't parse excel.</summary>
		bool normalMode;

		/// <summary>
		/// Index of the CSV row being sent; it survives between transfers, so STOP then START
		/// resumes at the last written row, which is sent again.
		/// </summary>
		int globalParseI;

		public static SmartingSimulator Instance {
			get {
				if (_instance == null) {
					_instance = new SmartingSimulator();
				}
				return _instance;
			}
		}

		public event ChangedProp ChangedStatus;
		public event ChangedProp ChangedMode;
		public event ChangedProp ChangedSampleRate;

		public event ChangedProp Disconnect;
		public event ChangedProp Connected;
		public event ChangedProp ChangedAnnotation;
		public event ChangedCanal ChangedCanals;

		public delegate void ChangedProp(string status);
		public delegate void ChangedCanal(byte canal1, byte canal2, byte canal3);

		private SmartingSimulator()
		{
			// Code-page encodings such as windows-1250, used by getDataFromExcel, must be
			// registered through this provider before Encoding.GetEncoding can return them.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			port = new SerialPort();
			port.Handshake = Handshake.RequestToSend;
			port.DataReceived += Port_DataReceived;

			bwSendData = new BackgroundWorker();
			bwSendData.WorkerSupportsCancellation = true;
			bwSendData.DoWork += BwSendData_DoWork;
			bwSendData.RunWorkerCompleted += bwSendData_RunWorkerCompleted;

			started = false;
			prevAnnotation = String.Empty;

			globalParseI = 0;

			normalMode = true;
		}

		/// <summary>Set input file. If the transfer is running, starts sending it.</summary>
		public void setCurrnetFile(string path)
		{
			currentFile = path;
			Log.Instance.addNewLog($"Path set:{path}");
			// A path set while the worker is busy is not used by the running transfer; only an
			// idle worker is started here.
			if (started & !bwSendData.IsBusy) {
				Log.Instance.addNewLog($"Start sending:{currentFile}");
				bwSendData.RunWorkerAsync(currentFile);
			}
		}

		private void bwSendData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// started is still true only when the worker ended by itself (file exhausted, missing
			// or cut short by a malformed row); after STOP or disconnect it is already false and
			// nothing is reported.
			if (started) {
				started = false;
				if (ChangedStatus != null) {
					ChangedStatus("OFF");
				}

				// Both channel bits are cleared, so later frames carry zeros for both channels
				// until a CH command turns them on again.
				activeChannels &= ~0x03;
				if (ChangedCanals != null) {
					ChangedCanals((byte)(activeChannels & 0xFF), 0, 0);
				}

				if (currentFile != null) {
					Log.Instance.addNewLog($"ALL SENT.");
				}
			}
		}

		private void BwSendData_DoWork(object sender, DoWorkEventArgs e)
		{
			if (normalMode) {
				getDataFromExcel((string)e.Argument);
			} else {//test mod
				string ch1string1 = "-0.37,-0.37,";
				string ch1string2 = ",89";
				string ch2string1 = "0.37,0.37,";
				string ch2string2 = ",89";

				byte counter = 0;
				byte counterLongBreaks = 0;

				bool which1 = true;

				// Every 250 frames the pattern flips between -0.37 and +0.37 on both channels,
				// while the third field counts 0 to 255 and wraps and the fourth stays 89.
				while (started) {
					string oneSample = String.Empty;
					if (which1) {
						oneSample = $"{ch1string1}{counter}{ch1string2}";
					} else {
						oneSample = $"{ch2string1}{counter}{ch2string2}";
					}
					port.Write(getOneSample(oneSample.Split(',')), 0, 11);

					counter++;

					if (++counterLongBreaks >= 250) {
						counterLongBreaks = 0;
						which1 = !which1;
					}
					System.Threading.Thread.Sleep(1);
				}
			}

		}

		private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			// Commands are matched as substrings of this one read, so several commands in one
			// chunk each get an (OK), while a command split across two reads matches nothing and
			// gets (ERR).
			int count = port.BytesToRead;
			bool err = true;
			byte[] readBuffer = new byte[count];
			port.Read(readBuffer, 0, count);
			string receivedData = ASCIIEncoding.ASCII.GetString(readBuffer, 0, count);

			//COMMAND:(START)
			if (receivedData.Contains("(START)")) {
				err = false;
				// Starting is refused only in normal mode without a file. started is set before
				// the worker runs because both sending loops exit once it is false.
				if (currentFile != null || !normalMode) {
					started = true;
					port.Write("(OK)");
					if(!bwSendData.IsBusy)
						bwSendData.RunWorkerAsync(currentFile);
					if (ChangedStatus != null) {
						ChangedStatus("ON");
					}
				} else {
					port.Write("(ERR)");
					Log.Instance.addNewLog("FILE NOT SELECTED.");
				}
			}

			//COMMAND:(STOP)
			if (receivedData.Contains("(STOP)")) {
				err = false;
				// The worker stops after its current frame; in file mode the row position is kept
				// for the next START.
				started = false;
				port.Write("(OK)");
				if (ChangedStatus != null) {
					ChangedStatus("OFF");
				}
				prevAnnotation = String.Empty;
				if (ChangedAnnotation != null) {
					ChangedAnnotation(String.Empty);
				}
			}

			//COMMAND:(TEST)
			if (receivedData.Contains("(TEST)")) {
				err = false;
				normalMode = false;
				port.Write("(OK)");
				if (ChangedMode != null) {
					ChangedMode("TEST");
				}
			}

			//COMMAND:(NORMAL)
			if (receivedData.Contains("(NORMAL)")) {
				err = false;
				normalMode = true;
				port.Write("(OK)");
				if (ChangedMode != null) {
					ChangedMode("NORMAL");
				}
			}

			//COMMAND:(CHs:ON)
			if (receivedData.Contains("(CHs:ON)")) {
				err = false;
				port.Write("(OK)");
				activeChannels |= 0x03;

				if (ChangedCanals != null) {
					ChangedCanals((byte)(activeChannels & 0xFF), 0, 0);
				}
			}

			//COMMAND:(CHs:OFF)
			if (receivedData.Contains("(CHs:OFF)")) {
				err = false;
				port.Write("(OK)");
				activeChannels &= ~0x03;

				if (ChangedCanals != null) {
					ChangedCanals((byte)(activeChannels & 0xFF), 0, 0);
				}
			}

			//COMMAND:(CH1:ON)
			if (receivedData.Contains("(CH1:ON)")) {
				err = false;
				port.Write("(OK)");
				activeChannels |= 0x01;

				if (ChangedCanals != null) {
					ChangedCanals((byte)(activeChannels & 0xFF), 0, 0);
				}
			}

			//COMMAND:(CH1:OFF)
			if (receivedData.Contains("(CH1:OFF)")) {
				err = false;
				port.Write("(OK)");
				activeChannels &= ~0x01;

				if (ChangedCanals != null) {
					ChangedCanals((byte)(activeChannels & 0xFF), 0, 0);
				}
			}

			//COMMAND:(CH2:ON)
			if (receivedData.Contains("(CH2:ON)")) {
				err = false;
				port.Write("(OK)");
				activeChannels |= 0x02;

				if (ChangedCanals != null) {
					ChangedCanals((byte)(activeChannels & 0xFF), 0, 0);
				}
			}

			//COMMAND:(CH2:OFF)
			if (receivedData.Contains("(CH2:OFF)")) {
				err = false;
				port.Write("(OK)");
				activeChannels &= ~0x02;

				if (ChangedCanals != null) {
					ChangedCanals((byte)(activeChannels & 0xFF), 0, 0);
				}
			}

			//COMMAND:(F:250)
			if (receivedData.Contains("(F:250)") || receivedData.Contains("(F:500)")) {
				err = false;
				port.Write("(OK)");

				if (ChangedSampleRate != null) {
					ChangedSampleRate("500 Hz");
				}
			}

			if (err) {
				port.Write("(ERR)");
				Log.Instance.addNewLog("BAD COMMAND: " + receivedData);
			} else {
				Log.Instance.addNewLog("COMMAND: " + receivedData);
			}
		}

		/// <summary>Connect to given com port.</summary>
		/// <param name="PortName">Name of port where is connected device.</param>
		public void connect(string PortName)
		{
			try {
				Log.Instance.addNewLog("Start connecting");
				port.PortName = PortName;
				port.Open();
				Log.Instance.addNewLog("Connected");
				if (Connected != null) {
					Connected(null);
				}
				if (ChangedSampleRate != null) {
					ChangedSampleRate("500 Hz");
				}
			} catch (Exception ex) {
				Log.Instance.addNewLog($"Error connecting[{PortName}]:{ex.Message}");
				if (Disconnect != null) {
					Disconnect(null);
				}
			}
		}

		/// <summary>Disconnect from current com port.</summary>
		public void disconnect()
		{
			try {
				started = false;

				// Gives the worker, which pauses about 1 ms per frame, time to see the cleared
				// flag before the port closes.
				System.Threading.Thread.Sleep(50); 
				
				port.Close();
				Log.Instance.addNewLog("Disconnected");
				if (Disconnect != null) {
					Disconnect(null);
				}
				if (ChangedCanals != null) {
					ChangedCanals(0, 0, 0);
				}
				// globalParseI is not reset here, so a later transfer continues where an
				// interrupted one stopped.
				activeChannels = 0;
				normalMode = true;
			} catch (Exception ex) {
				Log.Instance.addNewLog($"Error disconnecting:{ex.Message}");
			}
		}

		public void getDataFromExcel(string PathToCSVFile)
		{
			if (File.Exists(PathToCSVFile)) {
				string sCSVFileData = string.Empty;
				string[][] grid = null;

				using (StreamReader sr = new StreamReader(PathToCSVFile, Encoding.GetEncoding("windows-1250"))) {
					sCSVFileData = sr.ReadToEnd();
					sr.Close();

					// Rows are split only on \n, so a trailing \r stays in the last field, where
					// the parser accepts it as trailing white space; a final newline yields a
					// one-field row.
					grid = sCSVFileData.Split(new[] { "\n" }, StringSplitOptions.None)
						.Select(x => x.Split(','))
						.ToArray();
				}

				// Rows with exactly four fields are sent; the first row with another count, such
				// as the empty last line, ends the loop and rewinds to row 0.
				if (grid != null && grid.Length > 1) {
					for (int i = globalParseI; i < grid.Length; i++) {
						globalParseI = i;
						//poslední celý
						if (grid[i].Length != 4) {
							break;
						}

						port.Write(getOneSample(grid[i]), 0, 11);
						// Returning rather than breaking skips the rewind below, which is what
						// lets the next START resume here.
						if (!started) return;
						System.Threading.Thread.Sleep(1);
					}
					globalParseI = 0;
				}
			}
		}

		///<param name="oneSampleString">{data1,data2,Accelerometer X,Accelerometer Y}</param>
		private byte[] getOneSample(string[] oneSampleString)
		{
			// Frame layout: '(' at 0, channel 1 in bytes 1-3, channel 2 in 4-6, the single-byte
			// values at 7 and 8, the checksum at 9 and ')' at 10.
			byte[] oneSample = ASCIIEncoding.ASCII.GetBytes("(xxxxxxxxx)");

			byte chessum = 0;

			//i=index in the right sample
			for (int i = 0; i < 5; i++) {
				//bytes data
				if (i < 2) {
					// A channel whose bit in activeChannels is clear is encoded from "0", giving
					// three zero bytes.
					byte[] tempData = getEegBytes(conv2compl((activeChannels & (0x01<<i)) > 0 ? oneSampleString[i] : "0", true));
					for (int j = 0; j < 3; j++) {
						oneSample[1 + j + 3 * i] = tempData[j];
						chessum ^= oneSample[1 + j + 3 * i];
					}
				}
				//gyro X
				else if (i < 3) {
					// Only the low 8 bits of the truncated number are kept, e.g. 300 becomes 44.
					oneSample[7] = (byte)(conv2num(oneSampleString[i]) % 256);
					chessum ^= oneSample[7];
				} else if (i < 4) {
					oneSample[8] = (byte)(conv2num(oneSampleString[i]) % 256);
					chessum ^= oneSample[8];
				}
				//chessum
				else {
					oneSample[9] = chessum;
				}
			}
			return oneSample;
		}

		private int conv2compl(string inNumStr, bool eeg)
		{
			const System.Globalization.NumberStyles style =
				System.Globalization.NumberStyles.AllowLeadingWhite |
				System.Globalization.NumberStyles.AllowTrailingWhite |
				System.Globalization.NumberStyles.AllowLeadingSign |
				System.Globalization.NumberStyles.AllowDecimalPoint |
				System.Globalization.NumberStyles.AllowThousands |
				System.Globalization.NumberStyles.AllowExponent;
			double num = 0;
			// On a parse failure TryParse leaves num at 0, so an empty or non-numeric field is
			// sent as zero.
			Double.TryParse(inNumStr, style, System.Globalization.CultureInfo.InvariantCulture, out num);

			if (eeg) {
				// One count is about 0.02235; -0.37 gives -16.55, plus 2^24 is 16777199.45,
				// truncated to 16777199 (0xFFFFEF), the 24-bit two's complement of -17, while
				// +0.37 gives 16.
				double newCoef = 4.5 / 24 * 0.11920930376163766;
				double newNum = num / newCoef;

				if (newNum < 0) {
					newNum += 16777216;
				}
				return (int)newNum;
			} else {
				if (num < 0) {
					num += 65536;
				}

				return (int)((num * 250) / 32768);
			}
		}

		private int conv2num(string inNumStr)
		{
			const System.Globalization.NumberStyles style =
				System.Globalization.NumberStyles.AllowLeadingWhite |
				System.Globalization.NumberStyles.AllowTrailingWhite |
				System.Globalization.NumberStyles.AllowLeadingSign |
				System.Globalization.NumberStyles.AllowDecimalPoint |
				System.Globalization.NumberStyles.AllowThousands |
				System.Globalization.NumberStyles.AllowExponent;
			double num = 0;
			Double.TryParse(inNumStr, style, System.Globalization.CultureInfo.InvariantCulture, out num);
			// The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
			return (int)num;
		}

		private byte[] getEegBytes(int inNum)
		{
			byte[] bytes = new byte[3];

			// Splits the low 24 bits most significant first, the order getOneSample copies into
			// the frame.
			bytes[0] = (byte)((inNum >> 16) % 256);
			bytes[1] = (byte)((inNum >> 8) % 256);
			bytes[2] = (byte)((inNum) % 256);

			return bytes;
		}

		private byte[] getGyroBytes(int inNum)
		{
			byte[] bytes = new byte[2];

			bytes[0] = (byte)((inNum >> 8) % 256);
			bytes[1] = (byte)((inNum) % 256);

			return bytes;
		}
	}
}
