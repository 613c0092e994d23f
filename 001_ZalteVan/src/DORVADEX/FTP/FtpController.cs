/*
 * Moves game result files to an FTP server and reads files and listings from it. UploadAllResults
 * lists the server folder with GetFtpDirectory. For each local file whose path contains a given
 * text, it builds a server name from a per-install GUID, the file name and a three-digit counter
 * that avoids names already listed. It then uploads the file with Upload and deletes the local
 * copy on success. GetOurGuid supplies that GUID, reading it from a file or creating and storing a
 * new one. Failures are reported through Program.ExceptionMessage or become false, null, 0 or an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;
using ZalteVan.Application;
using ZalteVan.Properties;

namespace ZalteVan.DORVADEX.FTP
{
    public class FtpController
    {
        /// <summary>
        /// Sends localFilename under the bare name of filename, since FileInfo.Name drops any
        /// directory part. Any exception yields false instead of propagating.
        /// </summary>
        public static 
        bool Upload(string ftpServer, string userName, string password, string localFilename, string filename)
        {
            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.Credentials = new NetworkCredential(userName, password);
                    webClient.UploadFile(ftpServer + "/" + new FileInfo(filename).Name, WebRequestMethods.Ftp.UploadFile, localFilename);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the listing request fails, so a caller can tell a connection failure
        /// from an empty folder.
        /// </summary>
        public static
        List<string> GetFtpDirectory(string ftpServer, string ftpFolder, string userName, string password)
        {
            var request = (FtpWebRequest) WebRequest.Create(ftpServer + ftpFolder);
            request.Credentials = new NetworkCredential(userName, password);
            request.Method = WebRequestMethods.Ftp.ListDirectory;            

            FtpWebResponse response;
            try
            {
                response = (FtpWebResponse)request.GetResponse();            
            }
            catch (WebException)
            {
                return null;
            }
            
            var output = new List<string>();

            if (response != null)
            {
                var reader = new StreamReader(response.GetResponseStream());
                string filename = reader.ReadLine();
                // Reading stops at the end of the stream or at the first empty line.
                while (!String.IsNullOrEmpty(filename))
                {
                    output.Add(filename);
                    filename = reader.ReadLine();
                }
                reader.Close();
            }

            return output;
        }

        /// <summary>
        /// Returns how many files were uploaded. It returns 0 when either the server listing or the
        /// local directory cannot be read.
        /// </summary>
        public static
        int UploadAllResults(string ourGuid, string ftpServer, string ftpFolder, string userName, string password, 
            string localDir, string filenameMustContainToBeUploaded)
        {
            var count = 0;
            var filesToUpload = GetFtpDirectory(ftpServer, ftpFolder, userName, password);
            if (filesToUpload == null)
            {
                MessageBox.Show(Resources.FtpController_UploadAllResults_Error_connecting_to_Server);
                return 0;
            }

            string[] localFiles;
            try
            {
                localFiles = Directory.GetFiles(localDir);
            }
            catch (Exception x)
            {
                Program.ExceptionMessage(Resources.FtpController_UploadAllResults_Error_reading_game_result_files, x);
                return 0;
            }

            // The filter is a substring test on the full path returned by Directory.GetFiles, so
            // text in the directory part can also match.
            foreach (string filename in localFiles.Where(x => x.Contains(filenameMustContainToBeUploaded)))
            {
                // Example: GUID g and local "r.txt" give "g_r.txt". The loop then tries
                // "g_r000.txt", "g_r001.txt" and so on, until a name not in the listing turns up.
                string filenameOnServer = string.Format("{0}_{1}", ourGuid, Path.GetFileName(filename));
                int i = 0;
                string filenameWithGuid;
                while (true)
                {
                    filenameWithGuid = Path.GetFileNameWithoutExtension(filenameOnServer) + i.ToString("D3") + Path.GetExtension(filenameOnServer);
                    if (!filesToUpload.Contains(filenameWithGuid)) break;
                    i++;
                }

                // A failed upload leaves the local file in place and is not counted.
                if (!Upload(ftpServer + ftpFolder, userName, password, filename, filenameWithGuid)) continue;
                count++;
                // Deletion happens only after a successful upload. A failed delete is reported,
                // but the file still counts as uploaded.
                try { File.Delete(filename); }
                catch (Exception x) {Program.ExceptionMessage(Resources.FtpController_UploadAllResults_Error_deleting_file, x);}
            }

            return count;

        }

        /// <summary>
        /// A fresh GUID is made first and replaced by the stored one if the file reads and parses.
        /// If the file is missing or reading throws, the fresh GUID is written out and returned, so
        /// later calls read it back.
        /// </summary>
        public static
        Guid GetOurGuid(string guidFilename)
        {
            var ret = Guid.NewGuid();
            if (File.Exists(guidFilename))
            {
                try
                {
                    using (var sr = new StreamReader(guidFilename))
                    {
                        var gs = sr.ReadLine();
                        ret = new Guid(gs);
                    }
                }
                catch (Exception)
                {
                    WriteGuid(ret, guidFilename);
                }
            }
            else
            {
                WriteGuid(ret, guidFilename);
            }

            return ret;
        }

        /// <summary>
        /// Overwrites the file with the GUID text and reports failures instead of throwing them.
        /// </summary>
        static 
        void WriteGuid(Guid g, string guidFilename)
        {
            try
            {
                using (var sw = new StreamWriter(guidFilename))
                {
                    sw.Write(g.ToString());
                }
            }
            catch (Exception x)
            {
                Program.ExceptionMessage(Resources.FtpController_WriteGuid_Error_creating_GUID_file, x);
            }
        }

        /// <summary>
        /// The URL is plain concatenation of server, folder and file name, so any separators must
        /// already be in the arguments. On failure the error is reported and an empty string is
        /// returned. The finally block closes the reader and the response on either path.
        /// </summary>
        public static
        string DownloadAsString(string ftpServer, string folder, string ftpFilename, string userName, string password)
        {
            var ret = "";
            StreamReader reader = null;
            FtpWebResponse response = null;

            try
            {
                FtpWebRequest reqFtp = (FtpWebRequest)FtpWebRequest.Create(ftpServer + folder + ftpFilename);
                reqFtp.Method = WebRequestMethods.Ftp.DownloadFile;
                reqFtp.Credentials = new NetworkCredential(userName, password);

                response = (FtpWebResponse) reqFtp.GetResponse();
                Stream responseStream = response.GetResponseStream();
                reader = new StreamReader(responseStream);
                ret = reader.ReadToEnd();
            }
            catch (Exception e)
            {
                ret = "";
                Program.ExceptionMessage(Resources.FtpController_DownloadAsString_Error_creating_Server_request, e);
            }
            finally
            {
                if (reader != null) reader.Close();
                if (response != null) response.Close();
            }

            return ret;
        }
    }
}
