using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// Network sessions between two players: a second player runs as a child process (README's start: Player.dll beside the tests).
public class NetworkTests
{
	#region helpers
	private static int FreePort(SocketType theType, ProtocolType theProtocol)
	{
		using (Socket aSocket = new Socket(AddressFamily.InterNetwork, theType, theProtocol))
		{
			aSocket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			return ((IPEndPoint)aSocket.LocalEndPoint).Port;
		}
	}

	// free ports of 127.0.0.1 for this test; the scene's network objects read them when created
	private static void UseFreePorts()
	{
		Environment.SetEnvironmentVariable("TAGTOOL_NETWORK_PORT", FreePort(SocketType.Stream, ProtocolType.Tcp).ToString());
		Environment.SetEnvironmentVariable("TAGTOOL_DISCOVERY_PORT", FreePort(SocketType.Dgram, ProtocolType.Udp).ToString());
		Environment.SetEnvironmentVariable("TAGTOOL_DISCOVERY_ADDRESS", "127.0.0.1");
	}

	private sealed class OtherPlayer : IDisposable
	{
		public readonly Process itsProcess;
		public readonly string itsDataPath = Path.Combine(Path.GetTempPath(), "tagtool-other-" + Guid.NewGuid().ToString("N"));
		private readonly System.Text.StringBuilder itsOutput = new System.Text.StringBuilder();

		public OtherPlayer(params string[] theArgs)
		{
			ProcessStartInfo aInfo = new ProcessStartInfo("dotnet");
			aInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
			foreach (string aArg in theArgs)
			{
				aInfo.ArgumentList.Add(aArg);
			}
			aInfo.Environment["TAGTOOL_DATA_PATH"] = itsDataPath;
			aInfo.RedirectStandardInput = true;
			aInfo.RedirectStandardOutput = true;
			aInfo.RedirectStandardError = true;
			aInfo.UseShellExecute = false;
			itsProcess = Process.Start(aInfo);
			itsProcess.OutputDataReceived += (s, e) => { lock (itsOutput) { itsOutput.AppendLine(e.Data); } };
			itsProcess.ErrorDataReceived += (s, e) => { lock (itsOutput) { itsOutput.AppendLine(e.Data); } };
			itsProcess.BeginOutputReadLine();
			itsProcess.BeginErrorReadLine();
		}

		public string Output
		{
			get { lock (itsOutput) { return itsOutput.ToString(); } }
		}

		public void Send(string theCommand)
		{
			itsProcess.StandardInput.WriteLine(theCommand);
			itsProcess.StandardInput.Flush();
		}

		public void Dispose()
		{
			try
			{
				Send("quit");
				if (!itsProcess.WaitForExit(5000))
				{
					itsProcess.Kill();
				}
			}
			catch (Exception)
			{
			}
			try
			{
				Directory.Delete(itsDataPath, true);
			}
			catch (Exception)
			{
			}
		}
	}

	// runs frames of this scene until the condition holds (bounded)
	private static bool RunUntil(TestScene theScene, Func<bool> theCondition, double theSeconds = 10)
	{
		Stopwatch aClock = Stopwatch.StartNew();
		while (aClock.Elapsed.TotalSeconds < theSeconds)
		{
			if (theCondition())
			{
				return true;
			}
			theScene.itsSession.RunFrames(1);
			System.Threading.Thread.Sleep(5);
		}
		return theCondition();
	}
	#endregion

	private static string FindAndListSessions(TestScene theScene)
	{
		theScene.Get<TTGuiMenuManager>().OpenMenuNetwork(true);
		theScene.Run("tap itsButtonFindSessions");
		RunUntil(theScene, () => theScene.Get<TTNetworkClient>().GetFoundSessions().Count > 0, 10);
		return theScene.Run("show itsPanelMenuNetworkSessions/itsContainer");
	}

	// jobs 1 and 2, and the rule that a lost host drops from the list: -h NAME hosts after the code's delay (the no-name cast is mended)
	[Fact]
	public void HostFromCommandLineIsListedByNameAndDropsThreeSecondsAfterItStops()
	{
		UseFreePorts();
		using (OtherPlayer aHost = new OtherPlayer("-h", "HOSTA"))
		using (TestScene aScene = new TestScene())
		{
			Assert.Contains("Label: text \"HOSTA\"", FindAndListSessions(aScene));

			aHost.Send("quit");
			Assert.True(aHost.itsProcess.WaitForExit(5000));
			Assert.True(RunUntil(aScene, () => aScene.Get<TTNetworkClient>().GetFoundSessions().Count == 0, 6));
			Assert.DoesNotContain("HOSTA", aScene.Run("show itsPanelMenuNetworkSessions/itsContainer"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	// jobs 3 to 5 and 8: join a listed session, the host's scene arrives, a line drawn here appears at the host, leaving ends the client
	[Fact]
	public void JoiningAListedSessionExchangesScenesSyncsLinesAndLeaves()
	{
		UseFreePorts();
		using (OtherPlayer aHost = new OtherPlayer())
		using (TestScene aScene = new TestScene())
		{
			// the host paints before it starts the session from the Player menu
			aHost.Send("wait 1");
			aHost.Send("drag itsPanelWorkspace 800 600 1200 900");
			aHost.Send("show TTSceneGraph");
			aHost.Send("tap itsButtonStartSession");
			FindAndListSessions(aScene);
			string aHostLine = aHost.Output.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("line_"));
			aHostLine = aHostLine.Substring(0, aHostLine.IndexOf(':'));
			aScene.Run("tap itsPanelMenuNetworkSessions/itsContainer/itsButtonTemplate(Clone)");
			TTNetwork aNetwork = aScene.Get<TTNetwork>();
			Assert.True(RunUntil(aScene, () => aNetwork.GetIsClientConnected(), 5));
			Assert.Equal(TTNetwork.eNetworkType.eClient, aNetwork.GetNetworkType());

			// the host's scene arrives as big data
			Assert.True(RunUntil(aScene, () => aScene.Run("show TTSceneGraph").Contains(aHostLine), 5));

			aScene.Run("drag itsPanelWorkspace 300 300 600 500");
			string aLine = aScene.Run("show TTSceneGraph").Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("line_") && !l.StartsWith(aHostLine));
			string aLineName = aLine.Substring(0, aLine.IndexOf(':'));
			RunUntil(aScene, () => false, 1);
			aHost.Send("show TTSceneGraph");
			Assert.True(RunUntil(aScene, () => aHost.Output.Contains(aLineName), 5));

			aScene.Get<TTGuiMenuManager>().OpenMenuNetwork(true);
			aScene.Run("tap itsButtonExitSession");
			Assert.Equal(TTNetwork.eNetworkType.eNone, aNetwork.GetNetworkType());
			Assert.False(aNetwork.GetIsClientConnected());
		}
	}

	// rule of job 3: a session of another build number is not joined
	[Fact]
	public void BuildNumberMismatchRefusesTheJoin()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Get<TTGuiMenuManager>().OpenMenuNetworkSessions(true);
			Dictionary<string, string> aSessions = new Dictionary<string, string>();
			aSessions["::ffff:127.0.0.1"] = "1.0.2;" + (aScene.Get<TTFileIO>().GetBuildNumber() + 1) + ";OTHER";
			UnityEngine.Object.FindObjectOfType<TTGuiMenuNetworkSessions>().RefreshButtons(aSessions);
			aScene.Run("tap itsPanelMenuNetworkSessions/itsContainer/itsButtonTemplate(Clone)");
			Assert.Equal(TTNetwork.eNetworkType.eNone, aScene.Get<TTNetwork>().GetNetworkType());
			Assert.False(aScene.Get<TTNetworkClient>().GetIsConnected());
		}
	}

	// jobs 1 and 9 on one player: the network menu's start shows the Pro message unpaid; the name button sets a name that persists
	[Fact]
	public void NetworkMenuStartIsProGatedAndNameButtonSetsPersistentName()
	{
		using (TestScene aScene = new TestScene())
		{
			aScene.Get<TTGuiMenuManager>().OpenMenuNetwork(true);
			aScene.Run("tap itsPanelMenuNetwork/itsButtonStartSession", "frames 5");
			Assert.Equal(TTNetwork.eNetworkType.eNone, aScene.Get<TTNetwork>().GetNetworkType());
			Assert.Contains("create a network session", aScene.Run("show itsGuiMessageSystem"));

			aScene.Get<TTGuiMenuManager>().OpenMenuNetwork(true);
			aScene.Run("tap itsPanelMenuNetwork/itsButtonSessionName", "type Painter7");
			Assert.Equal("Painter7", PlayerPrefs.GetString("TagtoolNetworkID", ""));
			Assert.Contains("Painter7", aScene.Run("show itsPanelMenuNetwork/itsButtonSessionName"));
			Assert.EndsWith(";Painter7", aScene.Get<TTNetwork>().GetComponent<TTNetworkDiscovery>().broadcastData);
		}
	}
}
