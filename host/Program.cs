using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace LostCubes.Host
{
	// dotnet run --project host -- [--user DIR]: reads commands on standard input, one a line, and runs frames at 30 per
	// second between them; the game's log goes to standard error, answers to standard output.
	public static class Program
	{
		public static int Main(string[] args)
		{
			string user = "userdata";
			for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "--user") user = args[i + 1];

			BlockingCollection<string> commands = new BlockingCollection<string>();
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null) commands.Add(line);
				commands.CompleteAdding();
			}) { IsBackground = true };
			reader.Start();

			HostSession session = new HostSession(user, true);
			while (!Application.quitRequested)
			{
				string line;
				if (!commands.TryTake(out line))
				{
					if (commands.IsCompleted) break;
					session.Frame();
					continue;
				}
				if (!Run(session, line.Trim())) break;
			}
			return 0;
		}

		static bool Run(HostSession session, string line)
		{
			string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) return true;
			CultureInfo ci = CultureInfo.InvariantCulture;
			try
			{
				switch (w[0])
				{
					case "wait": session.Wait(float.Parse(w[1], ci)); break;
					case "touch": session.Touch(float.Parse(w[1], ci), float.Parse(w[2], ci)); break;
					case "drag":
						List<Vector2> points = new List<Vector2>();
						for (int i = 1; i + 1 < w.Length; i += 2) points.Add(new Vector2(float.Parse(w[i], ci), float.Parse(w[i + 1], ci)));
						if (points.Count == 0) throw new FormatException("a drag needs a point");
						session.Drag(points);
						break;
					case "back": session.Back(); break;
					case "pause": session.Pause(true); break;
					case "resume": session.Pause(false); break;
					case "alert":
						string text = line.Substring(line.IndexOf(' ') + 1).Trim();
						Console.WriteLine(session.Alert(text) ? "pressed " + text : "no alert button " + text);
						break;
					case "show": Console.Write(session.Show()); break;
					case "quit": return false;
					default: Console.WriteLine("unknown command: " + line); break;
				}
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("bad command: " + line);
			}
			Console.Out.Flush();
			return true;
		}
	}
}
