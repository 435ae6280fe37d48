// The example: does Unity's part for one scene and runs a script of commands (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using Example;

var rest = new List<string>();
int? seed = null;
for (int i = 0; i < args.Length; i++)
{
	if (args[i] == "--seed" && i + 1 < args.Length)
	{
		seed = int.Parse(args[++i]);
	}
	else
	{
		rest.Add(args[i]);
	}
}
var scene = rest.Count > 0 ? Scenes.Load(rest[0], seed) : null;
if (scene == null)
{
	Console.WriteLine("usage: dotnet run --project example -- game|classic|tools [SCRIPT] [--seed N]");
	return 2;
}
var runner = new Runner(scene);
var input = rest.Count > 1 ? File.OpenText(rest[1]) : Console.In;
string line;
while ((line = input.ReadLine()) != null)
{
	runner.Execute(line);
}
return 0;
