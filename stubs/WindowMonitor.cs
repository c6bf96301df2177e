// Stand-in for the WindowMonitor library: controlMiniPlayer only declares a field of this type.
namespace WindowMonitor
{
    public class DeviceVolumeMonitor
    {
    }
}
