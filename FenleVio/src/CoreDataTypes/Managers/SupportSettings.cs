using System;
using System.IO;
using System.Net;
using Ionic.Zip;

namespace FenleVio.CoreDataTypes.Managers
{
    /// <summary>
    /// Sends the user's settings to the vendor's support server, so support sees the same setup.
    /// </summary>
    public static class SupportSettings
    {
        public const string UploadUrl = "https://vendor-home.example/Support/upload.php";

        /// <summary>
        /// Zips the folder the options are saved in (with its subfolders) and POSTs the zip;
        /// failures throw.
        /// </summary>
        public static void UploadSupportSettings(string clientId, int exchangeId)
        {
            byte[] zipped;
            using (var zip = new ZipFile())
            using (var stream = new MemoryStream())
            {
                zip.AddDirectory(frmMain.SettingsDir);
                zip.Save(stream);
                zipped = stream.ToArray();
            }
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/zip";
                client.UploadData(UploadUrl + "?clientId=" + Uri.EscapeDataString(clientId ?? "") + "&exchangeId=" + exchangeId, "POST", zipped);
            }
        }
    }
}
