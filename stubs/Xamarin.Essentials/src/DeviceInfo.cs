// Stands in for Xamarin.Essentials on the phone: the device is an Android phone, 1080 x 2340 at density 3.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Both values are fixed here; Xamarin.Essentials reads the idiom and platform from the running
    /// device.
    /// </summary>
    public static class DeviceInfo
    {
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    /// <summary>
    /// MainDisplayInfo here is settable and starts at fixed values; in Xamarin.Essentials it is
    /// read-only and reflects the real screen.
    /// </summary>
    public static class DeviceDisplay
    {
        /// <summary>A test may set another phone's display.</summary>
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 2340, 3);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _Name;

        private DevicePlatform(string name) => _Name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => _Name == other._Name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _Name?.GetHashCode() ?? 0;

        public override string ToString() => _Name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom
    {
        private readonly string _Name;

        private DeviceIdiom(string name) => _Name = name;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public override string ToString() => _Name ?? string.Empty;
    }
}
