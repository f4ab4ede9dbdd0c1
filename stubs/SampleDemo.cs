// Sample demo served by stubs/demos_server.py in place of the maker's real demos. Each package
// of the stub catalogue holds this program under its launch file name. When it runs it writes
// launched.txt beside itself, so a test or a person can see that the launch happened.
using System;
using System.IO;

static class SampleDemo
{
    static void Main()
    {
        File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "launched.txt"), DateTime.Now.ToString("o"));
        Console.WriteLine("Sample demo launched.");
    }
}
