// Stand-in for the device library (not available here): the types SELLERELDevice.cs implements, returns or logs with.
using System;

namespace Com.HP.App.HPTools.LogTools
{
    /// <summary>
    /// Kind of a log message.
    /// </summary>
    public enum LogMessageType
    {
        Important
    }

    /// <summary>
    /// Logger handed in by the application.
    /// </summary>
    public interface ILogger
    {
        void LogInfo(string message, LogMessageType type);

        void LogError(string message, LogMessageType type);
    }
}

namespace Com.HP.App.Device
{
    public interface IHpCommunicationDevice
    {
    }

    public enum DeviceDataModelType
    {
    }

    public enum DeviceState
    {
    }
}

namespace Com.HP.App.Device.DeviceSettings
{
    public interface IDeviceSettings
    {
    }
}
