// Stand-in for the drone: the command numbers it acts on (plane_command_t.cmd, as the app's CommunicationMgr.MavLink builds them).
namespace DroneStandIn
{
    public static class PlaneCmd
    {
        public const byte VideoResolution = 4; // type: resolution
        public const byte Laser = 7; // type 0 single shot, 1 keep on, 2 off
        public const byte WiFiToSTA = 10;
        public const byte WiFiBand = 11; // type 0 auto, 1 band, 2 channel
        public const byte WiFiPower = 14; // type 1 low
        public const byte WiFiBroadcast = 15; // type 1 on
        public const byte WiFiSets = 18; // ack of wifi_sets_t (LinkedManager listens on 18)
        public const byte ScreenFlicker = 20; // type 1 anti-flicker
        public const byte ShutdownReboot = 24; // type 0 reboot, 1 shutdown (the app reboots with 0: formation detail, upgrade, Wi-Fi change; shuts down with 1)
        public const byte TimeSync = 25; // plane_ack_extend_t carrying the app's time (DroneManager)
        public const byte Activate = 28; // plane_command_t asks the state; plane_ack_extend_t type 1/2 activates (extend: time), 0 cancels
    }
}
