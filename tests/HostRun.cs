using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the host in-process, as README's start command does, on a fresh data folder; returns what it printed.</summary>
public static class HostRun
{
	/// <summary>
	/// Kept across runs until NewData is called; FreshApp makes a new one before each test.
	/// </summary>
	public static string Data { get; private set; }

	public static string NewData()
	{
		Data = Path.Combine(Path.GetTempPath(), "hosttest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Data);
		return Data;
	}

	public static string Run(params string[] args)
	{
		// Each run starts a new scene and input; static fields and the JSONInstance singleton are
		// not touched here.
		Engine.Reset();
		Input.Reset();
		if (Data == null) NewData();
		// Console.Out is swapped to capture the host's output and put back even if the host
		// throws.
		TextWriter old = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try
		{
			// A caller's own --data as the first argument wins; otherwise the current folder is
			// put first.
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

/// <summary>Each test starts as a fresh start of the app would: a new data folder, no drone link, the project's static fields at their initial values.</summary>
[AttributeUsage(AttributeTargets.Class)]
public class FreshAppAttribute : BeforeAfterTestAttribute
{
	public override void Before(MethodInfo test)
	{
		// The link is ended while the singleton can still be found; clearing statics first would
		// leave its thread running.
		DroneFixture.EndJsonLink();
		Application.SetPersistentDataPath(HostRun.NewData());
		foreach (Type type in typeof(JSONInstance).Assembly.GetTypes())
		{
			// Static fields of open generic types cannot be set.
			if (type.IsGenericTypeDefinition || type.Name.StartsWith("<")) continue;
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!field.IsLiteral) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
			// The static constructor runs again so fields with initial values get them back.
			if (type.TypeInitializer != null) type.TypeInitializer.Invoke(null, null);
		}
	}
}
