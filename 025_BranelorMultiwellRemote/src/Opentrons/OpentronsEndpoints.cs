/*
 * Translates Opentrons enum values into the relative paths and command text used with the
 * Opentrons API.
 */
using System;

namespace Branelor.Multiwell.Remote.Opentrons
{
    public static class OpentronsEndpoints
    {
        /// <summary>
        /// Paths lack a leading slash so they append to the Opentrons client's base address; Health
        /// is what OpentronsApiCheck requests.
        /// </summary>
        public static string GetEndpoint(enOpentronsEndpoints endPoint)
        {
            switch (endPoint)
            {
                case enOpentronsEndpoints.Health:                 { return "health"; }
                case enOpentronsEndpoints.CalibrationDeck:        { return "calibration/deck"; }
                case enOpentronsEndpoints.CalibrationDeckStart:   { return "calibration/deck/start"; }
                case enOpentronsEndpoints.Home:                   { return "robot/home"; }
                case enOpentronsEndpoints.Light:                  { return "robot/lights"; }
                case enOpentronsEndpoints.AddSshKey:              { return "server/ssh_keys"; }
                case enOpentronsEndpoints.Pipettes:               { return "pipettes"; }
                case enOpentronsEndpoints.LabwareCalibrations:    { return "labware/calibrations"; }
                // Unmapped values throw ArgumentOutOfRangeException; the communicator calls this
                // outside its try block, so the exception reaches its caller.
                default:                                          { throw new ArgumentOutOfRangeException(nameof(endPoint), endPoint, null); }
            }
        }

        /// <summary>
        /// Returns the lowercase, space-separated command text for a deck calibration step, e.g.
        /// SaveXY gives "save xy" and AttachTip gives "attach tip".
        /// </summary>
        public static string GetCalibrationCommandString(enDeckCalibrationCommands command)
        {
            switch (command)
            {
                case enDeckCalibrationCommands.AttachTip:    { return "attach tip"; }
                case enDeckCalibrationCommands.Jog:          { return "jog"; }
                case enDeckCalibrationCommands.Move:         { return "move"; }
                case enDeckCalibrationCommands.Release:      { return "release"; }
                case enDeckCalibrationCommands.SaveTransform:{ return "save transform"; }
                case enDeckCalibrationCommands.SaveXY:       { return "save xy"; }
                case enDeckCalibrationCommands.SaveZ:        { return "save z"; }
                // Any value without a case throws instead of returning empty text.
                default:                                     { throw new ArgumentOutOfRangeException(nameof(command), command, null); }
            }
        }
    }
}
