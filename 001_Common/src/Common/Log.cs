using System;
using System.IO;
using System.Text;

namespace Common {
	/// <summary>
	/// The session's log, kept in memory; Flush writes everything logged so far to the file in the
	/// FileManager store, so the file is closed (and can be attached to a report) between flushes.
	/// Text mode writes "time [category] text" lines; binary mode writes records of DateTime ticks
	/// (Int64), category (Int32) and text (string). Safe across threads.
	/// </summary>
	public class Log {
		public enum Category { Info }

		readonly FileManager fm;
		readonly string filename;
		readonly MemoryStream buffer = new MemoryStream();
		readonly TextWriter text_writer;
		readonly BinaryWriter binary_writer;

		public Log(FileManager fm, string filename, bool binary_mode) {
			this.fm = fm;
			this.filename = filename;
			if (binary_mode) binary_writer = new BinaryWriter(buffer, Encoding.UTF8);
			else text_writer = new StreamWriter(buffer, new UTF8Encoding(false));
		}

		public void log(string text) {
			log(text, Category.Info);
		}

		public void log(StringBuilder text) {
			log(text.ToString(), Category.Info);
		}

		public void log(string text, Category category) {
			DateTime now = DateTime.Now;
			lock (buffer) {
				if (binary_writer != null) {
					binary_writer.Write(now.Ticks);
					binary_writer.Write((int)category);
					binary_writer.Write(text ?? "");
				}
				else text_writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", now, category, text);
			}
		}

		public void Flush() {
			lock (buffer) {
				if (binary_writer != null) binary_writer.Flush();
				else text_writer.Flush();
				using (Stream s = fm.OpenStreamWrite(filename))
					s.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
			}
		}
	}
}
