/*
 * Runs several SessionServer instances in one process against each other; each test creates two or
 * three through Create and stops them all in Dispose. Ports are picked once per test instance and
 * shared by every server in that test. Server events arrive in their own time, so tests gather
 * them into lists with Collect, read them under the same lock with Has, and poll with WaitUntil
 * instead of asserting at once. Enter bundles the steps a guest goes through: finding a session,
 * entering it, and becoming usable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using DORRATEC.Network;
using Xunit;

// Two or three SessionServers on this machine's loopback (each takes its own 127.0.0.x on the same free ports) make a session.
public class SessionServerTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own pair of ports and does
	/// not see servers from other tests.
	/// </summary>
	private readonly int itsDiscoveryPort = NetworkTests.FreePort(SocketType.Dgram, ProtocolType.Udp);
	private readonly int itsConnectionPort = NetworkTests.FreePort(SocketType.Stream, ProtocolType.Tcp);
	private readonly List<SessionServer> itsServers = new List<SessionServer>();

	public void Dispose()
	{
		// Stop runs on every server the test created, including ones the test already stopped
		// itself.
		foreach (SessionServer aServer in itsServers)
		{
			aServer.Stop();
		}
	}

	private SessionServer Create(string theUserName)
	{
		SessionServer aServer = new SessionServer(itsDiscoveryPort, itsConnectionPort, 16);
		// The user name is set before Start, so it is in place before the server goes on the
		// network.
		aServer.UserName = theUserName;
		itsServers.Add(aServer);
		aServer.Start();
		return aServer;
	}

	private static void WaitUntil(Func<bool> theCondition, string theWhat)
	{
		// Ten seconds is the limit for any single condition; polling every 20 ms keeps the wait
		// short when the condition holds quickly.
		DateTime aDeadline = DateTime.UtcNow.AddSeconds(10);
		while (!theCondition())
		{
			// The assertion fails only once the deadline has passed, and theWhat names the
			// condition in the failure message.
			Assert.True(DateTime.UtcNow < aDeadline, "timed out waiting until " + theWhat);
			Thread.Sleep(20);
		}
	}

	private static List<T> Collect<T>(Action<Action<object, T>> theSubscribe)
	{
		List<T> aList = new List<T>();
		// Handlers add under a lock on the list itself, the same lock Has takes, so reading never
		// overlaps an event being recorded.
		theSubscribe((theSender, theItem) => { lock (aList) { aList.Add(theItem); } });
		return aList;
	}

	private static bool Has<T>(List<T> theList, Func<T, bool> theTest)
	{
		lock (theList)
		{
			return theList.Any(theTest);
		}
	}

	// the owner opens the session; the guest finds it, enters it and gets its data
	private SessionServer Enter(SessionServer theGuest, string theSession)
	{
		WaitUntil(() => theGuest.GetSessions().Contains(theSession), theGuest.UserName + " sees " + theSession);
		theGuest.EnterSession(theSession);
		// Being listed in the session is not enough: the guest must also be usable, named in that
		// session, and in a network session before the test goes on.
		WaitUntil(() => theGuest.SessionUsable && theGuest.GetCurrentSessionName() == theSession && theGuest.GetIsNetworkSession(),
			theGuest.UserName + " is in " + theSession);
		return theGuest;
	}

	[Fact]
	public void SessionServer_GuestFindsEntersGetsDataSendsToOwnerAndLeaves()
	{
		SessionServer anOwner = Create("Alice");
		SessionServer aGuest = Create("Bob");
		List<string> aJoined = Collect<string>(theHandler => anOwner.EventUserJoinedSession += theHandler);
		List<string> aLeft = Collect<string>(theHandler => anOwner.EventUserLeftSession += theHandler);
		List<SessionServer.UserDataEventArgs> aPakets = Collect<SessionServer.UserDataEventArgs>(theHandler => anOwner.EventReceivedPaket += theHandler);
		List<SessionServer.DataEventArgs> aData = Collect<SessionServer.DataEventArgs>(theHandler => aGuest.EventReceivedData += theHandler);

		anOwner.EnterSession("Jam");
		anOwner.AddData(new byte[] { 1, 2, 3 });
		Enter(aGuest, "Jam");

		Assert.True(anOwner.GetIsSessionOwner());
		Assert.False(aGuest.GetIsSessionOwner());
		// Data added before the guest entered arrives as a full copy (IsDiff false), not as a
		// diff.
		WaitUntil(() => Has(aData, theArgs => !theArgs.IsDiff && theArgs.Data.SequenceEqual(new byte[] { 1, 2, 3 })), "the guest has the owner's data");
		WaitUntil(() => Has(aJoined, theName => theName == "Bob"), "the owner sees Bob join");

		anOwner.AddData(new byte[] { 4, 5 });
		WaitUntil(() => Has(aData, theArgs => theArgs.IsDiff && theArgs.Data.SequenceEqual(new byte[] { 4, 5 })), "the guest gets the added data");
		// The guest's current data is the first block followed by the diff: 1, 2, 3 then 4, 5.
		Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, aGuest.GetCurrentData());

		aGuest.SendToOwner(new byte[] { 9 });
		WaitUntil(() => Has(aPakets, theArgs => theArgs.Data.SequenceEqual(new byte[] { 9 })), "the owner gets the guest's paket");

		aGuest.Stop();
		WaitUntil(() => Has(aLeft, theName => theName == "Bob"), "the owner sees Bob leave");
		// Once its only guest has left, the owner is no longer in a network session.
		Assert.False(anOwner.GetIsNetworkSession());
	}

	[Fact]
	public void SessionServer_EnteringAnUnknownSessionOpensItAtOnce()
	{
		SessionServer anOther = Create("Alice");
		SessionServer aServer = Create("Bob");
		List<string> aStarted = Collect<string>(theHandler => aServer.EventConnectedToSessionOwnerStarted += theHandler);
		anOther.EnterSession("Jam");
		WaitUntil(() => aServer.GetSessions().Contains("Jam"), "Bob sees Jam");

		// No such session is advertised, so this server opens it itself straight away instead of
		// connecting to an owner.
		aServer.EnterSession("Nowhere");

		Assert.Equal("Nowhere", aServer.GetCurrentSessionName());
		Assert.True(aServer.SessionUsable);
		Assert.True(aServer.GetIsSessionOwner());
		Assert.False(aServer.GetIsNetworkSession());
		// No connection to an owner was started, so the started event never fires.
		Assert.Empty(aStarted);
		WaitUntil(() => anOther.GetSessions().Contains("Nowhere"), "Alice sees Bob's new session");
	}

	[Fact]
	public void SessionServer_SecondParticipantJoinsAndGetsDataThroughTheOwner()
	{
		SessionServer anOwner = Create("Alice");
		SessionServer aFirst = Create("Bob");
		SessionServer aSecond = Create("Carol");
		List<SessionServer.DataEventArgs> aData = Collect<SessionServer.DataEventArgs>(theHandler => aSecond.EventReceivedData += theHandler);
		anOwner.EnterSession("Jam");
		Enter(aFirst, "Jam");
		// Data added by a non-owner reaches the owner, which then holds it as the session's data.
		aFirst.AddData(new byte[] { 7 });
		WaitUntil(() => anOwner.GetCurrentData().SequenceEqual(new byte[] { 7 }), "the owner has Bob's data");

		Enter(aSecond, "Jam");

		WaitUntil(() => Has(aData, theArgs => !theArgs.IsDiff && theArgs.Data.SequenceEqual(new byte[] { 7 })), "Carol has the data");
		Assert.False(aSecond.GetIsSessionOwner());
		// Carol, the second participant to enter after the owner, gets participant ID 2.
		Assert.Equal(2, aSecond.GetMySessionParticipantID());
		WaitUntil(() => anOwner.GetUsersInSameSession().OrderBy(theName => theName).SequenceEqual(new[] { "Bob", "Carol" }), "Alice lists Bob and Carol");
		aFirst.AddData(new byte[] { 8 });
		// Bob's new data reaches Carol as a diff, passed on by Alice, the owner.
		WaitUntil(() => Has(aData, theArgs => theArgs.IsDiff && theArgs.Data.SequenceEqual(new byte[] { 8 })), "Bob's data reaches Carol through Alice");
	}

	[Fact]
	public void SessionServer_WhenTheOwnerLeavesTheNextParticipantOwnsTheSession()
	{
		SessionServer anOwner = Create("Alice");
		SessionServer aFirst = Create("Bob");
		SessionServer aSecond = Create("Carol");
		List<string> aLeftAtFirst = Collect<string>(theHandler => aFirst.EventUserLeftSession += theHandler);
		List<string> aLeftAtSecond = Collect<string>(theHandler => aSecond.EventUserLeftSession += theHandler);
		List<SessionServer.DataEventArgs> aData = Collect<SessionServer.DataEventArgs>(theHandler => aFirst.EventReceivedData += theHandler);
		anOwner.EnterSession("Jam");
		Enter(aFirst, "Jam");
		Enter(aSecond, "Jam");

		// Only the owner stops; Bob, who entered first, and Carol stay in the session.
		anOwner.Stop();

		WaitUntil(() => Has(aLeftAtFirst, theName => theName == "Alice") && Has(aLeftAtSecond, theName => theName == "Alice"), "both see Alice leave");
		// Bob, the participant who entered first, becomes the owner; Carol stays a participant.
		Assert.True(aFirst.GetIsSessionOwner());
		Assert.False(aSecond.GetIsSessionOwner());
		aSecond.AddData(new byte[] { 6 });
		// Carol's next data reaches Bob as a diff, so data now flows to the new owner.
		WaitUntil(() => Has(aData, theArgs => theArgs.IsDiff && theArgs.Data.SequenceEqual(new byte[] { 6 })), "Carol's data reaches Bob, the new owner");
	}
}
