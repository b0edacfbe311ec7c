using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Branelor.MeaTrace;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Utilities;
using Branelor.MeaTraceAndTChart;


namespace Branelor.Multiwell.GUI {
  /// <summary>
  /// In charge for the display and update of the Multiwell Display.
  /// </summary>
  public class RawDataOverviewDisplay : Instrument<int> {

    public RawDataOverviewDisplayControl Display {
      get; // this should simply expose the whole display/control thingy 
    }
    public int DataQueueLimit {
      get;
      set;
    }

    object settingsLock = new object();

    CancellationTokenSource cts = new CancellationTokenSource();
    public RawDataOverviewDisplay(int id, string name, bool asynchron) : base(id, name, asynchron) {

      Display = new RawDataOverviewDisplayControl() {
        Dock = DockStyle.Fill,
        Name = name
      };

      // Queue size at which the watchdog switches the display off.
      DataQueueLimit = 10;
      EvtWatchdog += OnDataQueueWatchdog; 
    }

    /**
    * evaluates the event of the watchdog and handles the unlikely event of 
    * to much data being passed into this instrument, 
    * which would encounter in unacceptable waiting time /scrollyness
    */
    private void OnDataQueueWatchdog(WatchdogEventArgs e) {
      // When too many packets queue up, pending draws are cancelled and drawing is turned off, so
      // the display stays off until it is enabled again elsewhere.
      if(e.DataQueueSize >= DataQueueLimit) {
        Console.WriteLine(e.TimeStamp.ToString() + ": Overview Display Queue: " + e.DataQueueSize.ToString());
        lock(settingsLock) {
          // The source is replaced under the lock, so new draw tasks pick up a fresh, uncancelled
          // token.
          cts?.Cancel();
          cts?.Dispose();
          cts = new CancellationTokenSource();
          Display.Settings.Enable = false;
          Display.ShowPerformanceWarning(true);
        }
      }
    }

    /// <summary>
    ///  Sets Exponent for Displaying small signals at high sensitivity and zoom
    /// </summary>
    /// <param name="exponent"> exponent to allow displaying small signals, like 3 for millivolts</param>
    public void SetSignalExponent(int exponent) {
      MeaTraceSettings.AxisRange yRange = Display.Settings.YRange;
      int oldSignalExponent = Display.SignalExponent;
      Display.SignalExponent = exponent;
      // Keeps the shown range the same in volts. Example: going from exponent 3 to 6 multiplies
      // the range values by 10^-3.
      Display.Settings.YRange= yRange * System.Math.Pow(10, (oldSignalExponent - exponent));
    }


    public override void DoWork(Dictionary<int, RawDataPacket<int>> packets) {
      lock(settingsLock) {
        // start a new task
        Task.Run(() => {
          foreach(int wellId in packets.Keys) {
            var packet = packets[wellId];
            lock(settingsLock)
              Display.DrawTraces(packet, cts.Token);
          }
        });
      }
    }

    public override void Initialize() {

    }

    public void ResetDisplay() {
      Display.Initialize(Display.Settings.Plate.PlateLayout);
    }


    public void SetSelectedChannels(Dictionary<Branelor.Multiwell.Utilities.WellIdentifier, List<int>> selectedChannels) {
      foreach(WellIdentifier well in selectedChannels.Keys) {
        // Wells that are not on the current plate are skipped. Selected electrodes get a thick
        // blue border, and all others are reset to black.
        if(Display.Settings.Plate.Wells.ContainsKey(well.ID)) {
          foreach(var elec in Display.Settings.Plate.Wells[well.ID].RecordingElectrodes) {
            if(selectedChannels[well].Contains(elec.ChannelID)) {
              Display.SetChannelBorder(elec.ChannelID, Colors.ControlIconBlue, 3);
            } else {
              Display.SetChannelBorder(elec.ChannelID, Color.Black, 1);
            }
          }
        }
      }
    }

    public void SetXAxisMinimum(long timeStamp) {
      Display.SetXAxisMin(timeStamp);
    }
  }
}
