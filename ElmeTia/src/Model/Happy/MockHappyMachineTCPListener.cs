/*
 * Simulates discovery of four fixed machines by raising ConnectionInitiated from a timer, always
 * with a null client. The timer starts in the constructor with a random 5 to 10 second interval.
 * Its ticks do nothing until StartListening attaches the handler, and nothing again once Dispose
 * detaches it. The first tick announces all four machines. Later ticks always announce machine 1,
 * drop machine 4 once, toggle machine 2 and randomly drop or restore machine 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace ElmeTia.Model.Happy
{
  internal class MockHappyMachineTCPListener : IHappyMachineTCPListener
  {
    public event EventHandler<ConnectionInitiatedEventArgs> ConnectionInitiated;

    private readonly List<DiscoveredHappyMachine> mockMachines = new List<DiscoveredHappyMachine>();
    private readonly Timer timer;
    /// <summary>
    /// Serializes ticks, since System.Timers callbacks can overlap on pool threads.
    /// </summary>
    private readonly object mockMachinesLock;
    private readonly DiscoveredHappyMachine mockMachine1;
    private readonly DiscoveredHappyMachine mockMachine2;
    private readonly DiscoveredHappyMachine mockMachine3;
    private readonly DiscoveredHappyMachine mockMachine4;

    public MockHappyMachineTCPListener()
    {
      timer = new Timer
      {
        Interval = new Random().Next(5000, 10000),
        Enabled = true
      };

      mockMachinesLock = new object();
      mockMachine1 = new DiscoveredHappyMachine("Always Online Machine", "AA:AA:AA:AA:AA:AA", IPAddress.Parse("0.0.0.0"), "Model", 23);
      mockMachine2 = new DiscoveredHappyMachine("Intermittently online machine", "BB:BB:BB:BB:BB:BB", IPAddress.Parse("1.0.0.0"), "Model", 12);
      mockMachine3 = new DiscoveredHappyMachine("Mostly offline machine", "CC:CC:CC:CC:CC:CC", IPAddress.Parse("2.0.0.0"), "Model", 5);
      mockMachine4 = new DiscoveredHappyMachine("Only online once", "DD:DD:DD:DD:DD:DD", IPAddress.Parse("3.0.0.0"), "Model", 1);
    }

    public void Dispose()
    {
      timer.Elapsed -= TimerElapsed;
    }

    public void StartListening(CancellationToken token)
    {
      timer.Elapsed += TimerElapsed;
    }

    /// <summary>
    /// Only machines announced here reach subscribers, and removing one from mockMachines just
    /// stops announcing it, since no event reports the loss. Trace: tick 1 announces all four and
    /// records them, and tick 2 announces machine 1, drops machine 4 and returns. Tick 3 drops
    /// machine 2, and tick 4 announces it again. Machine 1 is never removed, so the announce-all
    /// branch runs only on the first tick.
    /// </summary>
    private void TimerElapsed(object sender, ElapsedEventArgs e)
    {
      lock (mockMachinesLock)
      {
        if (mockMachines.Any() == false)
        {
          ConnectionInitiated?.Invoke(this, new ConnectionInitiatedEventArgs(mockMachine1, null));
          ConnectionInitiated?.Invoke(this, new ConnectionInitiatedEventArgs(mockMachine2, null));
          ConnectionInitiated?.Invoke(this, new ConnectionInitiatedEventArgs(mockMachine3, null));
          ConnectionInitiated?.Invoke(this, new ConnectionInitiatedEventArgs(mockMachine4, null));
          mockMachines.AddRange(new[] { mockMachine1, mockMachine2, mockMachine3, mockMachine4 });
          return;
        }

        Logging.Log.Debug($"Found {mockMachine1.MACAddress}!");
        ConnectionInitiated?.Invoke(this, new ConnectionInitiatedEventArgs(mockMachine1, null));

        if (mockMachines.Contains(mockMachine4))
        {
          mockMachines.Remove(mockMachine4);
          return;
        }

        if (mockMachines.Contains(mockMachine2))
        {
          mockMachines.Remove(mockMachine2);
          Logging.Log.Debug($"Lost {mockMachine2.MACAddress}!");
        }
        else
        {
          ConnectionInitiated?.Invoke(this, new ConnectionInitiatedEventArgs(mockMachine2, null));
          Logging.Log.Debug($"Found {mockMachine2.MACAddress}!");
          mockMachines.Add(mockMachine2);
        }

        // Machine 3 is dropped with probability 0.75 per tick, and with probability 0.25 it is
        // restored if absent.
        if (new Random().NextDouble() > 0.25)
        {
          if (mockMachines.Contains(mockMachine3))
          {
            mockMachines.Remove(mockMachine3);
            Logging.Log.Debug($"Lost {mockMachine3.MACAddress}!");
          }
        }
        else
        {
          if (!mockMachines.Contains(mockMachine3))
          {
            ConnectionInitiated?.Invoke(this, new ConnectionInitiatedEventArgs(mockMachine3, null));
            Logging.Log.Debug($"Found {mockMachine3.MACAddress}!");
            mockMachines.Add(mockMachine3);
          }
        }
      }
    }
  }
}
