// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CFirmwareDestinationNet, the firmware parts of a device.
namespace Branelor.Usb
{
    public enum CFirmwareDestinationNet
    {
        Destnone,
        DestDspBoot,
        DestUsb,
        DestDspCode,
        DestFpgaIF,
        Destsensorcard1,
        Destsensorcard2,
        DestHeadstage1_1,
        DestHeadstage1_2,
        DestHeadstage1_3,
        DestHeadstage1_4,
        DestHeadstage2_1,
        DestHeadstage2_2,
        DestHeadstage2_3,
        DestHeadstage2_4,
        DestMotorcard1,
        DestMotorcard2,
        DestSensorcard1,
        DestSensorcard2,
        DestTempcard1,
        DestTempcard2,
        MAIN,
        HEADSTAGE,
        BranelorMultiwellMeaMiniChannels1_64,
        BranelorMultiwellMeaMiniChannels65_128
    }
}
