/*
 * Compresses every file under the "files" subfolder of a media folder, reporting progress to a
 * BackgroundWorker. Execute first counts all files recursively to set the progress total.
 * CompactFiles then walks depth-first, handling a directory's own files before its subdirectories.
 * Each file not already ending in ".zip" is zipped to a sibling "<name>.zip" and the original is
 * deleted. Cancellation is checked before the walk starts, between subdirectories and before each
 * file. ReportProgress requires the worker to have WorkerReportsProgress enabled.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using SymeZa;
using Publisher.Models;

namespace Publisher.Infrastructure.Manager
{
    public class CompactMedia
    {
        private BackgroundWorker _worker;

        private DoWorkEventArgs _eventWorker;

        private string _componentsFolder;

        private string _filesFolder => Path.Combine(_componentsFolder, "files");

        private int _totalItems;

        private int _currentItem;

        private ProgressInfoCompactMedia _progressInfo;

        public CompactMedia(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker == null || e == null)
            {
                throw new ArgumentException("All parameters must be not null");
            }

            _worker = worker;
            _eventWorker = e;
            _progressInfo = new ProgressInfoCompactMedia();
        }

        public void Execute(string mediaFolder)
        {
            _componentsFolder = mediaFolder;

            DirectoryInfo directory = new DirectoryInfo(_filesFolder);

            // The total counts every file, including files already ending in ".zip". Those files
            // are skipped later but still advance the progress. When there are no files,
            // ReportProgress is never called, so the division below never runs with zero.
            _totalItems = directory.GetFiles("*.*", SearchOption.AllDirectories).Count();
            _currentItem = 0;
            _progressInfo.Total = _totalItems;

            if (_worker.CancellationPending)
            {
                return;
            }

            CompactFiles(directory);
        }

        private void CompactFiles(DirectoryInfo directory)
        {
            CompactDirectoryFiles(directory);

            foreach (DirectoryInfo dir in directory.GetDirectories())
            {
                if (_worker.CancellationPending)
                {
                    break;
                }

                CompactFiles(dir);
            }
        }

        private void CompactDirectoryFiles(DirectoryInfo directory)
        {
            foreach (FileInfo file in directory.GetFiles())
            {
                // Current receives the count before it is incremented, while the percentage uses
                // the incremented count. With 4 files, the first file reports Current 0 and 25%,
                // and the last reports Current 3 and 100%.
                _progressInfo.Current = _currentItem++;
                _worker.ReportProgress((_currentItem * 100) / _totalItems, _progressInfo);

                if (_worker.CancellationPending)
                {
                    break;
                }
                
                if (!file.FullName.EndsWith(".zip"))
                {
                    Zip.Compactar(file.FullName, $"{file.FullName}.zip");
                    // The original file is deleted only after Zip.Compactar returns. If the
                    // compression throws, the exception leaves this method and the file is kept.
                    File.Delete(file.FullName);
                }
            }
        }
    }
}
