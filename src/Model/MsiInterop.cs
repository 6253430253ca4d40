/*
 * Reads the Property table of a Windows Installer database through msi.dll. MSIFileInfo checks
 * that the file exists and then loads every property at once through MsiReader.ReadAllProperties
 * into a dictionary. MsiReader follows the msi.dll order of calls: open the database, open a view
 * on an SQL query, execute it, fetch rows, read each field with ReadPropertyRecordField, and close
 * every handle in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace PSADTPackageWizard.Model
{

    public class MSIFileInfo
    {
        public FileInfo File { get; set; }
        public Dictionary<string, string> Properties { get; set; }


        public MSIFileInfo(string msiFilePath)
        {
            Initialize(msiFilePath);
        }

        public MSIFileInfo(FileInfo msiFile)
        {
            Initialize(msiFile);
        }

        private void Initialize(string msiFilePath)
        {
            var msiFile = new FileInfo(msiFilePath);
            Initialize(msiFile);
        }

        private void Initialize(FileInfo msiFile)
        {
            this.File = msiFile;
            // The check runs before any msi.dll call, so a missing path fails here with a plain
            // exception and Properties stays unset.
            if (!this.File.Exists)
                throw new Exception("The path to the .msi msiFile doesn't exists!");

            this.Properties = MsiReader.ReadAllProperties(this.File);
        }

        public override bool Equals(object obj)
        {
            bool equals = false;

            // Two instances are equal when both the full path and the ProductCode property match.
            // Both dictionaries must contain ProductCode, because the indexer throws
            // KeyNotFoundException otherwise.
            MSIFileInfo that = obj as MSIFileInfo;

            if (that == null)                
                equals = false;
            else if (that.File.FullName == this.File.FullName && that.Properties["ProductCode"] == this.Properties["ProductCode"])
                equals = true;

            return equals;
        }
    }

    public class MsiReader
    {
        /// <summary>
        /// This is the Win32 code that MsiRecordGetString returns when the buffer passed to it is
        /// too small for the value.
        /// </summary>
        private static readonly int ERROR_MORE_DATA = 234;

        [DllImport("msi.dll", SetLastError = true)]
        private static extern uint MsiOpenDatabase(string szDatabasePath, IntPtr phPersist, out IntPtr phDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "MsiDatabaseOpenViewW")]
        private static extern int MsiDatabaseOpenViewW(IntPtr hDatabase, [MarshalAs(UnmanagedType.LPWStr)] string szQuery, out IntPtr phView );

        [DllImport("msi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int MsiViewExecute(IntPtr hView, IntPtr hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern uint MsiViewFetch(IntPtr hView, out IntPtr hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiRecordGetString(IntPtr hRecord, int iField, [Out] StringBuilder szValueBuf, ref int pcchValueBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiRecordSetString(IntPtr hRecord, int iField, string szValue);

        [DllImport("msi.dll", ExactSpelling = true)]
        private static extern IntPtr MsiCreateRecord(uint cParams);

        [DllImport("msi.dll", ExactSpelling = true)]
        private static extern uint MsiCloseHandle(IntPtr hAny);

        public static string ReadProperty(FileInfo msiFile, string propertyName)
        {
            string val = "";
            // The "?" is filled from field 1 of the record passed to MsiViewExecute, which here is
            // parameterHandle holding propertyName. Field 2 of a fetched row is the Value column.
            string sql = "SELECT * FROM Property " + 
                         " WHERE Property = ?";
            IntPtr databaseHandle = IntPtr.Zero;
            IntPtr viewHandle = IntPtr.Zero;
            IntPtr recordHandle = IntPtr.Zero;
            IntPtr parameterHandle = IntPtr.Zero;

            try
            {
                MsiReader.MsiOpenDatabase(msiFile.FullName, IntPtr.Zero, out databaseHandle);

                parameterHandle = MsiReader.MsiCreateRecord(1);
                MsiReader.MsiRecordSetString(parameterHandle, 1, propertyName);

                MsiReader.MsiDatabaseOpenViewW(databaseHandle, sql, out viewHandle);

                MsiReader.MsiViewExecute(viewHandle, parameterHandle);

                // Only the first row is fetched, since Property is the key of that table and a
                // name matches at most one row.
                MsiReader.MsiViewFetch(viewHandle, out recordHandle);
                // recordHandle now points to the row returned from the query
                val = ReadPropertyRecordField(recordHandle, 2);
            }
            finally
            {
                //close all open handles
                MsiReader.MsiCloseHandle(recordHandle);
                // The handles are closed from the innermost to the outermost, and the database is
                // closed last.
                MsiReader.MsiCloseHandle(parameterHandle);
                MsiReader.MsiCloseHandle(viewHandle);
                MsiReader.MsiCloseHandle(databaseHandle);
            }

            return val;
        }


        public static Dictionary<string, string> ReadAllProperties(FileInfo msiFile)
        {
            var propertyTable = new Dictionary<string, string>();
            string sql = "SELECT * FROM Property";
            IntPtr databaseHandle = IntPtr.Zero;
            IntPtr viewHandle = IntPtr.Zero;
            IntPtr recordHandle = IntPtr.Zero;

            try
            {
                MsiReader.MsiOpenDatabase(msiFile.FullName, IntPtr.Zero, out databaseHandle);

                // The query has no parameters, so this one-field record is only an empty argument
                // for MsiViewExecute.
                recordHandle = MsiReader.MsiCreateRecord(1);

                MsiReader.MsiDatabaseOpenViewW(databaseHandle, sql, out viewHandle);

                MsiReader.MsiViewExecute(viewHandle, recordHandle);
                // Closing the record before the loop frees it, because recordHandle is then reused
                // for each fetched row and would otherwise be overwritten.
                MsiReader.MsiCloseHandle(recordHandle);

                // MsiViewFetch returns 0 for each row and a nonzero code after the last row, which
                // ends the loop.
                while (MsiReader.MsiViewFetch(viewHandle, out recordHandle) == 0)
                {
                    // recordHandle now points to the row returned from the query
                    string key = ReadPropertyRecordField(recordHandle, 1);
                    string val = ReadPropertyRecordField(recordHandle, 2);

                    // Empty names are dropped, and for a duplicate name the first value read is
                    // kept.
                    if (key != "" && !propertyTable.ContainsKey(key))
                        propertyTable.Add(key, val);
                    MsiReader.MsiCloseHandle(recordHandle);
                    // Resetting the handle keeps the finally block from closing a row handle that
                    // was already closed.
                    recordHandle = IntPtr.Zero;
                }
            }
            finally
            {
                //close all open handles
                MsiReader.MsiCloseHandle(recordHandle);
                MsiReader.MsiCloseHandle(viewHandle);
                MsiReader.MsiCloseHandle(databaseHandle);
            }
            return propertyTable;
        }

        private static string ReadPropertyRecordField(IntPtr hRecord, int fieldIndex)
        {
            // On input charCount gives the buffer size in characters, and on return it holds the
            // length of the value.
            int charCount = 1001;

            StringBuilder valueBuffer = new StringBuilder(charCount);
            int error = MsiReader.MsiRecordGetString(hRecord, fieldIndex, valueBuffer, ref charCount);

            if(error != 0)
            {
                if (error == ERROR_MORE_DATA)
                {
                    // For example, a 1500-character value makes the first call return 234 with
                    // charCount set to 1500. The count is raised to 1501 so the second call can
                    // read the whole value.
                    charCount += 1;//increment for null-terminator
                    valueBuffer = new StringBuilder(charCount);
                    MsiReader.MsiRecordGetString(hRecord, fieldIndex, valueBuffer, ref charCount);
                }
                else
                {
                    // Any error other than a buffer that is too small stops the read.
                    throw new Exception("The property field could't getting read (Index: " + fieldIndex + ")");
                }
            }

            return valueBuffer.ToString();
        }
    }
}
