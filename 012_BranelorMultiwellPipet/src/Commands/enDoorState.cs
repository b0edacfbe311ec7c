/*
 * Door state values, with Unknown besides Open and Closed.
 */
using Branelor.Multiwell.Remote.Opentrons;

namespace Branelor.Multiwell.Pipet.Commands
{
    public enum enDoorState { Unknown, Open, Closed }
}
