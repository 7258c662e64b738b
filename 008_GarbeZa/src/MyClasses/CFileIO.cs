/*
 * Handles the application's file work: reading, deleting, appending to and counting the lines of
 * text files; building paths under the documents folder; exporting DataSet tables to CSV through
 * folder or save dialogs; and moving DataGridView rows to and from tilde-separated text. The grid
 * helpers form a pair: sbConvertDgvToString writes one row per line with cells joined by '~', and
 * dgvPopulateFromArray reads such lines back, so both sides must agree on column order. The export
 * paths remember the last chosen folder in the sLastCSVDir parameter and fall back to c: when none
 * is stored.
 */
using EldeTro;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using EZdb;
using System.Data;
using EZMisc;
using CalvoNix;


namespace GarbeZa.MyClasses
{
    public class CFileIO
    {
         /// <summary>
         /// Returns null when the file is missing or cannot be read, so callers must check for null
         /// rather than an empty array; dgvPopulateFromArray accepts that null.
         /// </summary>
         public string[] ReadFile(CInfoToken _Token, CMdb _mdb, string sFileName)
        {
            string[] readText = null;
            if (File.Exists(sFileName))
            {
                try
                {
                    readText = File.ReadAllLines(sFileName);
                }
                catch
                {
                }
            }
            return readText;
        }

        /// <summary>
        /// Returns true when the file is absent or was deleted, and false only when the delete
        /// throws.
        /// </summary>
        public bool DeleteFile(CInfoToken _Token, CMdb _mdb, string sFileName)
        {
            if (File.Exists(sFileName))
            {
                try
                {
                    File.Delete(sFileName);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends the text as given, with no line break added, creating the file when it is
        /// missing. Returns the line count afterwards, or -1 if the append or the count fails.
        /// Example: appending "x\r\n" to a three-line file returns 4.
        /// </summary>
        public int AppendToFile(CInfoToken _Token, CMdb _mdb, string sFileName, string DataString)
        {
            try
            {
                File.AppendAllText(sFileName, DataString);
            }
            catch
            {
                return -1;
            }

            int iCountRows = -1;
            try
            {
                iCountRows = FileRowsCount(_Token, _mdb, sFileName);
            }
            catch
            {

            }

            return iCountRows;
        }

        /// <summary>
        /// Returns 0 for a missing file and -1 when the file exists but cannot be read.
        /// </summary>
        public int FileRowsCount(CInfoToken _Token, CMdb _mdb, string sFileName)
        {
            int iCountRows = 0;
            if (File.Exists(sFileName))
            {
                try
                {
                    iCountRows = Convert.ToInt32(File.ReadAllLines(sFileName).Length);
                }
                catch
                {
                    return -1;
                }
            }
            return iCountRows;
        }

        /// <summary>
        /// Builds a full path inside the documents folder, creating the folder first. The fallback
        /// joins sDataDir and Docs with no separator, so sDataDir must already end in one.
        /// </summary>
        public string GetFileName(CInfoToken _Token, CMdb _mdb, string sFileName)
        {
            string sFolder = _mdb.GetParamLong(0, "sDocsFolder");
            if (sFolder == null || sFolder.Length == 0)
            {
                sFolder = _Token.sDataDir + "Docs";
            }

            if (!Directory.Exists(sFolder))
            {
                Directory.CreateDirectory(sFolder);
            }
            sFileName = sFolder + "\\" + sFileName;
            return sFileName;
        }

        /// <summary>
        /// Asks for a target folder, then writes the DataSet there through DsToCsvFile. Returns the
        /// full path, or an empty string on cancel, a refused overwrite, a failed delete or a
        /// failed write.
        /// </summary>
        public string DsToFile(CInfoToken _Token, CMdb _mdb, string sFileName, DataSet ds)
        {
            bool bOk = true;
            string sCSVDir = "";
            FolderBrowserDialog fbCsv = new FolderBrowserDialog();
            sCSVDir = _mdb.GetParam("sLastCSVDir");
            if (sCSVDir == "")
            {
                sCSVDir = "c:";
            }
            fbCsv.SelectedPath = sCSVDir;
            if (fbCsv.ShowDialog() == DialogResult.OK)
            {
                sCSVDir = fbCsv.SelectedPath;
                // Stores the choice so the next dialog opens in the same folder.
                _mdb.SetParam("sLastCSVDir", sCSVDir);
            }
            else
            {
                bOk = false;
                return "";
            }
            sCSVDir += "\\";

            // Colons and slashes can't appear in Windows file names. Example: Report 10:30 1/2.csv
            // becomes Report 10-30 1-2.csv.
            sFileName = sFileName.Replace(":", "-");
            sFileName = sFileName.Replace("/", "-");
            try
            {
                if (File.Exists(sCSVDir + sFileName))
                {
                    // Only a DialogResult.OK answer removes the old file, and a read-only flag is
                    // cleared first so the delete doesn't fail; any other answer cancels the
                    // export.
                    if (CMsg.Show(_Token, _mdb.Msg(397, _Token.eLang) + "?\n" + sFileName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                    {
                        if (File.Exists(sCSVDir + sFileName))
                        {
                            if ((File.GetAttributes(sCSVDir + sFileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                System.IO.File.SetAttributes(sCSVDir + sFileName, System.IO.FileAttributes.Normal);
                            }
                            File.Delete(sCSVDir + sFileName);
                        }
                    }
                    else
                    {
                        bOk = false;
                    }
                }
            }
            catch (Exception)
            {
                bOk = false;
                CMsg.Show(_Token, "cant delete file", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            if (!bOk)
            {
                return "";
            }
            else
            {
                if (DsToCsvFile(_Token, _mdb, sCSVDir + sFileName, ds))
                {
                    return sCSVDir + sFileName;
                }
            }
            return "";
        }

        /// <summary>
        /// Writes only the last table of the DataSet, because the table loop starts at Count - 1.
        /// Each header name and value is wrapped in double quotes, with CRLF turned into a space
        /// and commas removed; example: 1,200 becomes "1200". A null or table-less DataSet writes
        /// nothing and still returns true. Any error is logged, shown with message 45, and returns
        /// false.
        /// </summary>
        public bool DsToCsvFile(CInfoToken _Token, CMdb _mdb, string sFileFullPath, DataSet ds)
        {
            bool bOk = true;
            DataRow dr;

            string row = "";
            string column = "";
            try
            {
                try
                {
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        using (System.IO.StreamWriter file = new System.IO.StreamWriter(sFileFullPath, false, Encoding.GetEncoding("UTF-8")))
                        {
                            for (int iTable = ds.Tables.Count - 1; iTable < ds.Tables.Count; iTable++)
                            {
                                for (int i = 0; i < ds.Tables[iTable].Columns.Count; i++)
                                {
                                    column = ds.Tables[iTable].Columns[i].ColumnName.ToString();
                                    column = column.Replace("\r\n", " ");
                                    column = column.Replace(",", "");

                                    if (i > 0)
                                        row += ",";

                                    row += "\"" + column + "\"";
                                }
                                // At this point row holds the header line; it is reset before each
                                // data row.
                                if (row != "")
                                {
                                    file.WriteLine(row);
                                }

                                for (int j = 0; j < ds.Tables[iTable].Rows.Count; j++)
                                {
                                    column = "";
                                    row = "";
                                    dr = ds.Tables[iTable].Rows[j];
                                    for (int i = 0; i < ds.Tables[iTable].Columns.Count; i++)
                                    {
                                        column = dr[i].ToString();
                                        column = column.Replace("\r\n", " ");
                                        column = column.Replace(",", "");
                                        if (i > 0)
                                        {
                                            row += ",";
                                        }
                                        row += "\"" + column + "\"";
                                    }
                                    file.WriteLine(row);
                                }
                            }

                            file.Flush();
                            file.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    CLogger.LogErr("ToCsv", ex);
                    bOk = false;
                    CMsg.Show(_Token, _mdb.Msg(45, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch
            {
                bOk = false;
            }

            return bOk;
        }

        /// <summary>
        /// Chooses which table name to export: Group for RptRevenueByInv2.csv, Room for the second
        /// file name checked, and Table otherwise.
        /// </summary>
        public string DsToFileRPT(CInfoToken _Token, CMdb _mdb, string sFileName, DataSet ds)
        {
            string sCompare = "Table";
            if (sFileName == "RptRevenueByInv2.csv")
            {
                sCompare = "Group";
            }
            else if (sFileName == "רשימת חדרים.csv")
            {
                sCompare = "Room";
            }
            return DsToFileRPT(_Token, _mdb, sFileName, ds, sCompare);
        }

        /// <summary>
        /// Lets the user pick a file in a save dialog, then writes, one after another, every table
        /// whose trimmed name equals sCompare or Table, using ExportDatatableToCSV. Returns the
        /// chosen path, or an empty string on cancel or error.
        /// </summary>
        public string DsToFileRPT(CInfoToken _Token, CMdb _mdb, string sFileName, DataSet ds, string sCompare)
        {
            bool bOk = true;
            string sCSVDir = "";
            string sDelemiter = ",";
            Decimal d = Convert.ToDecimal(7) / Convert.ToDecimal(2);
            if (d.ToString("N2").Substring(1, 1) == sDelemiter)
            {
                sDelemiter = ";";
            }
            sCSVDir = _mdb.GetParam("sLastCSVDir");
            if (sCSVDir == "")
            {
                sCSVDir = "c:";
            }

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "csv|*.csv";
            saveFileDialog1.Title = "Save an csv File";
            saveFileDialog1.InitialDirectory = sCSVDir;

            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // File Path and Name into Savefiledlg.FileName
                sFileName = saveFileDialog1.FileName;
                // The part of the chosen path before the last backslash becomes the remembered
                // export folder.
                int index = sFileName.LastIndexOf(Convert.ToChar("\\"));
                sCSVDir = sFileName.Substring(0, index);

                _mdb.SetParam("sLastCSVDir", sCSVDir);
            }
            else
            {
                bOk = false;
                return "";
            }

            if (!bOk)
            {
                return "";
            }

            try
            {
                if (ds != null && ds.Tables.Count > 0)
                {
                    string strApo = sFileName.Replace("\"", "");
                    using (System.IO.StreamWriter file = new System.IO.StreamWriter(sFileName, false, Encoding.GetEncoding("UTF-8")))
                    {
                        for (int iTable = 0; iTable < ds.Tables.Count; iTable++)
                        {
                            string s = ds.Tables[iTable].TableName.Trim();
                            if (s == sCompare || s == "Table")
                            {
                                string sCsv = ExportDatatableToCSV(ds.Tables[iTable]);
                                // WriteLine adds a line break after a block that already ends in
                                // CRLF, so consecutive tables are separated by an empty line.
                                file.WriteLine(sCsv);
                            }
                        }
                        file.Flush();
                        file.Close();
                    }

                }
            }
            catch (Exception ex)
            {
                CLogger.LogErr("ToCsv", ex);
                bOk = false;
                CMsg.Show(_Token, _mdb.Msg(45, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            if (!bOk)
            {
                return "";
            }
            else
            {
                return sFileName;
            }
        }

        /// <summary>
        /// Produces plain CSV without quoting. Every name and value is followed by a comma, which
        /// leaves a trailing comma on each line, and commas inside values are removed. Example: a
        /// row holding 5 and A,B becomes 5,AB, . A table with no columns gives an empty string.
        /// </summary>
        private string ExportDatatableToCSV(DataTable dtTable)
        {
            StringBuilder sbldr = new StringBuilder();
            if (dtTable.Columns.Count != 0)
            {
                foreach (DataColumn col in dtTable.Columns)
                {
                    sbldr.Append(col.ColumnName + ",");
                }
                sbldr.Append("\r\n");
                foreach (DataRow row in dtTable.Rows)
                {
                    foreach (DataColumn column in dtTable.Columns)
                    {
                        string c = row[column].ToString();
                        c = c.Replace(",", string.Empty);
                        sbldr.Append(c + ",");
                    }
                    sbldr.Append("\r\n");
                }
            }
            return sbldr.ToString();
        }

         /// <summary>
         /// Fills a grid with a running index plus fields 1 and 2 of each tilde-separated line;
         /// each line needs at least three fields. Lines whose trimmed field 1 equals the trimmed
         /// sStr are skipped, and a blank sStr adds every line. The index counts only added rows.
         /// Example: lines x~Red~5 and y~Blue~6 with sStr Red give the single row 0, Blue, 6.
         /// </summary>
         public DataGridView dgvPopulateFromArray(string[] sLinesText, string sStr, DataGridView dgvRow)
        {
            short i = 0;
            if (sLinesText == null)
                return dgvRow;
            foreach (string s in sLinesText)
            {
                string[] Sarray = s.Split(new char[] { '~' });
                if (string.Compare(Sarray[1].Trim(), sStr.Trim()) != 0 || sStr.Trim() == "")
                {
                    dgvRow.Rows.Add(new object[] { i.ToString(), Sarray[1], Sarray[2] });
                    i++;
                }
            }
            return dgvRow;
        }

        /// <summary>
        /// Reads lines in the format sbConvertDgvToString writes into a seven-column grid. The text
        /// System.Drawing.Bitmap, which is what a Bitmap cell value becomes as a string, is
        /// removed. Lines that are empty, or consist only of tildes, are skipped.
        /// </summary>
        public DataGridView dgvPopulateFromArray(string[] sLinesText, DataGridView dgvRow)
        {
            string sLine = "";
            string sLine1 = "";
            if (sLinesText == null)
                return dgvRow;

            foreach (string s in sLinesText)
            {
                sLine = s.Replace("System.Drawing.Bitmap", "");
                sLine = sLine.Trim();
                sLine1 = sLine.Replace("~", "");
                sLine1 = sLine1.Trim();

                if (sLine.Length != 0 && sLine1.Length != 0)
                {
                    string[] Sarray = sLine.Split(new char[] { '~' });
                    // Forces exactly seven fields so each added row matches seven columns; any
                    // extra fields are dropped.
                    Array.Resize(ref Sarray, 7);

                    if (Sarray[0].Trim().Length != 0 || Sarray[0].Trim().Length != 0 || Sarray[1].Trim().Length != 0 ||
                        Sarray[2].Trim().Length != 0 || Sarray[3].Trim().Length != 0 || Sarray[4].Trim().Length != 0 ||
                        Sarray[5].Trim().Length != 0 || Sarray[6].Trim().Length != 0)
                    {
                        dgvRow.Rows.Add(new object[] { Sarray[0], Sarray[1], Sarray[2], Sarray[3], Sarray[4], Sarray[5], Sarray[6] });
                    }
                }
            }
            return dgvRow;
        }

        /// <summary>
        /// Serialises grid rows as lines of cells joined by '~', with CRLF after each row; null or
        /// unreadable cells become empty text. With bIndex set, column 0 is first overwritten with
        /// the row's Index, so the grid itself is changed.
        /// </summary>
        public StringBuilder sbConvertDgvToString(DataGridView dgv, bool bIndex)
        {
            StringBuilder tmpstring = new StringBuilder();
            string stmp;
            foreach (DataGridViewRow dr in dgv.Rows)
            {
                if (bIndex)
                {
                    dr.Cells[0].Value = dr.Index.ToString();
                }
                for (int j = 0; j < dgv.Columns.Count; j++)
                {
                    try
                    {
                        if (dr.Cells[j].Value == null)
                        {
                            stmp = "";
                        }
                        else
                        {
                            stmp = dr.Cells[j].Value.ToString();
                        }
                    }
                    catch
                    {
                        stmp = "";
                    }
                    if (j < dgv.Columns.Count-1)
                    {
                        tmpstring.Append(stmp + "~");
                    }
                    else
                    {
                        tmpstring.Append(stmp);
                    }
                }
                tmpstring.Append("\r\n");
            }
            return tmpstring;
        }

        /// <summary>
        /// Renumbers column 0 from 0 in the grid itself before writing. Cells are read without a
        /// null check, so every cell must hold a value. The counter is a short, so it wraps to a
        /// negative number after 32767 rows.
        /// </summary>
        public StringBuilder sbConvertDgvToString(DataGridView dgv)
        {
            StringBuilder tmpstring = new StringBuilder();
            short i = 0;
            foreach (DataGridViewRow dr in dgv.Rows)
            {
                dr.Cells[0].Value = i.ToString();
                for (int j = 0; j < dgv.Columns.Count; j++)
                {
                    if (j < dgv.Columns.Count - 1)
                    {
                        tmpstring.Append(dr.Cells[j].Value.ToString() + "~");
                    }
                    else
                    {
                        tmpstring.Append(dr.Cells[j].Value.ToString());
                    }
                }
                tmpstring.Append("\r\n");
                i++;
            }
            return tmpstring;
        }
    }
}
