/*
 * Sends error reports by SMTP and gathers their attachments. PrepareAttachmentsForErrorReport
 * writes an emergency save, zips it with the Logs folder, captures the current frame as a PNG and
 * adds Log.bin, returning the full paths of whatever succeeded; email_send mails a message with
 * such paths attached. Failures while gathering are swallowed, so the list can be empty, while
 * failures in email_send reach the caller.
 */
using Common;
using Microsoft.Xna.Framework;
using RPG;
using System.Net.Mail;
using System.Net;
using System.Collections.Generic;

namespace ProjectOne
{
    public static class ErrorReportManager
    {
        /// <summary>
        /// Sender, login and server settings read by email_send; 587 is the usual SMTP submission
        /// port.
        /// </summary>
        static string originAddressName = "error_reporting@mail.example";
        static string accountPassword = "<SMTP_PASSWORD>";
        static string destinationAddressPublicTriage =
            "<TRIAGE_BOARD_EMAIL>";
        static string smtpClient = "mail.example";
        static int smtpPort = 587;

        static string [] tags = new string[] { "@triage_user" };
        static string[] labels = new string[] { "#automatic" };

        public static void email_send(string destination_email, string subject, string body, string[] attachment_paths)
        {
            // Both using blocks dispose client and message, and disposing the message also
            // releases the file handles held by its attachments.
            using (SmtpClient client= new SmtpClient (smtpClient, smtpPort))
            {
                using (MailMessage mail = new MailMessage ())
                {
                    mail.From = new MailAddress (originAddressName);
                    mail.To.Add (destination_email);
                    mail.Subject = subject;
                    mail.Body = body;
                    if (attachment_paths != null)
                    {
                        foreach (string path in attachment_paths)
                        {
                            // Each path must name a readable file, since the Attachment
                            // constructor opens it; a missing file throws before anything is sent.
                            Attachment data = new Attachment (path);
                            mail.Attachments.Add (data);
                        }
                    }
                    client.Port = smtpPort;
                    client.Credentials = new NetworkCredential ("<SMTP_USERNAME>", accountPassword);
                    // Send is synchronous and blocks until the server accepts the message or an
                    // exception is thrown.
                    client.Send (mail);
                }
            }
        }

        public static List<string> PrepareAttachmentsForErrorReport(int n_autosaves_to_pack = 4, bool attachReplay = false, bool take_image=true)
        {
            string emergency_save_filename = "ErrorReport";
            var saves = FileTools.Saves;
            var saves_compressed = FileTools.ZipSaves;
            string zip_filename = "ErrorDD1.zip";
            var total_files_to_zip = new List<string>();
            try {
                LoadSaveUtilities.save(emergency_save_filename);
                total_files_to_zip.Add(emergency_save_filename);
            }
            catch {
            }

            var fileAttachments = new List<string>();
            try
            {

                // An older zip is removed first so packFolders writes a fresh archive.
                if (saves.FileExists(zip_filename))
                    saves.DeleteFile(zip_filename);
                if (saves.DirectoryExists("Logs"))
                    total_files_to_zip.Add("Logs");
                saves_compressed.packFolders(zip_filename, total_files_to_zip.ToArray ());
                string fileName = saves.getWinPath(zip_filename);
                fileAttachments.Add(fileName);
            }
            catch { }

            if (Globals.BufferToTarget != null)
            {
                string controlFile = "creating_pic.txt";
                // The marker file is created before the capture and deleted after it whether it
                // succeeds or throws; a leftover marker therefore means an earlier capture never
                // reached either delete, so this call skips the image and removes the marker,
                // letting the next report try again.
                if (take_image && !saves.FileExists(controlFile))
                {
                    try {
                        saves.CreateFile(controlFile).Close();
                        if (saves.FileExists("ErrorPic.png"))
                            saves.DeleteFile(  "ErrorPic.png");
                        Globals.BufferToTarget.SavePngShort ("ErrorPic", false,saves, false);
                        string path = saves.getWinPath("ErrorPic.png");
                        fileAttachments.Add(path);
                        saves.DeleteFile(controlFile);
                    }catch
                    {
                        saves.DeleteFile(controlFile);
                    }
                }else if(saves.FileExists(controlFile))
                    saves.DeleteFile(controlFile);
            }

            if (saves.FileExists("Log.bin"))
                fileAttachments.Add(saves.getWinPath("Log.bin"));
            return fileAttachments;
        }
    }
}
