using Com.HP.App.Device.Communication;
using Com.HP.App.HPTools.LogTools;
using Printer;
using SoldeTra;
using System;
using System.Collections.Generic;
using Xunit;

// every test serves the stand-in printer on the one port SELLERELDevice talks to
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A fresh stand-in printer for each test, and a SELLERELDevice talking to it.
    /// </summary>
    public abstract class PrinterTest : IDisposable
    {
        protected const string Pin = "4711";

        protected readonly StandInPrinter Printer = new StandInPrinter(Pin);

        protected readonly SELLERELDevice Device = NewDevice("127.0.0.1");

        protected static SELLERELDevice NewDevice(params string[] addresses) =>
            new SELLERELDevice(new NoLogger()) { HttpCommunication = new HttpWebCommunication { AddressList = new List<string>(addresses) } };

        public void Dispose() => Printer.Dispose();

        private class NoLogger : ILogger
        {
            public void LogInfo(string message, LogMessageType type)
            {
            }

            public void LogError(string message, LogMessageType type)
            {
            }
        }
    }
}
