using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;

namespace Smarting.Tests
{
	/// <summary>The COM cable: a socat pseudo-terminal pair, the simulator at A and the recording program at B.</summary>
	public class SerialLink : IDisposable
	{
		public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
		public readonly SerialPort B;
		private readonly Process socat;
		private readonly List<string> events = new List<string>();

		public string A => Path.Combine(Folder, "A");

		public SerialLink()
		{
			string b = Path.Combine(Folder, "B");
			// raw,echo=0 passes bytes unchanged and does not echo writes back, so B reads only
			// what the simulator sends.
			socat = Process.Start("socat", $"pty,raw,echo=0,link={A} pty,raw,echo=0,link={b}");
			// socat creates the links after it starts, so wait for both before opening B.
			Assert.True(SpinWait.SpinUntil(() => File.Exists(A) && File.Exists(b), 10000), "socat made no pair");
			B = new SerialPort(b) { ReadTimeout = 5000 };
			B.Open();

			Log.Instance.NewLogResived += (log, error) => Add(log);
			SmartingSimulator simulator = SmartingSimulator.Instance;
			simulator.ChangedStatus += status => Add("Status " + status);
			simulator.ChangedMode += mode => Add("Mode " + mode);
			simulator.ChangedSampleRate += rate => Add("Rate " + rate);
			simulator.ChangedCanals += (canal1, canal2, canal3) => Add($"Canals {canal1},{canal2},{canal3}");
			simulator.Disconnect += status => Add("Disconnect");
		}

		private void Add(string item)
		{
			lock (events) {
				events.Add(item);
			}
		}

		/// <summary>Waits until the simulator has raised or logged something that begins with each item, then forgets all so far.</summary>
		public void Expect(params string[] items)
		{
			Func<string, bool> seen = item => events.Any(e => e.StartsWith(item));
			// seen reads the shared list, so it is only called under the lock.
			bool all = SpinWait.SpinUntil(() => { lock (events) return items.All(seen); }, 5000);
			lock (events) {
				Assert.True(all, $"missing {string.Join(", ", items.Where(i => !seen(i)))} in {string.Join(" | ", events)}");
				// Clearing makes each call wait only for events raised after the previous one.
				events.Clear();
			}
		}

		/// <summary>Writes a command as the recording program does and returns the answer, passing over sample frames.</summary>
		public string Send(string command)
		{
			B.Write(command);
			while (true) {
				// Every message starts with '('. Answers go on with 'O' or 'E'; otherwise it is an
				// 11-byte sample frame, and 9 bytes remain after the two just read.
				Assert.Equal('(', B.ReadByte());
				int next = B.ReadByte();
				if (next == 'O' || next == 'E') {
					return "(" + (char)next + B.ReadTo(")") + ")";
				}
				Read(9);
			}
		}

		public byte[] Read(int count)
		{
			byte[] data = new byte[count];
			// Read may return fewer bytes than asked, so loop until count arrive.
			for (int read = 0; read < count; ) {
				read += B.Read(data, read, count - read);
			}
			return data;
		}

		public void Dispose()
		{
			B.Close();
			socat.Kill();
			Directory.Delete(Folder, true);
		}
	}
}
