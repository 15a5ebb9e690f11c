/*
 * Starts one local services process for the test collection and points the game's outgoing web
 * requests at it. The constructor takes a free loopback port by binding port 0 and releasing it,
 * then walks up from the test output folder to the one holding Game.slnx. It runs Services.dll
 * with that port and folder. A background thread reads the process's output: a "listening" line
 * releases the constructor, and each started-server line records its port and process id in
 * ServerPids. UNITY_URL_REDIRECT is set only once the process is listening. Dispose kills the
 * process and its children.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Game.Tests
{
	/// <summary>The services stand-in, started once for the tests that call the outside services; the game's requests are redirected to it.</summary>
	public sealed class ServicesStandIn : IDisposable
	{
		readonly Process process;

		public ServicesStandIn()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var repo = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "Game.slnx")))
				repo = Path.GetDirectoryName(repo.TrimEnd('/'));
			var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
			foreach (var argument in new[] { "exec", Path.Combine(AppContext.BaseDirectory, "Services.dll"), "--port", Port.ToString(), "--repo", repo })
				start.ArgumentList.Add(argument);
			process = Process.Start(start);
			var listening = new System.Threading.ManualResetEventSlim();
			new System.Threading.Thread(() =>
			{
				string line;
				while ((line = process.StandardOutput.ReadLine()) != null)
				{
					if (line.Contains("listening"))
						listening.Set();
					var started = System.Text.RegularExpressions.Regex.Match(line, @"started dedicated server pid (\d+) on port (\d+)");
					if (started.Success)
						ServerPids[int.Parse(started.Groups[2].Value)] = int.Parse(started.Groups[1].Value);
				}
			}) { IsBackground = true }.Start();
			Assert.True(listening.Wait(30000), "the services stand-in did not start");
			Environment.SetEnvironmentVariable("UNITY_URL_REDIRECT", "http://127.0.0.1:" + Port);
		}

		public int Port { get; }

		/// <summary>The dedicated servers it started (8032): their process ids by port.</summary>
		public System.Collections.Concurrent.ConcurrentDictionary<int, int> ServerPids { get; } = new System.Collections.Concurrent.ConcurrentDictionary<int, int>();

		public void Dispose()
		{
			process.Kill(true);
			process.Dispose();
		}
	}

	/// <summary>
	/// xUnit builds one ServicesStandIn for every class marked [Collection("services")] and
	/// disposes it after the last of them.
	/// </summary>
	[CollectionDefinition("services")]
	public class ServicesCollection : ICollectionFixture<ServicesStandIn>
	{
	}
}
