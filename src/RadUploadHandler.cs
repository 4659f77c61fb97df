/*
 * Once the final chunk of an upload is saved, reads the uploaded PDF's page count and starts
 * Ghostscript to render each page as a PNG. Before rendering, it kills any running process whose
 * name starts with gswin32c and empties the images folder. The page count stays in a field that
 * GetAssociatedData returns to the client, so that method depends on SaveChunkData having run
 * first on the same instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using PdfSharp.Pdf;
using System.Collections.Generic;
using PdfSharp.Pdf.IO;

namespace SilverlightPDF.Web
{
    public class RadUploadHandler : Telerik.Windows.RadUploadHandler
    {
        private string clientBinFolder;
        private string pdfFolder;
        private string imagesFolder;

        private int numberOfPages;

        public override bool SaveChunkData(string filePath, long position, byte[] buffer, out long savedBytes)
        {
            bool result = base.SaveChunkData(filePath, position, buffer, out savedBytes);

            if (IsFinalFileRequest())
            {
                clientBinFolder = Path.Combine(this.Request.MapPath("~/"), "ClientBin");
                pdfFolder = Path.Combine(clientBinFolder, "pdf");
                imagesFolder = Path.Combine(clientBinFolder, "images");

                this.KillProcess("gswin32c");
                this.DeleteAllFiles(imagesFolder);

                // GetFileName strips any directory part from the posted name, so the paths built
                // below stay under the pdf folder.
                string fileName = Path.GetFileName(this.Request.Form["RadUAG_fileName"]);

                PdfDocument input = PdfReader.Open(Path.Combine(pdfFolder, fileName));

                numberOfPages = input.PageCount;
                input.Dispose();

                this.ProcessUploadedFile(fileName);
            }

            return result;
        }

        public override Dictionary<string, object> GetAssociatedData()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("numberOfPages", numberOfPages);
            return data;
        }

        private void ProcessUploadedFile(string fileName)
        {
            // Because of %d, Ghostscript numbers one output file per page at 300 dpi: a 3-page PDF
            // gives image_1.png to image_3.png. These paths are relative to ClientBin, the working
            // directory.
            string arg = "-dSAFER -dBATCH -dNOPAUSE -sDEVICE=png16m -r300 -dTextAlphaBits=4 -dGraphicsAlphaBits=4 -sOutputFile=images/image_%d.png \"pdf/" + fileName + "\"";

            Process p = new Process();
            p.StartInfo.WorkingDirectory = clientBinFolder;
            p.StartInfo.FileName = this.Request.MapPath("ClientBin/gs/gswin32c.exe");
            p.StartInfo.Arguments = arg;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            // The process is not waited on, so images may still be rendering when the response
            // returns.
            p.Start();
            p.Dispose();
        }

        private void KillProcess(string processName)
        {
            Process[] p = Process.GetProcesses();
            for (int i = 0; i < p.Length; i++)
            {
                Process currentProcess = p[i];
                if (currentProcess.ProcessName.StartsWith(processName))
                {
                    currentProcess.Kill();
                }
            }
        }

        private void DeleteAllFiles(string folder)
        {
            string[] files = Directory.GetFiles(folder);
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }
    }
}
