/*
 * Tests drive the shared simulator through the socat pair owned by the SerialLink fixture. Each
 * test connects the simulator at end A, writes commands at end B, and reads back answers and
 * frames. Raised events and logs are checked with Expect. The constructor clears leftovers and
 * Dispose disconnects, so each test starts unconnected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Smarting.Tests
{
	/// <summary>SmartingSimulator is one device for the whole program: all its tests stand in this class.</summary>
	public class SimulatorTests : IClassFixture<SerialLink>, IDisposable
	{
		private readonly SerialLink link;
		private readonly SmartingSimulator simulator = SmartingSimulator.Instance;

		public SimulatorTests(SerialLink link)
		{
			this.link = link;
			// Drops bytes a previous test left unread; the empty Expect then just clears earlier
			// events.
			link.B.DiscardInBuffer();
			link.Expect();
		}

		public void Dispose()
		{
			simulator.disconnect();
		}

		/// <summary>The frame the recording program expects: '(' ch1 ch2 (24-bit two's complement) X Y XOR ')'.</summary>
		private static byte[] Frame(double canal1, double canal2, int x, int y)
		{
			List<byte> frame = new List<byte>();
			foreach (double value in new[] { canal1, canal2 }) {
				// Floor then mask to 24 bits gives two's complement: 0.5 / 0.02235 = 22.37 gives
				// 22, while -0.5 gives -23, which is 0xFFFFE9.
				int count = (int)Math.Floor(value / (4.5 / 24 * 0.11920930376163766)) & 0xFFFFFF;
				frame.AddRange(new[] { (byte)(count >> 16), (byte)(count >> 8), (byte)count });
			}
			frame.AddRange(new[] { (byte)x, (byte)y });
			// The XOR covers only the six channel bytes and X, Y, because the brackets are added
			// afterwards.
			frame.Add(frame.Aggregate((byte)0, (sum, b) => (byte)(sum ^ b)));
			frame.Insert(0, (byte)'(');
			frame.Add((byte)')');
			return frame.ToArray();
		}

		[Fact]
		public void ConnectsAnswersEachCommandAndDisconnects()
		{
			string missing = Path.Combine(link.Folder, "missing");
			simulator.connect(missing);
			link.Expect($"Error connecting[{missing}]", "Disconnect");

			simulator.connect(link.A);
			link.Expect("Connected", "Rate 500 Hz");
			// The first Canals value acts as a bit mask, with CH1 as 1 and CH2 as 2, so CH2 on
			// after CH1 gives 3.
			foreach ((string command, string effect) in new[] {
				("(TEST)", "Mode TEST"), ("(NORMAL)", "Mode NORMAL"),
				("(CH1:ON)", "Canals 1,0,0"), ("(CH2:ON)", "Canals 3,0,0"), ("(CH1:OFF)", "Canals 2,0,0"),
				("(CHs:ON)", "Canals 3,0,0"), ("(CHs:OFF)", "Canals 0,0,0"), ("(F:250)", "Rate 500 Hz") }) {
				Assert.Equal("(OK)", link.Send(command));
				link.Expect(effect, "COMMAND: " + command);
			}
			Assert.Equal("(ERR)", link.Send("(F:1000)"));
			link.Expect("BAD COMMAND: (F:1000)");

			simulator.disconnect();
			link.Expect("Disconnected", "Disconnect", "Canals 0,0,0");
		}

		[Fact]
		public void NormalModeSendsEachRowOfTheChosenFile()
		{
			simulator.connect(link.A);
			Assert.Equal("(ERR)", link.Send("(START)"));
			link.Expect("FILE NOT SELECTED.", "COMMAND: (START)");

			string file = Path.Combine(link.Folder, "data.csv");
			File.WriteAllText(file, "0.5,-0.5,10,20\n1000,2.5,300,-4\n-1000,7,-1,255\n");
			simulator.setCurrnetFile(file);
			Assert.Equal("(OK)", link.Send("(CH1:ON)"));
			Assert.Equal("(OK)", link.Send("(START)"));
			// With only CH1 on, channel 2 comes as 0. Each frame is 11 bytes, and X, Y are cut to
			// one byte each, so 300 becomes 44.
			Assert.Equal(Frame(0.5, 0, 10, 20), link.Read(11));
			Assert.Equal(Frame(1000, 0, 300, -4), link.Read(11));
			Assert.Equal(Frame(-1000, 0, -1, 255), link.Read(11));
			link.Expect("Status OFF", "Canals 0,0,0", "ALL SENT.");
		}

		[Fact]
		public void TestModeSendsTheGeneratedSignalUntilStop()
		{
			simulator.connect(link.A);
			Assert.Equal("(OK)", link.Send("(TEST)"));
			Assert.Equal("(OK)", link.Send("(CHs:ON)"));
			Assert.Equal("(OK)", link.Send("(START)"));
			for (int x = 0; x < 5; x++) {
				// Test mode sends -0.37 on both channels, X counting from 0 and Y fixed at 89.
				Assert.Equal(Frame(-0.37, -0.37, x, 89), link.Read(11));
			}
			Assert.Equal("(OK)", link.Send("(STOP)"));
			link.Expect("Status OFF", "COMMAND: (STOP)");
			Assert.Equal("(OK)", link.Send("(NORMAL)"));
		}
	}
}
