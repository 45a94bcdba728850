// Starts the stand-in printer: dotnet run --project stubs/Printer -- PIN. Enter presses its push button.
using Printer;
using System;
using System.Threading;

using StandInPrinter printer = new StandInPrinter(args[0]);
Console.WriteLine($"Stand-in printer on {StandInPrinter.Url}, PIN {args[0]}. Enter presses its push button; Ctrl+C stops it.");
new Thread(() =>
{
    while (Console.ReadLine() != null)
    {
        printer.Press();
        Console.WriteLine("Push button pressed.");
    }
}) { IsBackground = true }.Start();
printer.WaitForShutdown();
