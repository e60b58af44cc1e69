using System;

namespace NorleRio {
	// Receives the library's messages; a caller hands one in through SqlConn.Mess.
	public class MessLog {
		public void Flush(string mess) { Console.WriteLine(mess); }
	}
}
