// Stand-in for Microsoft.Ink (Tablet PC SDK, Windows only): the packet property ids used here.
using System;

namespace Microsoft.Ink
{
    /// <summary>
    /// Ids of the values a packet of a stroke can hold.
    /// </summary>
    public static class PacketProperty
    {
        public static readonly Guid X = new Guid("aa4fedf9-33c8-43e3-ab89-46ccdb107319");
        public static readonly Guid Y = new Guid("b4e9471e-3381-473f-832a-b41a3f5b7568");
        public static readonly Guid TimerTick = new Guid("d8f018f3-831c-4098-b9cf-2179e9db492b");
        public static readonly Guid NormalPressure = new Guid("2fc95f0f-db9e-46fc-bfa8-b7f09bc48527");
    }
}
