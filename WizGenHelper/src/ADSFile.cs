/*
 * Reads, writes and probes NTFS alternate data streams by handing a path of the form file:stream
 * to the Win32 CreateFile call through P/Invoke. It then works on the returned handle with
 * ReadFile, WriteFile and CloseHandle. Each public method opens its own handle, does one operation
 * and closes it, so calls share no state. Text is encoded as UTF-8 on write and decoded as UTF-8
 * on read. A stream that cannot be opened for reading is reported with ADSStreamNotFoundException,
 * which carries the stream name beside the file name.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace WizGenHelper
{
    public class ADSFile
    {
        /// <summary>
        /// Win32 access rights, share modes and creation dispositions, passed unchanged to
        /// CreateFile.
        /// </summary>
        const UInt32 GENERIC_WRITE = 0x40000000;
        const UInt32 GENERIC_READ = 0x80000000;
        const UInt32 FILE_SHARE_READ = 0x00000001;
        const UInt32 FILE_SHARE_WRITE = 0x00000002;
        const UInt32 CREATE_NEW = 1;
        const UInt32 CREATE_ALWAYS = 2;
        const UInt32 OPEN_EXISTING = 3;
        const UInt32 OPEN_ALWAYS = 4;


        [DllImport("kernel32", SetLastError = true)]
        static extern UInt32 GetFileSize(
            UInt32 handle,
            IntPtr size
        );

        [DllImport("kernel32", SetLastError = true)]
        static extern UInt32 ReadFile(
            UInt32 handle,
            byte[] buffer,
            UInt32 byteToRead,
            ref UInt32 bytesRead,
            IntPtr lpOverlapped
        );

        /// <summary>
        /// Handles are declared as 32-bit unsigned values throughout, so a failed open shows up as
        /// UInt32.MaxValue, which every caller here checks against.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        static extern UInt32 CreateFile(
            string filename,
            UInt32 desiredAccess,
            UInt32 shareMode,
            IntPtr attributes,
            UInt32 creationDisposition,
            UInt32 flagsAndAttributes,
            IntPtr templateFile
        );

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool WriteFile(
            UInt32 hFile,
            Byte[] lpBuffer,
            UInt32 nNumberOfBytesToWrite,
            ref UInt32 lpNumberOfBytesWritten,
            IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(uint hFile);


        /// <summary>
        /// Private constructor: the class is used only through its static methods.
        /// </summary>
        private ADSFile() { }

        public static string Read(string file, string stream)
        {
            // The colon joins file and stream name, so "notes.txt" and "meta" open
            // "notes.txt:meta"; OPEN_EXISTING makes the call fail rather than create a missing
            // stream.
            UInt32 hFile = CreateFile(file + ":" + stream,
                GENERIC_READ,
                FILE_SHARE_READ,
                System.IntPtr.Zero, OPEN_EXISTING, 0, System.IntPtr.Zero);

            if (hFile != System.UInt32.MaxValue)
            {
                // With IntPtr.Zero for the high part, only the low 32 bits of the size come back;
                // the buffer is sized to that so one ReadFile call asks for the whole stream.
                UInt32 ST_SIZE = GetFileSize(hFile, System.IntPtr.Zero);

                byte[] strData = new byte[ST_SIZE];
                UInt32 ReadBytes = new UInt32();
                UInt32 dwBytesRead = ReadFile(hFile, strData, ST_SIZE, ref ReadBytes, System.IntPtr.Zero);

                CloseHandle(hFile);
                // The handle is closed before decoding, and the whole buffer is decoded as UTF-8.
                return System.Text.Encoding.UTF8.GetString(strData);
            }
            else
                throw new ADSStreamNotFoundException(file, stream);
        }


        public static bool ADSStreamExists(string file, string stream)
        {
            bool result = true;
            // The result depends only on whether this open succeeds; the one-byte read that
            // follows does not change it.
            UInt32 hFile = CreateFile(file + ":" + stream, GENERIC_READ,
                FILE_SHARE_READ, System.IntPtr.Zero, OPEN_EXISTING, 0, System.IntPtr.Zero);

            if (hFile != System.UInt32.MaxValue)
            {
                UInt32 bytesToRead = 1;
                byte[] strData = new byte[bytesToRead];
                UInt32 bytesRead = new UInt32();
                UInt32 success = ReadFile(hFile, strData, bytesToRead, ref bytesRead, System.IntPtr.Zero);
                CloseHandle(hFile);
            }
            else
                result = false;
            return result;
        }


        public static UInt32 Write(string data, string file, string stream)
        {
            byte[] toWrite = System.Text.Encoding.UTF8.GetBytes(data);
            UInt32 bytesWritten = 0;

            // CREATE_ALWAYS creates the stream if missing and replaces any existing content, so
            // each call leaves exactly the new data.
            UInt32 hFile = CreateFile(file + ":" + stream, GENERIC_WRITE,
                FILE_SHARE_WRITE, IntPtr.Zero, CREATE_ALWAYS, 0, IntPtr.Zero);

            bool retVal = WriteFile(hFile, toWrite, (UInt32)toWrite.Length, ref bytesWritten, IntPtr.Zero);
            CloseHandle(hFile);

            // On failure the Win32 error code is wrapped in a Win32Exception; on success the byte
            // count reported by WriteFile is returned.
            if (!retVal)
                throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
            return bytesWritten;
        }


    }//ADSFile


    /// <summary>
    /// The base exception receives an empty message and the file name; Message is rebuilt from both
    /// names instead.
    /// </summary>
    public class ADSStreamNotFoundException : FileNotFoundException
    {
        private string _stream = string.Empty;

        public ADSStreamNotFoundException(string file, string stream)
            : base(string.Empty, file)
        {
            _stream = stream;
        }

        public string Stream
        {
            get
            {
                return _stream;
            }
        }

        public override string Message
        {
            get
            {
                // Example: stream "meta" on "notes.txt" gives Stream "meta" not found in
                // "notes.txt".
                return "Stream \"" + _stream + "\" not found in \"" + FileName + "\"";
            }
        }


    }//ADSStreamNotFoundException
}
