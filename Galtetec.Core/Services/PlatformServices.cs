using System;
using System.Threading.Tasks;
using Galtetec.Core.ViewModels;

namespace Galtetec.Core.Services
{
    // Services the platform project implements and registers.

    public interface ISharedPreferenceManager
    {
        bool KeyExists(string key);
        string ReadString(string key);
        void WriteString(string key, string value);
        int ReadInt(string key);
        void WriteInt(string key, int value);
        bool ReadBool(string key);
        void WriteBool(string key, bool value);
        void Clear();
    }

    public interface IReportService
    {
        void SendReport(string message, string version = "");
    }

    public interface IAlarmService
    {
        void SetReportAlarm(DateTime wakeUpAtTime);
        void CancelReportAlarm();
        void SetAlarms(ISyncService syncService);
    }

    public interface IDeviceInfoService
    {
        string GetLanguage();
        string GetCountryCode();
        string GetPlatform();
        string GetAppVersion();
    }

    public interface ILogService
    {
        void Log(string message);
    }

    public interface IAlertDialogService
    {
        void ShowAlert(string title, string message);
        void ShowYesNoDialog(string title, string message, Action yesAction);
        void ShowEditTextDialog(string title, Action<string> action);
    }

    public interface IOpenUrlTask
    {
        void OpenUrl(string url);
    }

    public interface IMvxSendEmailTask
    {
        void SendEmail(string email);
    }

    public interface IPushService
    {
        void RegisterPush();
    }

    public interface IFileService
    {
        Task OpenFile(FileViewModel vm);
        Task UploadFile(string path, FileViewModel vm);
        Task UploadFile(byte[] data, FileViewModel vm);
    }
}

namespace Galtetec.Core
{
    /// <summary>
    /// Marks the app start the iPhone app registers; in Galtetec.Core, where TouchAppStart is.
    /// </summary>
    public interface ITouchAppStart
    {
    }
}
