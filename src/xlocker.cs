/*
 * Single-instance lock. get_lock opens a ".lck" file beside the executable with no sharing, so
 * another process cannot open it while the lock is held. release_lock, which the finalizer also
 * runs, closes the file and deletes it.
 */
using System.IO;

namespace g
{
    class xlocker
    {
        private string filepath = null;
        private FileStream fs = null;
        public xlocker()
        {
            filepath = Path.ChangeExtension(xapi.executable_path, ".lck");
        }

        ~xlocker()
        {
            release_lock();
        }

        public bool get_lock()
        {
            // Calling get_lock again on an instance that already holds the lock returns false.
            if (fs != null) return false;

            try
            {
                fs = File.Open(filepath, FileMode.Create, FileAccess.Write, FileShare.None);
                return true;
            }
            catch
            {
                // Any failure to open, such as the file being held by another process, is reported
                // as false.
                return false;
            }
        }

        public void release_lock()
        {
            if (fs != null)
            {
                fs.Close();
                try
                {
                    // The stream is closed first so the file is no longer held; errors while
                    // deleting are ignored.
                    File.Delete(filepath);
                }
                catch
                {
                }
                fs = null;
            }
        }
    }
}
