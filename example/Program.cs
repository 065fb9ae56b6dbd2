/*
 * Counts program runs in an XML counter history kept in the folder given as the first argument,
 * then prints the count and current Unix time and writes the run number to a debug file and a
 * logger.
 */
using System;
using System.IO;
using NetAppUtils;
using Paessler.Config;

var folder = args[0] + Path.DirectorySeparatorChar;
var counters = Utils.findCounterHistory(folder, "example");
// The counter is created on the first run because reading a counter that does not exist throws.
if (!counters.CounterExists("runs"))
{
    counters.AddCounter("runs", "0");
}
var runs = counters.GetCounter<int>("runs") + 1;
counters.SetCounter("runs", runs.ToString());
Console.WriteLine("runs: " + runs);
var now = DateTime.Now.ToUnixTime();
Console.WriteLine("now: " + now + " = " + now.FromUnixTime() + " UTC");
Utils.WriteDebug(folder + "debug.txt", "run " + runs + "\n");
var cfg = new Config();
cfg["debug"] = folder + "debug.txt";
Utils.CreateLogger(cfg).Log("run " + runs);
