// Stand-in for Microsoft.StylusInput (Tablet PC SDK, Windows only): the real-time stylus types a
// stylus plug-in is written against. No stylus reports to them here.
using System;
using Microsoft.StylusInput.PluginData;

namespace Microsoft.StylusInput
{
    /// <summary>
    /// Empty here. The SDK class is built over a control or window and holds plug-in collections
    /// and an Enabled switch, so no stylus events ever reach a plug-in.
    /// </summary>
    public class RealTimeStylus
    {
    }

    [Flags]
    public enum DataInterestMask
    {
        StylusOutOfRange = 1,
        StylusButtonUp = 2,
        StylusButtonDown = 4,
        StylusInRange = 8
    }

    public interface IStylusSyncPlugin
    {
        DataInterestMask DataInterest { get; }
        void Packets(RealTimeStylus sender, PacketsData data);
        void StylusDown(RealTimeStylus sender, StylusDownData data);
        void StylusUp(RealTimeStylus sender, StylusUpData data);
        void TabletRemoved(RealTimeStylus sender, TabletRemovedData data);
        void CustomStylusDataAdded(RealTimeStylus sender, CustomStylusData data);
        void RealTimeStylusDisabled(RealTimeStylus sender, RealTimeStylusDisabledData data);
        void StylusOutOfRange(RealTimeStylus sender, StylusOutOfRangeData data);
        void StylusButtonUp(RealTimeStylus sender, StylusButtonUpData data);
        void StylusInRange(RealTimeStylus sender, StylusInRangeData data);
        void RealTimeStylusEnabled(RealTimeStylus sender, RealTimeStylusEnabledData data);
        void SystemGesture(RealTimeStylus sender, SystemGestureData data);
        void TabletAdded(RealTimeStylus sender, TabletAddedData data);
        void Error(RealTimeStylus sender, ErrorData data);
        void InAirPackets(RealTimeStylus sender, InAirPacketsData data);
        void StylusButtonDown(RealTimeStylus sender, StylusButtonDownData data);
    }
}

namespace Microsoft.StylusInput.PluginData
{
    public class PacketsData { }
    public class StylusDownData { }
    public class StylusUpData { }
    public class TabletRemovedData { }
    public class CustomStylusData { }
    public class RealTimeStylusDisabledData { }
    public class StylusOutOfRangeData { }
    public class StylusInRangeData { }
    public class RealTimeStylusEnabledData { }
    public class SystemGestureData { }
    public class TabletAddedData { }
    public class ErrorData { }
    public class InAirPacketsData { }

    public class StylusButtonUpData
    {
        public int ButtonIndex { get; set; }
    }

    public class StylusButtonDownData
    {
        public int ButtonIndex { get; set; }
    }
}
