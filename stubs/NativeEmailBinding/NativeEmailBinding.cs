// Stand-in for NativeEmailBinding (global namespace), a native mobile plugin that opens the device's mail
// composer with an attachment. There is no device mail here: the mail (to, subject, body) and its attachment
// (name, MIME type, path) are written to sent_mail.txt in the data folder (Application.persistentDataPath).
using System.IO;
using UnityEngine;

public static class NativeEmailBinding
{
	public static void SendMailWithAttachment(string attachmentPath, string mimeType, string attachmentName, string to, string subject, string body)
	{
		string folder = Application.persistentDataPath;
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "sent_mail.txt"),
			"To: " + to + "\n" +
			"Subject: " + subject + "\n" +
			"Attachment: " + attachmentName + " (" + mimeType + ") " + attachmentPath + "\n" +
			"\n" + body + "\n");
	}
}
