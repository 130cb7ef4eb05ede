/*
 * Shared base for the platform classes, holding their error handler and logger. It saves ICA
 * content to the first usable folder from a caller-ordered list, creating the folder if it is
 * missing.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.OS
{
    using Services.Errors;
    using Services.Logging.Interfaces;
    using System;
    using System.IO;
    using System.Linq;

    public abstract class SpecificOSBase
    {
        protected readonly IErrorHandler ErrorHandler;
        protected readonly ILogger Logger;

        protected SpecificOSBase(IErrorHandler errorHandler, ILogger logger)
        {
            ErrorHandler = errorHandler;
            Logger = logger;
        }

        protected virtual string SaveICAFile(string icaFilename, string content, params string[] folders)
        {
            // Callers pass folders in priority order; null or empty entries are skipped, and if
            // all of them are empty the folder becomes "".
            string folderPath = folders.FirstOrDefault(x => !string.IsNullOrEmpty(x)) ?? "";

            string icaFilePath = Path.Combine(folderPath, icaFilename);

            try
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                File.WriteAllText(icaFilePath, content);
            }
            catch (Exception e)
            {
                Logger.Log(e);
                // Any failure to create the folder or write the file is logged and reported as a
                // file-system error naming the target path.
                throw ErrorHandler.ThrowError(ResultCode.GeneralFileSystemError, e.Message, $"saving *.ica file to {icaFilePath}");
            }
            Logger.Log($"*.ica content was successfully saved at '{icaFilePath}'");

            // Returns the full saved path so callers can launch the file directly.
            return icaFilePath;
        }
    }
}
