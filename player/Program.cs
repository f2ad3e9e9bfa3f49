using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

/// <summary>
/// The start: builds the scene, runs frames at about 60 a second and carries out the commands read from standard
/// input between frames. The app's own arguments (-v, -f, -h NAME) reach TTController through the command line.
/// </summary>
public static class Program
{
	public static int Main(string[] theArgs)
	{
		BlockingCollection<string> aLines = new BlockingCollection<string>();
		Thread aReader = new Thread(() =>
		{
			string aLine;
			while ((aLine = Console.In.ReadLine()) != null)
			{
				aLines.Add(aLine);
			}
			aLines.CompleteAdding();
		});
		aReader.IsBackground = true;

		PlayerSession aSession = new PlayerSession();
		aSession.Start();
		Console.WriteLine("Tagtool player ready. " + PlayerSession.itsHelp);
		aReader.Start();

		Stopwatch aClock = Stopwatch.StartNew();
		long aFrames = 0;
		// one frame, then a sleep to keep the pace of about 60 a second
		Action aRunFrame = () =>
		{
			aSession.RunFrames(1);
			aFrames++;
			long aAhead = aFrames * 1000 / 60 - aClock.ElapsedMilliseconds;
			if (aAhead > 0)
			{
				Thread.Sleep((int)aAhead);
			}
		};
		// wait SECONDS: the loop's frames until that many seconds have passed on the clock, as Unity's time follows it
		aSession.itsWaitOnClock = theSeconds =>
		{
			long aEnd = aClock.ElapsedMilliseconds + (long)(theSeconds * 1000f);
			while (aClock.ElapsedMilliseconds < aEnd && !aSession.IsQuitRequested())
			{
				aRunFrame();
			}
		};
		while (!aSession.IsQuitRequested())
		{
			if (aLines.TryTake(out string aCommand))
			{
				string aOutput = aSession.Execute(aCommand);
				if (aOutput.Length > 0)
				{
					Console.WriteLine(aOutput);
				}
				continue;
			}
			if (aLines.IsCompleted)
			{
				break;
			}
			aRunFrame();
		}
		return 0;
	}
}
