using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the host in-process, as README's start command does, on a fresh data folder; returns what it printed.</summary>
public static class HostRun
{
	public static string Data { get; private set; }

	public static string NewData()
	{
		Data = Path.Combine(Path.GetTempPath(), "hosttest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Data);
		return Data;
	}

	public static string Run(params string[] args)
	{
		Engine.Reset();
		Input.Reset();
		if (Data == null) NewData();
		TextWriter old = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try
		{
			Host.Run(args[0] == "--data" ? args : Prepend("--data", Data, args));
		}
		finally { Console.SetOut(old); }
		return output.ToString();
	}

	static string[] Prepend(string a, string b, string[] rest)
	{
		var all = new string[rest.Length + 2];
		all[0] = a; all[1] = b;
		rest.CopyTo(all, 2);
		return all;
	}
}
