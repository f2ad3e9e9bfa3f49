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
	/// <summary>
	/// Binding to port 0 lets the OS pick a free port. The socket closes on return, so the number
	/// was free when read but is not reserved.
	/// </summary>
	internal static int FreePort(SocketType theType, ProtocolType theProtocol)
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
		// These are set in this process before the scene or the child is created.
		// ProcessStartInfo.Environment starts from this environment, so both players get the same
		// ports.
		Environment.SetEnvironmentVariable("TAGTOOL_NETWORK_PORT", FreePort(SocketType.Stream, ProtocolType.Tcp).ToString());
		Environment.SetEnvironmentVariable("TAGTOOL_DISCOVERY_PORT", FreePort(SocketType.Dgram, ProtocolType.Udp).ToString());
		Environment.SetEnvironmentVariable("TAGTOOL_DISCOVERY_ADDRESS", "127.0.0.1");
	}

	private sealed class OtherPlayer : IDisposable
	{
		public readonly Process itsProcess;
		/// <summary>
		/// A fresh folder per child keeps its decks and settings apart from this player's and from
		/// earlier runs. Dispose deletes it.
		/// </summary>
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
			// Only the child gets this path. The deck test reads the child's files from it.
			aInfo.Environment["TAGTOOL_DATA_PATH"] = itsDataPath;
			aInfo.RedirectStandardInput = true;
			aInfo.RedirectStandardOutput = true;
			aInfo.RedirectStandardError = true;
			// Redirecting the streams requires UseShellExecute off.
			aInfo.UseShellExecute = false;
			itsProcess = Process.Start(aInfo);
			// The handlers run on other threads, hence the lock. At end of stream e.Data is null,
			// and AppendLine(null) adds just a newline.
			itsProcess.OutputDataReceived += (s, e) => { lock (itsOutput) { itsOutput.AppendLine(e.Data); } };
			itsProcess.ErrorDataReceived += (s, e) => { lock (itsOutput) { itsOutput.AppendLine(e.Data); } };
			// The handlers are attached before the asynchronous reads start.
			itsProcess.BeginOutputReadLine();
			itsProcess.BeginErrorReadLine();
		}

		public string Output
		{
			// This returns a copy. Callers take its Length and later Substring from it, which
			// relies on the text only growing.
			get { lock (itsOutput) { return itsOutput.ToString(); } }
		}

		public void Send(string theCommand)
		{
			itsProcess.StandardInput.WriteLine(theCommand);
			// Flushing makes each command reach the child when sent, not when the buffer fills.
			itsProcess.StandardInput.Flush();
		}

		public void Dispose()
		{
			try
			{
				// If the child already quit (the first test sends "quit" itself), writing throws.
				// The catch then skips the wait and the kill.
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
				// This also fails if the child never created the folder; that is ignored.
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
			// The check comes before any frame, so a condition that already holds costs none.
			if (theCondition())
			{
				return true;
			}
			theScene.itsSession.RunFrames(1);
			// The sleep gives the child process and the sockets time between this scene's frames.
			System.Threading.Thread.Sleep(5);
		}
		// One last check after the time runs out, so a condition met during the final frame still
		// counts.
		return theCondition();
	}

	/// <summary>
	/// The first three taps open the debug menu. Callers that already opened it run Skip(3), so
	/// these three must stay first.
	/// </summary>
	private static readonly string[] itsDebugMenuPlayerModeOff = { "tap itsButtonVersion", "tap itsButtonVersion", "tap itsButtonVersion", "tap itsButtonEnablePlayerMode", "tap itsButtonClickAnywhere", "frames 2" };

	// the host process: -h HOSTB, player mode switched off in the debug menu so that it paints; true once it hosts
	private static OtherPlayer StartHostB(TestScene theScene)
	{
		OtherPlayer aHost = new OtherPlayer("-h", "HOSTB");
		foreach (string aCommand in itsDebugMenuPlayerModeOff)
		{
			// Commands queue on the child's stdin and run in order. This scene keeps running
			// frames while the child works them.
			aHost.Send(aCommand);
		}
		// "OnStartHost" in the child's output marks that it hosts.
		Assert.True(RunUntil(theScene, () => aHost.Output.Contains("OnStartHost"), 10));
		return aHost;
	}

	// what the other player prints for a show command (its output from this command on)
	private static string ShowOther(TestScene theScene, OtherPlayer thePlayer, string theName)
	{
		// The offset is taken before sending, so output printed earlier is not read as the answer.
		int aFrom = thePlayer.Output.Length;
		thePlayer.Send("show " + theName);
		// The child prints "ran 1 frames" after this, which marks the end of the show output.
		thePlayer.Send("frames 1");
		// The result is not checked: on timeout the partial output is returned, and callers poll
		// again through RunUntil.
		RunUntil(theScene, () => thePlayer.Output.Substring(aFrom).Contains("ran 1 frames"), 5);
		return thePlayer.Output.Substring(aFrom);
	}
	#endregion

	private static string FindAndListSessions(TestScene theScene)
	{
		theScene.Run(itsDebugMenuPlayerModeOff);
		theScene.Run("tap itsButtonOK", "tap itsButtonNetwork", "tap itsButtonFindSessions");
		// On timeout the listing is still returned; the caller asserts on its text.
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
			// The 6 s limit leaves room above the three-second drop the test name states.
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
			// The host's show TTSceneGraph printed a "layer_xxxxx: ..." line. The name is cut at
			// the colon. First throws if the host printed none yet.
			string aHostLayer = aHost.Output.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("layer_"));
			aHostLayer = aHostLayer.Substring(0, aHostLayer.IndexOf(':'));
			aScene.Run("tap itsPanelMenuNetworkSessions/itsContainer/itsButtonTemplate(Clone)");
			TTNetwork aNetwork = aScene.Get<TTNetwork>();
			Assert.True(RunUntil(aScene, () => aNetwork.GetIsClientConnected(), 5));
			Assert.Equal(TTNetwork.eNetworkType.eClient, aNetwork.GetNetworkType());

			// the host's scene arrives as big data: its layer with the line (baked to a mesh on load)
			Assert.True(RunUntil(aScene, () => aScene.Run("show TTSceneGraph").Contains(aHostLayer), 5));
			Assert.Contains("mesh_realcolors", aScene.Run("show " + aHostLayer));

			// a line drawn here (in a new layer) appears at the host
			aScene.Run("tap itsPanelLayerArea/itsButtonPaint", "frames 2", "drag itsPanelWorkspace 300 300 600 500");
			// Layers show as "layer_" plus the first five characters of their ID. The same form is
			// used below and in the chunk test.
			string aLayer = "layer_" + aScene.Get<TTData>().GetCurrentLayerID().ToString().Substring(0, 5);
			Assert.Contains("line_", aScene.Run("show " + aLayer));
			// Each poll sends another show command to the host and waits for its answer.
			Assert.True(RunUntil(aScene, () => ShowOther(aScene, aHost, aLayer).Contains("line_"), 5));

			// job 6: the selected deck item goes to the user the Users menu lists; the host saves it in its deck
			aScene.Run("tap itsButtonOK", "wait 0.3", "tap itsButtonAddItem");
			// The template card has no item, and inactive cards are skipped.
			TTGuiDeckItem aCard = aScene.Get<TTGuiDeckItems>().GetComponentsInChildren<TTGuiDeckItem>().First(c => c.GetDeckItem() != null && c.gameObject.activeInHierarchy);
			Vector2 aPoint = DecksTests.ScreenOf(aScene, aCard);
			// Invariant formatting keeps the decimal point a '.' in any culture.
			aScene.Run(FormattableString.Invariant($"down itsDeckItems 0 {aPoint.x} {aPoint.y}"), FormattableString.Invariant($"up 0 {aPoint.x} {aPoint.y}"), "tap itsButtonShare");
			Assert.True(RunUntil(aScene, () => aScene.Run("show itsPanelMenuNetworkUsers/itsContainer").Contains("itsButtonTemplate(Clone)"), 5));
			// Exactly one user button is expected: the host is the only other user.
			Assert.Single(aScene.Get<TTGuiMenuManager>().itsPanelMenuNetworkUsers.GetComponentsInChildren<TTGuiButton>().Where(b => b.name == "itsButtonTemplate(Clone)"));
			aScene.Run("tap itsPanelMenuNetworkUsers/itsContainer/itsButtonTemplate(Clone)");
			string aItem = aCard.GetDeckItem().itsID;
			string[] aSent = Directory.GetFiles(Path.Combine(aScene.itsDataPath, "decks"), "*", SearchOption.AllDirectories).Where(f => f.Contains(aItem)).ToArray();
			Func<string[]> aReceived = () => Directory.GetFiles(Path.Combine(aHost.itsDataPath, "decks"), "*", SearchOption.AllDirectories).Where(f => f.Contains(aItem)).ToArray();
			// A file still being written, or missing, reads as empty. FileNotFoundException is an
			// IOException.
			Func<string, byte[]> aRead = f => { try { return File.ReadAllBytes(f); } catch (IOException) { return new byte[0]; } };
			// A file has arrived whole when the host's file of the same name has the same bytes.
			// With no such file, the path plus ".none" cannot be read and gives empty bytes.
			Func<string, bool> aArrivedWhole = f => aRead(f).SequenceEqual(aRead(aReceived().FirstOrDefault(r => Path.GetFileName(r) == Path.GetFileName(f)) ?? f + ".none"));
			// Three files must exist at the host. data.dat is left out of the byte comparison.
			Assert.True(RunUntil(aScene, () => aReceived().Length == 3 && aSent.Where(f => !f.EndsWith("data.dat")).All(aArrivedWhole), 5));

			// job 8: the exit button ends the client (the fullscreen player-mode host shows no messages but its pinned one)
			aScene.Run("tap itsButtonNetwork", "tap itsButtonExitSession");
			// No wait here: the exit takes effect within the same Run.
			Assert.Equal(TTNetwork.eNetworkType.eNone, aNetwork.GetNetworkType());
			Assert.False(aNetwork.GetIsClientConnected());
			Assert.Empty(Engine.Exceptions);
		}
	}

	// rule of job 3: a session of another build number is not joined
	[Fact]
	public void BuildNumberMismatchRefusesTheJoin()
	{
		// No free ports are set: this test connects nowhere and only feeds a session list by hand.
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
			// The name is the last ';' field of the broadcast, as in the session value the build
			// test builds.
			Assert.EndsWith(";Painter7", aScene.Get<TTNetwork>().GetComponent<TTNetworkDiscovery>().broadcastData);
		}
	}

	// the state a show prints for a node (without "selected", which is each player's own)
	private static string NodeState(string theShow, string theNode)
	{
		// A node not in the show gives an empty string.
		string aLine = theShow.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(theNode + ":")) ?? "";
		// Only the text before ", at" is kept.
		return aLine.Replace("selected ", "").Split(", at")[0];
	}

	// jobs 3 and 5: join by IP (setting EnableConnectByIP from the debug menu, 127.0.0.1 typed), both sides show their connect messages;
	// layers, lines, transform, lock, alpha, animation pause/speed/offset, background colour and time sync arrive on the other side
	[Fact]
	public void EnterIPJoinsAndSyncsBothWays()
	{
		UseFreePorts();
		using (TestScene aScene = new TestScene())
		using (OtherPlayer aHost = StartHostB(aScene))
		{
			// -1 means no time sync has arrived. The handler stores the host's time and this
			// side's time at the moment of receipt.
			float aTimeSync = -1, aTimeHere = -1;
			aScene.Get<TTNetworkClient>().EventReceivedMessageTimeSync += m => { aTimeSync = m.itsFloat; aTimeHere = aScene.Get<TTTimeManager>().GetTime(); };
			aScene.Run("tap itsButtonVersion", "tap itsButtonVersion", "tap itsButtonVersion", "tap itsButtonEnableConnectByIP");
			// The debug menu is already open from the line above, so its three version taps are
			// skipped.
			aScene.Run(itsDebugMenuPlayerModeOff.Skip(3).ToArray());
			aScene.Run("tap itsButtonOK", "tap itsButtonNetwork", "tap itsButtonFindSessions", "tap itsButtonEnterIP", "type 127.0.0.1");
			TTNetwork aNetwork = aScene.Get<TTNetwork>();
			Assert.True(RunUntil(aScene, () => aNetwork.GetIsClientConnected(), 5));
			Assert.True(RunUntil(aScene, () => aScene.Run("show itsGuiMessageSystem").Contains("Connected to: <color=#00b3ffff> HOSTB"), 5));
			Assert.True(RunUntil(aScene, () => ShowOther(aScene, aHost, "itsGuiMessageSystem").Contains("has joined"), 10));

			// the host makes a layer (selected there: locked here), moves it in animation mode, and picks a background colour
			foreach (string aCommand in new[] { "key N", "frames 2", "tap itsButtonOK", "frames 2", "drag itsPanelWorkspace 1024 768 1024 968 30",
				"tap itsButtonBackground", "tap color_RGBA(0.266, 0.261, 0.239, 1.000)", "tap itsButtonClickAnywhere" })
			{
				aHost.Send(aCommand);
			}
			TTSceneGraph aSceneGraph = aScene.Get<TTSceneGraph>();
			Assert.True(RunUntil(aScene, () => aScene.Run("show TTSceneGraph").Contains("pos (0.0, 100.0)"), 5));
			// The host's layer is the only root layer here. It is selected there, so it is locked
			// here.
			Assert.True(aSceneGraph.GetNodeIsLocked(aSceneGraph.GetSceneGraphRootLayers().Single()));
			// TTData keeps the background as HSLA, so the host's RGB is converted before
			// comparing.
			Color aHostColor = DORRATECUtility.RGB_to_HSL(new Color(0.266f, 0.261f, 0.239f, 1f));
			Assert.True(RunUntil(aScene, () => Vector4.Distance(aScene.Get<TTData>().GetBackgroundColorHSLA(true), aHostColor) < 0.01f, 5));

			// here: a new layer with a line, a recorded movement paused, sped up and offset, the layer faded, another background colour
			aScene.Run("tap itsPanelLayerArea/itsButtonPaint", "frames 2", "drag itsPanelWorkspace 300 300 600 500", "tap itsButtonOK", "frames 2");
			aScene.Run("press itsButtonRecordAnimation 5", "drag itsPanelWorkspace 400 400 600 400 20", "release itsButtonRecordAnimation 5", "frames 1", "tap itsButtonPlayPause", "frames 2");
			aScene.Run("down TTGuiInspectorAnimations 1 0 0", "down TTGuiInspectorAnimations 2 0 20", "move 1 -10 0", "move 2 -10 20", "up 1 -10 0", "up 2 -10 20");
			aScene.Run("down TTGuiInspectorAnimations 1 0 0", "frames 1", "move 1 -5 0", "frames 5", "up 1 -5 0", "frames 2");
			Vector3[] aCorners = new Vector3[4];
			UnityEngine.Object.FindObjectOfType<TTGuiInspectorActions>().itsSliderTransparency.GetComponent<RectTransform>().GetWorldCorners(aCorners);
			Camera aGuiCamera = aScene.Get<TTCameraManager>().GetCameraGui();
			// GetWorldCorners gives bottom-left first and top-right third, so their mean is the
			// slider's centre. The drag goes from there to the left edge at the same height.
			Vector3 aFrom = aGuiCamera.WorldToScreenPoint((aCorners[0] + aCorners[2]) / 2f), aTo = aGuiCamera.WorldToScreenPoint(aCorners[0]);
			aScene.Run(FormattableString.Invariant($"drag itsSliderTransparency {aFrom.x} {aFrom.y} {aTo.x} {aFrom.y} 10"), "frames 2");
			aScene.Run("tap itsButtonBackground", "tap color_RGBA(0.135, 0.135, 0.135, 1.000)", "tap itsButtonClickAnywhere", "wait 1");

			// The one unlocked root layer is the one made on this side.
			TTSceneGraphLayer aLayer = aSceneGraph.GetSceneGraphRootLayers().Single(l => !aSceneGraph.GetNodeIsLocked(l));
			string aLayerName = "layer_" + aLayer.GetID().ToString().Substring(0, 5);
			string aShow = aScene.Run("show TTSceneGraph");
			string aClip = aShow.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("animation_"));
			aClip = aClip.Substring(0, aClip.IndexOf(':'));
			Assert.Contains("speed 1.4 paused", NodeState(aShow, aClip));
			Assert.Contains("mesh_realcolors", aShow);
			Assert.True(RunUntil(aScene, () => NodeState(ShowOther(aScene, aHost, "TTSceneGraph"), aLayerName) == NodeState(aScene.Run("show TTSceneGraph"), aLayerName), 5));
			string aHostShow = ShowOther(aScene, aHost, "TTSceneGraph");
			Assert.Contains("speed 1.4 paused", NodeState(aHostShow, aClip));
			// This takes the offset from the clip's state, e.g. "time 2.0 offset 0.5 speed 1.4
			// paused" gives "0.5". The host must show the same offset.
			Assert.Contains(NodeState(aShow, aClip).Split(" time ")[1].Split(" speed ")[0].Split(" offset ")[1], NodeState(aHostShow, aClip));
			Assert.Contains("mesh_realcolors", aHostShow);
			Assert.Contains("camera background rgba(0.13, 0.13, 0.13, 1)", aHostShow);

			// the host sends its time every 10 s; this side takes it over
			Assert.True(RunUntil(aScene, () => aTimeSync >= 0, 10));
			// Equal values mean this side took over the host's time when the message came.
			Assert.Equal(aTimeSync, aTimeHere);

			// job 7: the host aims (A held): its trail appears here while the finger moves and goes when it lifts
			aHost.Send("keydown A");
			aHost.Send("down itsPanelWorkspace 0 700 700");
			aHost.Send("move 0 750 720");
			aHost.Send("frames 2");
			aHost.Send("move 0 800 740");
			Assert.True(RunUntil(aScene, () => aScene.Run("show TTAim").Contains("_0: mesh"), 5));
			Assert.StartsWith("aimtrail_", aScene.Get<TTAim>().transform.GetChild(0).name);
			aHost.Send("up 0 800 740");
			aHost.Send("keyup A");
			Assert.True(RunUntil(aScene, () => aScene.Get<TTAim>().transform.childCount == 0, 5));
			// and this side aims (it has the host's viewport from the scene data): the trail, with its mesh, appears on the host and goes
			aScene.Run("keydown A", "down itsPanelWorkspace 0 700 700", "move 0 750 720", "frames 2", "move 0 800 740", "frames 2");
			// Six vertices: two per point for the down and the two moves.
			Assert.True(RunUntil(aScene, () => ShowOther(aScene, aHost, "TTAim").Contains("_0: mesh 6 vertices"), 5));
			aScene.Run("up 0 800 740", "keyup A", "frames 2");
			Assert.True(RunUntil(aScene, () => !ShowOther(aScene, aHost, "TTAim").Contains("aimtrail_"), 5));

			// job 8: the exit button ends the client and the host shows the disconnect; the host's stop button ends the session
			aScene.Run("tap itsButtonNetwork", "tap itsButtonExitSession");
			Assert.False(aNetwork.GetIsClientConnected());
			Assert.True(RunUntil(aScene, () => ShowOther(aScene, aHost, "itsGuiMessageSystem").Contains("Client disconnected"), 10));
			aHost.Send("tap itsButtonNetwork");
			aHost.Send("tap itsButtonStopSession");
			Assert.True(RunUntil(aScene, () => aHost.Output.Contains("OnStopHost"), 5));
			Assert.Empty(Engine.Exceptions);
		}
	}

	// a card tapped again with S held is deselected, not listed twice (the scene's card template is a toggle): each item goes once
	[Fact]
	public void DeckItemsSelectedWithSHeldAreEachSentOnce()
	{
		UseFreePorts();
		using (TestScene aScene = new TestScene())
		using (OtherPlayer aHost = StartHostB(aScene))
		{
			aScene.Run("tap itsButtonVersion", "tap itsButtonVersion", "tap itsButtonVersion", "tap itsButtonEnableConnectByIP");
			aScene.Run(itsDebugMenuPlayerModeOff.Skip(3).ToArray());
			aScene.Run("tap itsButtonOK", "tap itsButtonNetwork", "tap itsButtonFindSessions", "tap itsButtonEnterIP", "type 127.0.0.1");
			Assert.True(RunUntil(aScene, () => aScene.Get<TTNetwork>().GetIsClientConnected(), 5));
			// Two deck items are made, with 30 frames after each add.
			aScene.Run("tap itsPanelLayerArea/itsButtonPaint", "frames 2", "drag itsPanelWorkspace 300 300 600 500", "tap itsButtonOK", "wait 0.3", "tap itsButtonAddItem", "frames 30", "tap itsButtonAddItem", "frames 30");
			string[] aCards = aScene.Get<TTGuiDeckItems>().GetComponentsInChildren<TTGuiDeckItem>().Where(c => c.GetDeckItem() != null).Select(c => DecksTests.ScreenOf(aScene, c)).Select(p => FormattableString.Invariant($"{p.x} {p.y}")).ToArray();
			// The button is looked up anew each time because the menu rebuilds its list.
			Func<Transform> aUserButton = () => aScene.Get<TTGuiMenuManager>().itsPanelMenuNetworkUsers.GetComponent<TTGuiMenuNetworkUsers>().itsContainer.Find("itsButtonTemplate(Clone)");
			Action aShare = () =>
			{
				// the menu asks the host for the users again: wait for the new list, the last one's button goes
				Transform aOld = aUserButton();
				aScene.Run("tap itsButtonShare");
				Assert.True(RunUntil(aScene, () => aUserButton() != null && aUserButton() != aOld, 5));
				aScene.Run("tap itsPanelMenuNetworkUsers/itsContainer/itsButtonTemplate(Clone)");
			};
			aScene.Run("down itsDeckItems 0 " + aCards[0], "up 0 " + aCards[0]);
			aShare();
			// With S held, card 1 is added and card 0 tapped again is deselected, so this share
			// sends card 1 alone.
			aScene.Run("keydown S", "down itsDeckItems 0 " + aCards[1], "up 0 " + aCards[1], "down itsDeckItems 0 " + aCards[0], "up 0 " + aCards[0], "keyup S");
			aShare();
			// The count of "Decode deckitem" in the host's output: the parts after splitting, less
			// one.
			Func<int> aReceived = () => aHost.Output.Split("Decode deckitem").Length - 1;
			Assert.True(RunUntil(aScene, () => aReceived() == 2, 5));
			// One more second, never ending early, so a late duplicate would still be counted.
			RunUntil(aScene, () => false, 1);
			Assert.Equal(2, aReceived());
		}
	}

	// rule of job 4: a scene bigger than one 5 kB chunk goes to the newcomer in several chunks and arrives whole
	[Fact]
	public void BigSceneArrivesWholeInChunks()
	{
		UseFreePorts();
		using (TestScene aScene = new TestScene())
		using (OtherPlayer aClient = new OtherPlayer())
		{
			aScene.Run("wait 1");
			for (int i = 0; i < 12; i++)
			{
				// There are twelve layers, each with one 80-step drag. For example i = 0 runs from
				// (100, 200) to (1500, 1300), and i = 11 from (507, 783) to (1049, 981).
				aScene.Run("key N", "frames 1", FormattableString.Invariant($"drag itsPanelWorkspace {100 + i * 37} {200 + i * 53} {1500 - i * 41} {1300 - i * 29} 80"));
			}
			byte[] aCompressed = new byte[0];
			brotli.compressBuffer(aScene.Get<TTDataStore>().GetAllDrawCommandsAsBytes(), ref aCompressed, new int[1], true, 9, 19, 0, 0);
			// This is the precondition: the compressed draw commands exceed one chunk, so the
			// transfer takes more than one.
			Assert.True(aCompressed.Length > TTNetworkMessageBigDataHeader.itsChunkSize);
			List<string> aLayers = aScene.Get<TTSceneGraph>().GetSceneGraphRootLayers().Select(l => "layer_" + l.GetID().ToString().Substring(0, 5)).ToList();
			Assert.Equal(12, aLayers.Count);
			// Here this scene hosts and the child joins.
			aScene.Run("tap itsPanelMenuPlayer/itsButtonStartSession");

			// the other player joins by IP (debug menu: EnableConnectByIP, player mode off)
			foreach (string aCommand in new[] { "tap itsButtonVersion", "tap itsButtonVersion", "tap itsButtonVersion", "tap itsButtonEnableConnectByIP" }
				.Concat(itsDebugMenuPlayerModeOff.Skip(3)).Concat(new[] { "tap itsButtonOK", "tap itsButtonNetwork", "tap itsButtonFindSessions", "tap itsButtonEnterIP", "type 127.0.0.1" }))
			{
				aClient.Send(aCommand);
			}
			// "Decode scene data" in the child's output marks that the scene arrived.
			Assert.True(RunUntil(aScene, () => aClient.Output.Contains("Decode scene data"), 10));
			string aClientShow = ShowOther(aScene, aClient, "TTSceneGraph");
			Assert.All(aLayers, l => Assert.Contains(l, aClientShow));
			// Each layer's line is baked to one mesh on load: twelve layers give twelve meshes.
			Assert.Equal(12, aClientShow.Split('\n').Count(l => l.Trim().StartsWith("mesh_realcolors")));
			Assert.Empty(Engine.Exceptions);
			aScene.Get<TTNetworkServer>().StopSession();
		}
	}
}
