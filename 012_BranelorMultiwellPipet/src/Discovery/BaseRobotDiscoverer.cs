/*
 * Provides the shared probing logic for robot discoverers. Derived classes implement Start and
 * Stop to find candidate robots, pass each one to CheckAsync, and call SignalFinish when their
 * search ends. CheckAsync queries the Opentrons API, reads the Branelor server files version over
 * SSH, and probes the Branelor control and protocol APIs. It writes every result into the given
 * RobotCommunicationInfo, and only robots that pass each server check enabled by the Needs flags
 * are reported through EvtRobotDiscovered.
 */
using System;
using System.Threading.Tasks;
using Branelor.Multiwell.Remote.Opentrons;

namespace Branelor.Multiwell.Pipet.Discovery
{
    public abstract class BaseRobotDiscoverer : IRobotDiscoverer
    {
        public event EventHandler<RobotDiscoveredEventArgs> EvtRobotDiscovered;
        public event EventHandler EvtFinished;

        /// <summary>
        /// Settable so a caller can replace or tune a check; DiscoveryManager casts
        /// OpentronsApiCheck to set its Strict flag.
        /// </summary>
        internal IApiCheck OpentronsApiCheck { get; set; }
        internal IApiCheck BranelorProtocolApiCheck { get; set; }
        internal IApiCheck BranelorControlApiCheck { get; set; }

        /// <summary>
        /// All three default to true; DiscoveryManager overwrites them with its own flags on
        /// Initialize and SetNecessaryServers.
        /// </summary>
        public bool NeedsOpentronsServer { get; set; }
        public bool NeedsControlServer { get; set; }
        public bool NeedsProtocolServer { get; set; }


        protected BaseRobotDiscoverer()
        {
            OpentronsApiCheck = new OpentronsApiCheck();
            BranelorProtocolApiCheck = new BranelorProtocolApiCheck();
            BranelorControlApiCheck = new BranelorControlApiCheck();
            NeedsOpentronsServer = true;
            NeedsProtocolServer = true;
            NeedsControlServer = true;
        }

        public abstract void Start();
        public abstract void Stop();

        /// <summary>
        /// Mutates robot in place whether or not it ends up reported, so callers see availability
        /// and versions even for rejected robots.
        /// </summary>
        public virtual async Task CheckAsync(RobotCommunicationInfo robot)
        {
            var opentronsCheck = await OpentronsApiCheck.CheckAsync(robot.Address, robot.Port);
            robot.IsAvailable = opentronsCheck.IsValid;
            robot.OpentronsApiVersion = (Version)opentronsCheck.Version.Clone();

            if (robot.IsAvailable)
            {
                // Address must be a literal IP address here, since Parse throws on anything else
                // and nothing in this method catches it.
                var ip = System.Net.IPAddress.Parse(robot.Address);
                robot.IsUsbConnection = robot.Address.StartsWith("169.254") || ip.IsIPv6LinkLocal;

                #region get branelor server files version
                try
                {
                    var cmdOutput = SshTool.RunCommandOnRobotServer(robot, "cat /data/MeaXpress/VERSION");
                    robot.BranelorServerFilesVersion = new Version(cmdOutput.Result);
                }
                catch (Exception)
                {
                    // Any failure, such as the command failing or output that is not a version
                    // string, falls back to version 0.0.0.0.
                    robot.BranelorServerFilesVersion = new Version("0.0.0.0");
                }
                #endregion get branelor server files version

                #region check if branelor is running
                var branelorControlCheck = await BranelorControlApiCheck.CheckAsync(robot.Address, BranelorControlEndpoints.Port);
                robot.BranelorControlServerRunning = branelorControlCheck.IsValid;
                // When a server does not answer, only its running flag changes; its API version
                // property keeps whatever value it had before.
                if (robot.BranelorControlServerRunning)
                {
                    robot.BranelorControlApiVersion = (Version)branelorControlCheck.Version.Clone();

                    // The protocol server is probed only after the control server answers, so
                    // requiring the protocol server also requires the control server in effect.
                    var branelorProtocolCheck = await BranelorProtocolApiCheck.CheckAsync(robot.Address, BranelorProtocolEndpoints.Port);
                    robot.BranelorProtocolServerRunning = branelorProtocolCheck.IsValid;
                    if (robot.BranelorProtocolServerRunning)
                    {
                        robot.BranelorProtocolApiVersion = (Version)branelorProtocolCheck.Version.Clone();

                    }
                }
                else
                {
                    robot.BranelorProtocolServerRunning = false;
                }
                #endregion Branelor server check


            }
            else
            {
                robot.BranelorControlServerRunning = false;
                robot.BranelorProtocolServerRunning = false;
            }

            // Each enabled requirement that fails returns without raising the event. An
            // unavailable robot always ends with both Branelor flags false, so it is reported only
            // when all three Needs flags are false.
            if (NeedsOpentronsServer && !robot.IsAvailable)
            {
                return;
            }

            if (NeedsProtocolServer && !robot.BranelorProtocolServerRunning)
            {
                return;
            }

            if (NeedsControlServer && !robot.BranelorControlServerRunning)
            {
                return;
            }

            EvtRobotDiscovered?.Invoke(this, new RobotDiscoveredEventArgs(robot));

        }


        /// <summary>
        /// Derived discoverers call this when their search ends; DiscoveryManager reacts by
        /// starting the next discoverer in its list.
        /// </summary>
        protected void SignalFinish()
        {
            EvtFinished?.Invoke(this, EventArgs.Empty);
        }

    }
}
