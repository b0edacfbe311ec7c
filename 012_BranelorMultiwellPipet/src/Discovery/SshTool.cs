/*
 * Runs one command on the robot's host over ssh and returns its trimmed standard output, on a pool
 * thread.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Branelor.Multiwell.Remote.Opentrons;

namespace Branelor.Multiwell.Pipet.Discovery
{
    /// <summary>
    /// Runs a shell command on the robot's computer through the ssh client, with the user's keys.
    /// </summary>
    internal static class SshTool
    {
        public static Task<string> RunCommandOnRobotServer(RobotCommunicationInfo robot, string command)
        {
            return Task.Run(() =>
            {
                // BatchMode=yes makes ssh fail instead of prompting for a password or host
                // confirmation, since there is no console to answer.
                var startInfo = new ProcessStartInfo("ssh", $"-o BatchMode=yes root@{robot.Address} \"{command}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(startInfo))
                {
                    // The output is read to its end before WaitForExit, so ssh is not left blocked
                    // on a full output pipe.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output.Trim();
                }
            });
        }
    }
}
