/*
 * Holds one snapshot of a robot's status. It records which robot it is, the connection state of
 * each of its three servers, the run state and type of the uploaded protocol, the door state, the
 * current phase index and a run message. Equals and GetHashCode compare all nine properties, so
 * two snapshots can be compared to detect a change in any of them. ToString gives a one-line
 * summary.
 */
using Branelor.Multiwell.Remote.Opentrons;

namespace Branelor.Multiwell.Pipet.Commands
{
    public class RobotState
    {
        public RobotCommunicationInfo Robot { get; set; }
        public enProtocolRunState ProtocolRunState { get; set; }
        public enBranelorProtocolServerConnectionState BranelorProtocolServerState { get; set; }
        public enBranelorControlServerConnectionState BranelorControlServerState { get; set; }
        public enOpentronsServerConnectionState OpentronsServerState { get; set; }
        public enUploadedProtocolType ProtocolType { get; set; }
        public enDoorState DoorState { get; set; }

        public int PhaseIndex { get; set; }
        public string ProtocolRunMessage { get; set; }

        /// <summary>
        /// The defaults describe a robot about which nothing is known yet: every server is
        /// disconnected, no protocol is uploaded, the door is unknown and PhaseIndex is -1. Robot
        /// and ProtocolRunMessage stay null.
        /// </summary>
        public RobotState()
        {
            this.ProtocolRunState = enProtocolRunState.WaitingForUpload;
            this.BranelorProtocolServerState = enBranelorProtocolServerConnectionState.Disconnected;
            this.BranelorControlServerState = enBranelorControlServerConnectionState.Disconnected;
            this.OpentronsServerState = enOpentronsServerConnectionState.Disconnected;
            this.ProtocolType = enUploadedProtocolType.None;
            this.DoorState = enDoorState.Unknown;
            this.PhaseIndex = -1;
        }

        /// <summary>
        /// Chains to the default constructor and then overwrites every property, so none of those
        /// defaults survive here. Note that the parameter robotState fills OpentronsServerState,
        /// not Robot.
        /// </summary>
        public RobotState(RobotCommunicationInfo robot, enOpentronsServerConnectionState robotState, enBranelorControlServerConnectionState controlState, enBranelorProtocolServerConnectionState protocolState, enProtocolRunState runState, enUploadedProtocolType protocolType, int phaseIndex, enDoorState doorState, string message) : this()
        {
            this.Robot = robot;
            this.ProtocolRunState = runState;
            this.BranelorProtocolServerState = protocolState;
            this.BranelorControlServerState = controlState;
            this.OpentronsServerState = robotState;
            this.ProtocolType = protocolType;
            this.PhaseIndex = phaseIndex;
            this.ProtocolRunMessage = message;
            this.DoorState = doorState;
        }


        public override string ToString()
        {
            // Leaves out Robot and DoorState, and labels PhaseIndex as "Dose Index".
            return $"Robot: {this.OpentronsServerState.ToString()}, Control Server: {this.BranelorControlServerState.ToString()}, Protocol Server: {this.BranelorProtocolServerState.ToString()}, Protocol: {this.ProtocolType.ToString()}, State: {this.ProtocolRunState.ToString()}, Dose Index: {this.PhaseIndex}, Message: {this.ProtocolRunMessage}";
        }

        public override bool Equals(object obj)
        {
            if (obj is RobotState state)
            {
                return this.Equals(state);
            }

            return false;
        }

        /// <summary>
        /// Robot is compared with object.Equals, which handles null on either side and otherwise
        /// uses RobotCommunicationInfo's own Equals. The message is compared by string value.
        /// </summary>
        private bool Equals(RobotState other)
        {
            return object.Equals(this.Robot, other.Robot) && this.ProtocolRunState == other.ProtocolRunState && this.BranelorProtocolServerState == other.BranelorProtocolServerState && this.BranelorControlServerState == other.BranelorControlServerState && this.OpentronsServerState == other.OpentronsServerState && this.ProtocolType == other.ProtocolType && this.DoorState == other.DoorState && this.PhaseIndex == other.PhaseIndex && this.ProtocolRunMessage == other.ProtocolRunMessage;
        }

        public override int GetHashCode()
        {
            // Combines the same nine properties as Equals, multiplying by 397 and XOR-ing each one
            // in; unchecked lets the product wrap instead of throwing on overflow. Every property
            // is settable, so a state used as a dictionary or set key must not be changed while
            // stored, or its hash will no longer match.
            unchecked
            {
                var hashCode = (this.Robot != null ? this.Robot.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)this.ProtocolRunState;
                hashCode = (hashCode * 397) ^ (int)this.BranelorProtocolServerState;
                hashCode = (hashCode * 397) ^ (int)this.BranelorControlServerState;
                hashCode = (hashCode * 397) ^ (int)this.OpentronsServerState;
                hashCode = (hashCode * 397) ^ (int)this.ProtocolType;
                hashCode = (hashCode * 397) ^ (int)this.DoorState;
                hashCode = (hashCode * 397) ^ this.PhaseIndex;
                hashCode = (hashCode * 397) ^ (this.ProtocolRunMessage != null ? this.ProtocolRunMessage.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
