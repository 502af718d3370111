/*
 * Provides one lazily created, process-wide FileUploader with upload overloads for a single path
 * or an array of paths, each returning file ingestion ids.
 */
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    public class CustomFileUploadSingleton : FileUploader
    {
        private static volatile CustomFileUploadSingleton _instance;
        private static object _lock = new object();
        private CustomFileUploadSingleton(){}

        public static CustomFileUploadSingleton Instance
        {
            get
            {
                // Double-checked locking: the volatile field lets the unlocked check skip the lock
                // once the instance exists, and the second check inside the lock stops two racing
                // threads from each creating one.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new CustomFileUploadSingleton();
                        }
                    }
                }
                return _instance;
            }
        }

        public string Upload(string path)
        {
            return UploadFile(path);
        }

        public string[] Upload(string[] paths)
        {
            var files =  UploadFiles(new List<string>(paths));
            // Duplicate paths are uploaded once, so the returned array can be shorter than the
            // input, and failed uploads appear as null or empty entries.
            return files.Values.ToArray();
        }
    }
}
