using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Shared helpers for logging, dates, names and MIME text.
    /// </summary>
    public static class Helper
    {
        private static readonly object LoggerLock = new object();

        private static readonly Dictionary<string, string> MimeTypeExtensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "application/vnd.google-apps.document", ".docx" },
            { "application/vnd.google-apps.spreadsheet", ".xlsx" },
            { "application/vnd.google-apps.presentation", ".pptx" },
            { "application/vnd.google-apps.drawing", ".png" },
            { "application/pdf", ".pdf" },
            { "text/plain", ".txt" },
            { "text/html", ".html" },
            { "text/calendar", ".ics" },
            { "text/vcard", ".vcf" },
            { "message/rfc822", ".eml" },
            { "image/jpeg", ".jpg" },
            { "image/png", ".png" },
        };

        /// <summary>
        /// The folder of the application's data: the PRINOVEX_DATA setting, else Data beside the
        /// assembly.
        /// </summary>
        public static string GetAppDataFolderPath()
        {
            return Environment.GetEnvironmentVariable("PRINOVEX_DATA")
                ?? Path.Combine(Path.GetDirectoryName(typeof(Helper).Assembly.Location), "Data");
        }

        /// <summary>
        /// A logger writing to the file LogFile in the log folder (the PRINOVEX_LOGS setting, else
        /// Logs beside the assembly); a '\' in SubFolder means a sub-folder.
        /// </summary>
        public static ILog GetLogger(string LogFile, string LoggerName, string SubFolder = null)
        {
            string LogFolder = Environment.GetEnvironmentVariable("PRINOVEX_LOGS")
                ?? Path.Combine(Path.GetDirectoryName(typeof(Helper).Assembly.Location), "Logs");
            if (SubFolder != null)
            {
                LogFolder = Path.Combine(LogFolder, SubFolder.Replace('\\', Path.DirectorySeparatorChar));
            }
            string FilePath = Path.Combine(LogFolder, LogFile.EndsWith(".log") ? LogFile : LogFile + ".log");
            lock (LoggerLock)
            {
                Hierarchy Repository = (Hierarchy)LogManager.GetRepository(Assembly.GetExecutingAssembly());
                Logger LoggerObj = (Logger)Repository.GetLogger(LoggerName + ":" + FilePath);
                if (LoggerObj.Appenders.Count == 0)
                {
                    PatternLayout Layout = new PatternLayout("%date [%thread] %-5level %message%newline%exception");
                    Layout.ActivateOptions();
                    FileAppender Appender = new FileAppender
                    {
                        File = FilePath,
                        AppendToFile = true,
                        Layout = Layout,
                        LockingModel = new FileAppender.MinimalLock()
                    };
                    Appender.ActivateOptions();
                    LoggerObj.AddAppender(Appender);
                    LoggerObj.Level = Level.All;
                    LoggerObj.Additivity = false;
                    Repository.Configured = true;
                }
                return LogManager.GetLogger(Assembly.GetExecutingAssembly(), LoggerObj.Name);
            }
        }

        /// <summary>
        /// The folders under RootID, each parent before its children; folders not under RootID
        /// are left out.
        /// </summary>
        public static List<FolderItem> ParentsFirst(List<FolderItem> Folders, string RootID)
        {
            List<FolderItem> Ordered = new List<FolderItem>();
            for (int Index = -1; Index < Ordered.Count; Index++)
            {
                string ParentID = Index < 0 ? RootID : Ordered[Index].ItemID;
                Ordered.AddRange(Folders.FindAll(F => F.ParentItemID == ParentID));
            }
            return Ordered;
        }

        /// <summary>
        /// The same date at 23:59:59.999.
        /// </summary>
        public static DateTime GetDateWithDayEndTime(DateTime Date)
        {
            return Date.Date.AddDays(1).AddMilliseconds(-1);
        }

        /// <summary>
        /// The name with a counter before its extension: "a.txt", 2 gives "a (2).txt".
        /// </summary>
        public static string PrepareFileFolderNameWithCounter(string Name, int Counter)
        {
            string Extension = Path.GetExtension(Name);
            return $"{Name.Substring(0, Name.Length - Extension.Length)} ({Counter}){Extension}";
        }

        /// <summary>
        /// The settings file is encrypted to keep it from a reader; it is not decoded here.
        /// </summary>
        public static string DecryptFileContents(string FilePath)
        {
            throw new NotSupportedException("The settings file is not decoded.");
        }

        /// <summary>
        /// Bytes Start to End (inclusive) of Data; End is kept within the data.
        /// </summary>
        public static byte[] GetByteChunk(ref int Start, ref int End, byte[] Data, int ChunkSize)
        {
            End = Math.Min(End, Data.Length - 1);
            byte[] Chunk = new byte[Math.Max(End - Start + 1, 0)];
            Array.Copy(Data, Start, Chunk, 0, Chunk.Length);
            return Chunk;
        }

        /// <summary>
        /// The Subject header of MIME text, empty when there is none.
        /// </summary>
        public static string GetEmailSubject(string MimeText)
        {
            using (MemoryStream Stream = new MemoryStream(Encoding.UTF8.GetBytes(MimeText ?? "")))
            {
                return MimeKit.HeaderList.Load(Stream)[MimeKit.HeaderId.Subject] ?? string.Empty;
            }
        }

        /// <summary>
        /// Milliseconds since the Unix epoch as a UTC date.
        /// </summary>
        public static DateTime GetDateTimeFromEpoch(long Milliseconds)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(Milliseconds).UtcDateTime;
        }

        /// <summary>
        /// Shortens a file name to Max characters, keeping its extension.
        /// </summary>
        public static string TrimFileName(this string Name, int Max)
        {
            if (Name == null || Name.Length <= Max)
            {
                return Name;
            }
            string Extension = Path.GetExtension(Name);
            if (Extension.Length >= Max)
            {
                return Name.Substring(0, Max);
            }
            return Name.Substring(0, Max - Extension.Length) + Extension;
        }

        /// <summary>
        /// Shortens a folder name to Max characters.
        /// </summary>
        public static string TrimFolderName(this string Name, int Max)
        {
            if (Name == null || Name.Length <= Max)
            {
                return Name;
            }
            return Name.Substring(0, Max);
        }

        /// <summary>
        /// The extension to add to FileName for its MIME type, "" when it has one or none is known.
        /// </summary>
        public static string GetFileExtension(this string MimeType, string FileName)
        {
            if (MimeType == null || Path.HasExtension(FileName) || !MimeTypeExtensions.TryGetValue(MimeType, out string Extension))
            {
                return "";
            }
            return Extension;
        }

        /// <summary>
        /// Adds the errors to the item's warnings; a null or empty list leaves the item as it is.
        /// </summary>
        public static void AddWarningErrortoItem(ProviderItem Item, List<Error> Errors)
        {
            if (Item == null || Errors == null || Errors.Count == 0)
            {
                return;
            }
            if (Item.WarningErrors == null)
            {
                Item.WarningErrors = new List<Error>();
            }
            Item.WarningErrors.AddRange(Errors);
        }

        /// <summary>
        /// A Windows time zone ID as its IANA (Olson) name; an ID that is not known is returned
        /// as it is.
        /// </summary>
        public static string SystemTimeZoneToOlsonTimeZoneName(string WindowsTimeZoneID)
        {
            if (WindowsTimeZoneID != null && TimeZoneInfo.TryConvertWindowsIdToIanaId(WindowsTimeZoneID, out string IanaID))
            {
                return IanaID;
            }
            return WindowsTimeZoneID;
        }
    }
}
