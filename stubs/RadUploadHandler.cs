// Stand-in for the upload control's server library (Telerik.Windows.RadUploadHandler), which no registry serves:
// it saves each posted chunk and answers the associated data, with only what RadUploadHandler.cs and ASP.NET call.
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace Telerik.Windows
{
    /// <summary>
    /// Writes the first posted file as one chunk at the posted position into the named file under
    /// the mapped target folder, then answers each GetAssociatedData entry as plain-text key=value
    /// lines.
    /// </summary>
    public class RadUploadHandler : IHttpHandler
    {
        public HttpRequest Request
        {
            get { return HttpContext.Current.Request; }
        }

        public bool IsReusable
        {
            get { return false; }
        }

        public bool IsFinalFileRequest()
        {
            return this.Request.Form["RadUAG_finalFileRequest"] == "true";
        }

        public virtual bool SaveChunkData(string filePath, long position, byte[] buffer, out long savedBytes)
        {
            using (FileStream file = new FileStream(filePath, position == 0 ? FileMode.Create : FileMode.OpenOrCreate))
            {
                file.Position = position;
                file.Write(buffer, 0, buffer.Length);
            }
            savedBytes = buffer.Length;
            return true;
        }

        public virtual Dictionary<string, object> GetAssociatedData()
        {
            return new Dictionary<string, object>();
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpPostedFile chunk = this.Request.Files[0];
            byte[] buffer = new BinaryReader(chunk.InputStream).ReadBytes(chunk.ContentLength);
            string folder = this.Request.MapPath(this.Request.Form["RadUAG_targetFolder"]);
            long savedBytes;
            this.SaveChunkData(Path.Combine(folder, Path.GetFileName(this.Request.Form["RadUAG_fileName"])), long.Parse(this.Request.Form["RadUAG_position"]), buffer, out savedBytes);
            context.Response.ContentType = "text/plain";
            foreach (KeyValuePair<string, object> entry in this.GetAssociatedData())
            {
                context.Response.Write(entry.Key + "=" + entry.Value + "\n");
            }
        }
    }
}
