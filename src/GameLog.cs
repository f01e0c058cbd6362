/*
 * Creates a timestamped text log file in a folder, creating the folder if needed, and keeps an
 * auto-flushing writer to it in one static field. The filename uses a 12-hour clock with an AM/PM
 * marker.
 */
using System;
using System.IO;

public class GameLog
{
	public static void OpenLogFile(string path, string prefix)
	{
		DateTime time = DateTime.Now;
		var filename = prefix + " -- " + time.ToString("yyyy-MM-dd -- hh.mmtt") + ".txt";
		if (!Directory.Exists(path)) {
			Directory.CreateDirectory(path);
		}
		mLogFileWriter = new StreamWriter(Path.Combine(path, filename));
		mLogFileWriter.AutoFlush = true;
	}

	private static StreamWriter mLogFileWriter;
}
