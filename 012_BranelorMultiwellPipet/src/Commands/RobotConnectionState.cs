/*
 * Connection states for the three server links; only the protocol server adds Connecting.
 */
namespace Branelor.Multiwell.Pipet.Commands
{
  public enum enBranelorControlServerConnectionState { Connected, Disconnected}
  public enum enOpentronsServerConnectionState { Connected, Disconnected }
  public enum enBranelorProtocolServerConnectionState { Connected, Connecting, Disconnected }
}
