/*
 * Runs a list of robot discoverers one after another, keeps the list of robots they report, and
 * watches each reported robot with a RobotStateCheck monitor. ScanForRobots clears the list and
 * starts the first discoverer, and each discoverer's EvtFinished starts the next one.
 * EvtDiscoveryFinished fires after the last discoverer or on CancelScan. A robot is added once per
 * address and removed again when its monitor reports a required server as disconnected. The
 * required-server flags live here and are copied to every discoverer, so discovery and monitoring
 * follow the same rules.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Remote.Opentrons;

namespace Branelor.Multiwell.Pipet.Discovery
{
    public class DiscoveryManager : IDisposable
    {
        /// <summary>
        /// Keyed by robot address and holds the monitor started when that address was last added;
        /// monitors keep running when a new scan clears DiscoveredRobots.
        /// </summary>
        private Dictionary<string, RobotStateCheck> robotMonitors = new Dictionary<string, RobotStateCheck>();
        private bool needsOpentronsServer;
        private bool needsProtocolServer;
        private bool needsControlServer;

        public ImmutableList<RobotCommunicationInfo> DiscoveredRobots { get; internal set; }
        internal ImmutableList<IRobotDiscoverer> Discoverer { get; private set; }
        public OpentronsCommunicatorFactory CommunicatorFactory { get; set; }

        /// <summary>
        /// Read only when a monitor is created, so a change applies only to robots discovered
        /// afterwards.
        /// </summary>
        public TimeSpan StateCheckInterval { get; set; }

        public event EventHandler EvtDiscoveryFinished;
        public event EventHandler<RobotDiscoveredEventArgs> EvtRobotDiscovered;
        public event EventHandler<RobotDiscoveredEventArgs> EvtRobotRemoved;

        /// <summary>
        /// Index of the discoverer currently running; -1 means none has been started since the last
        /// Initialize.
        /// </summary>
        private int runningDiscovererIndex = -1;

        public DiscoveryManager()
        {
            DiscoveredRobots = ImmutableList<RobotCommunicationInfo>.Empty;
            Discoverer = ImmutableList<IRobotDiscoverer>.Empty;
            CommunicatorFactory = new OpentronsCommunicatorFactory();

            StateCheckInterval = TimeSpan.FromSeconds(5);

            needsOpentronsServer = true;
            needsControlServer = true;
            needsProtocolServer = true;
        }

        /// <summary>
        /// Replaces any current discoverers with a single zeroconf discoverer; Strict is set only
        /// when its Opentrons check is the concrete OpentronsApiCheck type.
        /// </summary>
        public void InitializeToDefault(bool strictOpentronsCheck = true)
        {
            var zeroconf = new ZeroConfRobotDiscoverer();
            if (zeroconf.OpentronsApiCheck is OpentronsApiCheck opentronsCheck)
            {
                opentronsCheck.Strict = strictOpentronsCheck;
            }

            Initialize(new List<IRobotDiscoverer>() { zeroconf });
        }

        public void Initialize(List<IRobotDiscoverer> discoverer)
        {
            // Unsubscribe the previous discoverers first so their late events no longer advance
            // this manager's chain or add to its robot list.
            foreach (var d in Discoverer)
            {
                d.EvtFinished -= OnDiscovererFinished;
                d.EvtRobotDiscovered -= OnRobotDiscovered;
            }

            foreach (var d in discoverer)
            {
                d.NeedsOpentronsServer = needsOpentronsServer;
                d.NeedsControlServer = needsControlServer;
                d.NeedsProtocolServer = needsProtocolServer;
                d.EvtFinished += OnDiscovererFinished;
                d.EvtRobotDiscovered += OnRobotDiscovered;
            }

            // Copied into an immutable list, so later changes to the caller's list do not affect
            // the set in use.
            Discoverer = ImmutableList<IRobotDiscoverer>.Empty.AddRange(discoverer);

            // Resetting the index means a scan always restarts from the first discoverer of the
            // new set.
            runningDiscovererIndex = -1;
        }

        /// <summary>
        /// The flags are stored so that discoverers passed to a later Initialize, and the removal
        /// check in OnStateChanged, use them too.
        /// </summary>
        public void SetNecessaryServers(bool needsOpentrons, bool needsBranelorControl, bool needsBranelorProtocol)
        {
            needsOpentronsServer = needsOpentrons;
            needsControlServer = needsBranelorControl;
            needsProtocolServer = needsBranelorProtocol;
            foreach (var discoverer in Discoverer)
            {
                discoverer.NeedsOpentronsServer = needsOpentronsServer;
                discoverer.NeedsControlServer = needsControlServer;
                discoverer.NeedsProtocolServer = needsProtocolServer;
            }
        }

        private void OnRobotDiscovered(object sender, RobotDiscoveredEventArgs e)
        {
            // Reports are deduplicated by address, so a robot found by two discoverers is added
            // and monitored only once per scan.
            if (!DiscoveredRobots.Any(x => x.HasSameAddress(e.Info)))
            {
                DiscoveredRobots = DiscoveredRobots.Add(e.Info);

                var monitor = new RobotStateCheck("Discovery", StateCheckInterval);
                monitor.EvtStateChanged += OnStateChanged;
                monitor.Start(e.Info, CommunicatorFactory.CreateCommunicator(e.Info));

                // A monitor left over from an earlier scan for the same address is unsubscribed
                // and disposed before the new one takes its key.
                if (robotMonitors.TryGetValue(e.Info.Address, out var oldMonitor))
                {
                    oldMonitor.EvtStateChanged -= OnStateChanged;
                    oldMonitor.Dispose();
                }
                robotMonitors[e.Info.Address] = monitor;

                EvtRobotDiscovered?.Invoke(this, e);
            }
        }

        private void OnStateChanged(object sender, RobotStateCheck.RobotStateEventArgs e)
        {
            // Events about robots no longer in the list, for example after RemoveRobot or after a
            // new scan cleared it, are ignored.
            if (!DiscoveredRobots.Contains(e.State.Robot))
            {
                return;
            }

            // && binds tighter than ||, so each required flag pairs with its own server state; a
            // disconnected server that is not required does not remove the robot.
            if(needsOpentronsServer && e.State.OpentronsServerState == enOpentronsServerConnectionState.Disconnected ||
               needsControlServer && e.State.BranelorControlServerState == enBranelorControlServerConnectionState.Disconnected ||
               needsProtocolServer && e.State.BranelorProtocolServerState == enBranelorProtocolServerConnectionState.Disconnected)
            {
                RemoveRobot(e.State.Robot);
            }
        }

        /// <summary>
        /// Raises EvtRobotRemoved even when the robot was not in the list or had no monitor.
        /// </summary>
        internal void RemoveRobot(RobotCommunicationInfo robot)
        {
            DiscoveredRobots = DiscoveredRobots.Remove(robot);
            if (robotMonitors.ContainsKey(robot.Address))
            {
                robotMonitors[robot.Address].Dispose();
                robotMonitors.Remove(robot.Address);
            }
            EvtRobotRemoved?.Invoke(this, new RobotDiscoveredEventArgs(robot));
        }

        private void OnDiscovererFinished(object sender, EventArgs e)
        {
            // Any finished discoverer advances the chain; the sender is not checked against the
            // running one.
            runningDiscovererIndex++;
            StartDiscoverer(runningDiscovererIndex);
        }

        public void ScanForRobots()
        {
            DiscoveredRobots = DiscoveredRobots.Clear();
            StartDiscoverer(0);
        }

        /// <summary>
        /// Example: with two discoverers, finishing the second makes the index 2, which is not
        /// below Count 2, so EvtDiscoveryFinished is raised; with none, ScanForRobots finishes at
        /// once.
        /// </summary>
        private void StartDiscoverer(int index)
        {
            if (Discoverer.Count > index)
            {
                runningDiscovererIndex = index;
                Discoverer[index].Start();
            }
            else
            {
                SignalFinished();
            }
        }

        /// <summary>
        /// Stops every discoverer, not just the running one, then reports the scan as finished.
        /// </summary>
        public void CancelScan()
        {
            foreach (var discoverer in Discoverer)
            {
                discoverer.Stop();
            }

            SignalFinished();
        }

        private void SignalFinished()
        {
            EvtDiscoveryFinished?.Invoke(this, EventArgs.Empty);
        }

        #region IDisposable Support

        /// <summary>
        /// Disposes every robot monitor when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var monitor in robotMonitors.Values)
                {
                    monitor.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion
}
