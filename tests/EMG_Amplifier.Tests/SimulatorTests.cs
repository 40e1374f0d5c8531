using System;
using System.IO;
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
			link.B.DiscardInBuffer();
			link.Expect();
		}

		public void Dispose()
		{
			simulator.disconnect();
		}

		[Fact]
		public void ConnectsAnswersEachCommandAndDisconnects()
		{
			string missing = Path.Combine(link.Folder, "missing");
			simulator.connect(missing);
			link.Expect($"Error connecting[{missing}]", "Disconnect");

			simulator.connect(link.A);
			link.Expect("Connected", "Rate 500 Hz");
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
	}
}
