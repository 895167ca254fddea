/*
 * Carries the outcome of a download to event handlers: a success flag, the file name and error
 * text, all set once by the constructor.
 */
using System;

namespace PetReader_SW
{
    public class DownloadCompleteEventArgs : EventArgs
    {
        public bool Successful { get; private set; }
        public string Filename { get; private set; }
        public string Error { get; private set; }
        public DownloadCompleteEventArgs(bool success, string filename, string err)
        {
            this.Successful = success;
            this.Filename = filename;
            this.Error = err;
        }
    }
}
