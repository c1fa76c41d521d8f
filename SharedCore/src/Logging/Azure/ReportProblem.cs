/*
 * Builds one zip package per problem report from the request's fields, the current app log, added
 * files and screenshot bytes, and returns its path. VerifyPreconditions refuses the request unless
 * AgreedToPrivacy is set. ProcessRequest writes the archive on a thread-pool task in a fixed
 * order: report.json, app.log, files/, screenshots/. Added files flagged DeleteAfterReport are
 * removed only after the archive is complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedCore.Device;
using SharedCore.Helpers;
using SharedCore.Request;
using SharedCore.Response;
using SharedCore.Time;

namespace SharedCore.Logging.Azure
{
    /// <summary>
    /// A named group of facts added to a problem report.
    /// </summary>
    public class AdditionalInformation
    {
        public AdditionalInformation(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Get-only and created with the object, so callers fill this dictionary instead of
        /// replacing it; it is written to report.json under the group's Name.
        /// </summary>
        public Dictionary<string, string> Information { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// A file added to a problem report.
    /// </summary>
    public class AdditionalFile
    {
        /// <param name="deleteAfterReport">The file is deleted once it is in the report.</param>
        public AdditionalFile(string filePath, string fileName, bool deleteAfterReport)
        {
            FilePath = filePath;
            FileName = fileName;
            DeleteAfterReport = deleteAfterReport;
        }

        public string FilePath { get; }

        public string FileName { get; }

        public bool DeleteAfterReport { get; }
    }

    public class ReportProblemResponse : AbstractResponse
    {
        public bool Success { get; set; }

        /// <summary>
        /// The report package written.
        /// </summary>
        public string ReportFilePath { get; set; } = string.Empty;
    }

    /// <summary>
    /// A problem report from the user. It is packed into one zip file in the "reports" folder of
    /// the app's data folder, for support to collect: report.json (the user's text, date, category,
    /// the navigation stack and the additional information), the app log, the additional files
    /// and the screenshots.
    /// </summary>
    public class ReportProblemRequest : AbstractCoreRequest<ReportProblemResponse, ISharedCore>
    {
        private const string DEBUG_TAG = nameof(ReportProblemRequest);

        public DateTime ProblemDate { get; set; }

        public TimeSpan ProblemTime { get; set; }

        public string Supportnumber { get; set; } = string.Empty;

        public string ProblemDescription { get; set; } = string.Empty;

        public string Category { get; set; } = string.Empty;

        public string[] NavigationStack { get; set; } = Array.Empty<string>();

        public bool AgreedToPrivacy { get; set; }

        public List<AdditionalInformation> AdditionalInformation { get; } = new List<AdditionalInformation>();

        public List<AdditionalFile> AdditionalFiles { get; } = new List<AdditionalFile>();

        /// <summary>
        /// Each entry is the raw content of one screenshot; it is written unchanged to a .png
        /// entry.
        /// </summary>
        public List<byte[]> Screenshots { get; } = new List<byte[]>();

        protected override async Task VerifyPreconditions()
        {
            // The base checks run first, so their failures win over the privacy check.
            await base.VerifyPreconditions();
            if (!AgreedToPrivacy)
            {
                throw new Exceptions.SharedCoreException(Exceptions.SharedCoreErrorCode.NotAllowed, "The user did not agree to send the report");
            }
        }

        protected override Task<ReportProblemResponse> ProcessRequest()
        {
            // The zip and file work is synchronous, so it runs on a thread-pool thread instead of
            // blocking the caller.
            return Task.Run(() =>
            {
                string reportFolder = Path.Combine(SharedEssentials.GetFileSystem.AppDataDirectory, "reports");
                Directory.CreateDirectory(reportFolder);
                // The name is "report_", the UTC time as 14 digits, "_", the first 8 hex
                // characters of a new Guid ("N" has no dashes), then ".zip"; two reports in the
                // same second still get different names.
                string reportPath = Path.Combine(reportFolder, $"report_{TimeManager.GetTimeUTC():yyyyMMddHHmmss}_{Guid.NewGuid().ToString("N").Substring(0, 8)}.zip");

                // The report object is built before the archive is opened, so a failure here (for
                // example two AdditionalInformation groups with the same Name, which makes
                // ToDictionary throw) leaves no zip behind. ProblemDate keeps only the date of
                // ProblemDate and adds ProblemTime, so a time of 14:30 ends the text with "14:30".
                var report = new
                {
                    CreatedAt = DateTimeHandler.GetISO8601UTCString(TimeManager.GetTimeUTC()),
                    ProblemDate = ProblemDate.Date.Add(ProblemTime).ToString("yyyy-MM-dd HH:mm"),
                    Supportnumber,
                    Category,
                    ProblemDescription,
                    AppVersion = Core.AppVersion,
                    DeviceId = Core.Settings.GetCoreSetting<string>(Settings.SharedSettingTypes.DeviceId),
                    NavigationStack,
                    AdditionalInformation = AdditionalInformation.ToDictionary(i => i.Name, i => i.Information)
                };

                // In Create mode only one entry can be open for writing at a time, so each entry
                // stream is closed by its using block before the next entry is made.
                using (ZipArchive zip = ZipFile.Open(reportPath, ZipArchiveMode.Create))
                {
                    ZipArchiveEntry reportEntry = zip.CreateEntry("report.json");
                    using (StreamWriter writer = new StreamWriter(reportEntry.Open()))
                    {
                        writer.Write(JsonConvert.SerializeObject(report, Formatting.Indented));
                    }

                    // Waits up to 2 seconds so buffered log lines reach the file before it is
                    // copied.
                    NLog.LogManager.Flush(TimeSpan.FromSeconds(2));
                    string logFile = LogFiles.GetLogFilePath(LogFileType.Normal);
                    if (File.Exists(logFile))
                    {
                        // FileShare.ReadWrite allows reading while the logger may still have the
                        // file open for writing.
                        using (FileStream log = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (Stream entry = zip.CreateEntry("app.log").Open())
                        {
                            log.CopyTo(entry);
                        }
                    }

                    // Added files that no longer exist are skipped without error; the others go
                    // under "files/" with their FileName.
                    foreach (AdditionalFile file in AdditionalFiles.Where(f => File.Exists(f.FilePath)))
                    {
                        zip.CreateEntryFromFile(file.FilePath, "files/" + file.FileName);
                    }

                    // Screenshots are numbered from 1 in list order, e.g. the first becomes
                    // screenshots/screenshot_1.png.
                    for (int i = 0; i < Screenshots.Count; i++)
                    {
                        using (Stream entry = zip.CreateEntry($"screenshots/screenshot_{i + 1}.png").Open())
                        {
                            entry.Write(Screenshots[i], 0, Screenshots[i].Length);
                        }
                    }
                }

                // Runs only after the archive is disposed, so an exception while zipping leaves
                // every source file in place.
                foreach (AdditionalFile file in AdditionalFiles.Where(f => f.DeleteAfterReport && File.Exists(f.FilePath)))
                {
                    File.Delete(file.FilePath);
                }

                Logger.Info(DEBUG_TAG, $"Problem report written to {reportPath}");
                // Success is set only here; a failure anywhere above surfaces as an exception, not
                // as Success = false.
                return new ReportProblemResponse { Success = true, ReportFilePath = reportPath };
            });
        }
    }
}
