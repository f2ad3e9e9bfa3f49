using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The player's scene in a temporary data folder, as README's start builds it.
public class TestScene : IDisposable
{
	public readonly PlayerSession itsSession = new PlayerSession();
	public readonly string itsDataPath = Path.Combine(Path.GetTempPath(), "tagtool-test-" + Guid.NewGuid().ToString("N"));

	public TestScene()
	{
		// This must be set before Start, so the session reads and writes only the temporary
		// folder.
		Environment.SetEnvironmentVariable("TAGTOOL_DATA_PATH", itsDataPath);
		itsSession.Start();
		// the shipped data is read and the GUI started one frame later
		itsSession.RunFrames(5);
	}

	public string Run(params string[] theCommands)
	{
		string aOutput = "";
		foreach (string aCommand in theCommands)
		{
			// A newline after each command's output lets Contains checks span several commands.
			aOutput += itsSession.Execute(aCommand) + "\n";
		}
		return aOutput;
	}

	/// <summary>
	/// The lookup is global, not per scene. It depends on only one scene existing at a time, which
	/// disabled test parallelization keeps.
	/// </summary>
	public T Get<T>() where T : DORRATECObject
	{
		return DORRATECAccessor.GetObject<T>();
	}

	public void Dispose()
	{
		// IOException is swallowed, so a locked file leaves the folder behind instead of failing
		// the test.
		Engine.Reset();
		try
		{
			Directory.Delete(itsDataPath, true);
		}
		catch (IOException)
		{
		}
	}
}
