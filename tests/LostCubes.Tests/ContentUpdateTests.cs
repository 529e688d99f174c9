using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

public class ContentUpdateTests : IDisposable
{
	readonly string folder = Path.Combine(Path.GetTempPath(), "lostcubes-content-" + Guid.NewGuid().ToString("N"));
	Process server;

	static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	static string Repo(string path)
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "LostCubes.sln"))) dir = Path.GetDirectoryName(dir);
		return Path.Combine(dir, path);
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("http_proxy", null);
		if (server != null && !server.HasExited) server.Kill();
		Directory.Delete(folder, true);
	}

	[Fact]
	public void ANewerResourceOnTheServerIsAppliedAtStartAndKept()
	{
		Directory.CreateDirectory(Path.Combine(folder, "WorldData"));
		File.WriteAllText(Path.Combine(folder, "version.txt"), "2");
		File.WriteAllText(Path.Combine(folder, "WorldData/WORLD1.xml"),
			File.ReadAllText(Repo("src/Assets/StreamingAssets/WorldData/WORLD1.xml")).Replace("<name>Earth</name>", "<name>Earth Reborn</name>"));
		int port = FreePort();
		server = Process.Start(new ProcessStartInfo("python3", Repo("stubs/ContentServer/content_server.py") + " " + folder + " " + port) { RedirectStandardOutput = true });
		server.StandardOutput.ReadLine();
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);

		using (Game game = new Game(null, true))
		{
			Assert.Equal("Earth Reborn", WorldDataManager.WorldData(0).name);
			Assert.Contains("<name>Earth Reborn</name>", File.ReadAllText(Path.Combine(game.user, "WorldData/WORLD1.xml")));
			Assert.Contains("<lastUpdate>2</lastUpdate>", File.ReadAllText(Path.Combine(game.user, "VersionUCM.xml")));
			game.Tap("ButtonPlay");
			Assert.Contains("text TextTitle: Earth Reborn", game.session.Show());

			server.Kill();
			server.WaitForExit();
			game.Restart();
			Assert.Equal("Earth Reborn", WorldDataManager.WorldData(0).name);
		}
	}

	[Fact]
	public void WithTheServerDownTheGameStartsOnItsShippedData()
	{
		Directory.CreateDirectory(folder);
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + FreePort());
		using (Game game = new Game(null, true))
		{
			Assert.Equal(Main.GS_MENU_WELCOME, Game.main.gameState);
			Assert.Equal("Earth", WorldDataManager.WorldData(0).name);
			Assert.Contains("<lastUpdate>0</lastUpdate>", File.ReadAllText(Path.Combine(game.user, "VersionUCM.xml")));
		}
	}
}
