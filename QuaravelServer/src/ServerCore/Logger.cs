using System;

using System.IO;
using System.Net;
using System.Threading;

using Quaravel.Server.Library;

namespace ServerCore
{
	/// <summary>
	/// Creates a log on disk FILENAME.log that consists of raw data and an
    /// optional HTML log FILENAME.html for easy viewing (just open in browser).
	/// </summary>
	public sealed class Logger
	{
		// Stream used to write data to our log file...
		private StreamWriter writer = null;
		private bool debugEnabled;
		/// <summary>
		/// Guards the single writer field shared by the text and HTML paths. It must be held from
		/// opening a file to closing it.
		/// </summary>
		private Mutex logMutex = new Mutex();

		// Path to the root file (minus file extension name).
		private string basePath = "";

		private bool htmlLogEnabled = true;
		private bool fileLogEnabled = true;
		private bool consoleOutputEnabled = true;
		/// <summary>
		/// Used only by ApplyRetention. Retention runs at construction and whenever ApplyRetention
		/// is called.
		/// </summary>
		private int daysOfLogs = 14;
		
		/// <summary>
		/// Constructor for Logger.
		/// </summary>
		/// <param name="debugMode">True to enable debug mode, false to turn off.</param>
		/// <param name="fileName">Directory of the log files.
        ///     If fileName contains the text "{APP}" then this value is replaced with the current application directory.</param>
		/// <param name="enableHtmlLog">Creates an HTML log if true.</param>
		public Logger( bool debugMode, string fileName, bool enableHtmlLog, bool enableFileLog, bool enableConsoleOutput, int daysOfLogsToKeep )
		{
			debugEnabled = debugMode;
			daysOfLogs = daysOfLogsToKeep;
			htmlLogEnabled = enableHtmlLog;
			fileLogEnabled = enableFileLog;
			consoleOutputEnabled = enableConsoleOutput;

			//get path to directory that application is in
			string appDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
			// The fixed "/sv" file prefix makes files look like sv.2.<yyyyMMdd>.log for server 2.
			// CleanLogFiles relies on that dot layout.
			basePath = fileName.Replace( "{APP}", appDir ) + "/sv";

			// Delete old logs...
			ApplyRetention();

			Log( 0, "--- Starting Quaravel ---" );
		}

		/// <summary>
		/// Logs that the server is stopping.
		/// </summary>
		public void LogStop()
		{
			Log( 0, "--- Stopping Quaravel ---" );
		}

		/// <summary>
		/// Callback for log deletion; does nothing.
		/// </summary>
		public void LogNoOp( int serverNumber, string serverLogFileName )
		{
		}

		/// <summary>
		/// Create individual log files based on the log number provided.
		/// </summary>
		private void OpenTextLog( int receivedServerNumber )
		{
			string stringDate;
			
			DateTime now = DateTime.Now;
			string year = now.Year.ToString();
			string month = now.Month.ToString().PadLeft( 2, '0' );
			string day = now.Day.ToString().PadLeft( 2, '0' );
			// The date is zero-padded to yyyyMMdd, which gives a new file each day, and
			// CleanLogFiles parses it back by fixed offsets.
			stringDate = year + month + day;

            string fullFileName;
            fullFileName = basePath + "." + receivedServerNumber + "." + stringDate + ".log";

            // Opened in append mode for each entry and closed again. FileShare.Read lets other
            // programs read the log while it is written.
            var logFileStream = new FileStream(fullFileName, FileMode.Append, FileAccess.Write, FileShare.Read);
            var logWriter = new StreamWriter(logFileStream);
            writer = logWriter;
		}

		/// <summary>
		/// Create HTML log file based on the server number provided.
		/// </summary>
		/// <param name="receivedServerNumber">Number of the server the log is for.</param>
		private void OpenHtmlLog( int receivedServerNumber )
		{
			string stringDate;

			DateTime now = DateTime.Now;
			string year = now.Year.ToString();
			string month = now.Month.ToString().PadLeft( 2, '0' );
			string day = now.Day.ToString().PadLeft( 2, '0' );
			stringDate = year + month + day;

			string fullFileName;
			bool notInitialized;
			fullFileName = basePath + "." + receivedServerNumber + "." + stringDate + ".html";

			notInitialized = false;
			// The existence check has to come before the FileStream below, because append mode
			// creates the file.
			if( !File.Exists( fullFileName ) )
			{
				notInitialized = true;
			}

			// Create log file...
			writer = new StreamWriter( new FileStream( fullFileName, FileMode.Append ) );

			//setup html if we have just created the html file..
			if( notInitialized )
			{
				writer.WriteLine( "<html>" );
				writer.WriteLine( "<head><title>Quaravel Log</title><link rel=\"stylesheet\" type=\"text/css\" href=\"default.css\"/></head>" );
				writer.WriteLine( "<body>" );
				writer.WriteLine( "<table>" );
			}
		}

		/// <summary>
		/// Close open log file.
		/// </summary>
		private void CloseLog()
		{
			// close log file...
			writer.Close();
			writer = null;
		}

		/// <summary>
		/// Deletes logs older than the configured number of days.
		/// </summary>
		public void ApplyRetention()
		{
			// Delete old logs.
			CleanLogs( daysOfLogs );
		}


		/// <summary>
		/// Clean up old logs.  Keep daysToKeep days worth of logs (keep logs if
		/// their date is less than daysToKeep days old).
		/// </summary>
		private void CleanLogs( int daysToKeep )
		{
			CleanLogFiles( daysToKeep, "html" );
			CleanLogFiles( daysToKeep, "log" );
		}

		/// <summary>
		/// Clean up old logs.  Keep daysToKeep days worth of logs (keep logs if
		/// their date is less than daysToKeep days old).
		/// </summary>
		/// <param name="daysToKeep">Number of days worth of logs to keep.</param>
		/// <param name="extension">The extension of the log file(s) to purge.</param>
		private void CleanLogFiles( int daysToKeep, string extension )
		{
			try
			{
				// The prefix is "sv", so this matches sv.<anything>.html or sv.<anything>.log in
				// the log directory only.
				string wildCard = Path.GetFileName( basePath ) + ".*." + extension;
				string[] allMyLogs = Directory.GetFiles( Path.GetDirectoryName( basePath ), wildCard, SearchOption.TopDirectoryOnly );

				//loop through all of our log files to determine which ones are old
				foreach( string logFile in allMyLogs )
				{
					//*,date,log|html
					string[] parseLogFile = Path.GetFileName( logFile ).Split( '.' );

					// Index 2 is the date only when the prefix has no dots. A file with fewer
					// parts throws out of this loop and ends cleaning for that extension.
					string dateValue = parseLogFile[ 2 ];

					try
					{
						int year = SvServer.ParseIntOrZero( dateValue.Substring( 0, 4 ) );
						int month = SvServer.ParseIntOrZero( dateValue.Substring( 4, 2 ) );
						int day = SvServer.ParseIntOrZero( dateValue.Substring( 6, 2 ) );
						// A non-numeric or impossible date makes the DateTime constructor throw.
						// That file is skipped and left in place.
						DateTime logDateTime = new DateTime( year, month, day );
						TimeSpan diff = DateTime.Now - logDateTime;

						//only delete logs older than daysToKeep days
						if( diff.Days > daysToKeep )
						{
							File.Delete( logFile );
						}
					}
					catch( Exception e )
					{
						SvServer.LogException( e );

						//just pass over any log entries that do not have a valud date....
					}
				}
			}
			catch( Exception e )
			{
				SvServer.LogException( e );
			}
		}
		/// <summary>
		/// Write a string to the output log.
		/// </summary>
		public void WriteTextLog( int serverNumber, string text )
		{
			try
			{
				logMutex.WaitOne();

				// The timestamp uses the current culture's format, so its text depends on system
				// settings.
				string formattedText = DateTime.Now.ToString() + " - " + text;

				if( fileLogEnabled )
				{
					OpenTextLog( serverNumber );

					if( writer != null )
					{
						writer.WriteLine( formattedText );
						writer.Flush();
					}

					// Closing after every entry means no file handle stays open, so a new day's
					// file name applies to the very next entry.
					CloseLog();
				}

				if( consoleOutputEnabled )
				{
					Console.WriteLine( formattedText );
				}
			}
			finally
			{
				// The finally releases the mutex even when opening the file throws. The exception
				// still reaches the caller.
				logMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Write a string to the output html log.
		/// </summary>
		public void WriteHtmlLog( int serverNumber, string text )
		{
			try
			{
				logMutex.WaitOne();

				if( htmlLogEnabled )
				{
					// The text is inserted as raw HTML, so callers have to encode any untrusted
					// parts, as the Log methods do.
					string formattedText = "<tr><td><i>" + DateTime.Now.ToString() + "</i></td><td>" + text + "</td></tr>";

					OpenHtmlLog( serverNumber );

					if( writer != null )
					{
						writer.WriteLine( formattedText );
						writer.Flush();
					}
    
					CloseLog();
				}
			}
			finally
			{
				logMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Log an event to the server log.
		/// </summary>
		public void Log( int serverNumber, string text )
		{
			WriteTextLog( serverNumber, text );
			// The same text goes to both outputs; only the HTML copy is encoded.
			WriteHtmlLog( serverNumber, WebUtility.HtmlEncode( text ) );
		}

		/// <summary>
		/// Log an event to the server log.
		/// </summary>
		public void LogComponent( ClientConnection2 sharedClient, string text )
		{
			WriteTextLog( sharedClient.GetServerId(), "<"+sharedClient.GetDisplayName()+"> " + text );
			// The name is encoded together with its angle brackets, so they show literally inside
			// the bold tag.
			WriteHtmlLog( sharedClient.GetServerId(), "<b>" + WebUtility.HtmlEncode( "<"+sharedClient.GetDisplayName()+">" ) + "</b> " + WebUtility.HtmlEncode( text ) );
		}

		/// <summary>
		/// Log an event to the server log.
		/// </summary>
		public void LogHif( ClientConnection client, string text )
		{
			WriteTextLog( 0, "HIF:<"+client.GetUserName()+"> " + text );
			WriteHtmlLog( 0, "<b>" + WebUtility.HtmlEncode( "HIF:<"+client.GetUserName()+">" ) + "</b> " + WebUtility.HtmlEncode( text ) );
		}

		/// <summary>
		/// Log an exception to the server log.
		/// </summary>
		public void LogException( int serverNumber, string text )
		{
			WriteTextLog( serverNumber, "Exception: " + text );
			WriteHtmlLog( serverNumber, "<font color='#ff0000'>Exception: " + WebUtility.HtmlEncode( text ) + "</font>" );
		}

		/// <summary>
		/// Log an exception to the server log.
		/// </summary>
		public void LogComponentException( ClientConnection2 sharedClient, string text )
		{
			WriteTextLog( sharedClient.GetServerId(), "<"+sharedClient.GetDisplayName()+"> Exception: " + text );
			WriteHtmlLog( sharedClient.GetServerId(), "<font color='#ff0000'><b>" + WebUtility.HtmlEncode( "<"+sharedClient.GetDisplayName()+">" ) + "</b> Exception: " + WebUtility.HtmlEncode( text ) + "</font>" );
		}

		/// <summary>
		/// Log an exception to the server log.
		/// </summary>
		public void LogHifException( ClientConnection client, string text )
		{
			WriteTextLog( 0, "HIF:<"+client.GetUserName()+"> Exception: " + text );
			WriteHtmlLog( 0, "HIF:<b>" + WebUtility.HtmlEncode( "<"+client.GetUserName()+">" ) + "</b> " + "<font color='#ff0000'>Exception: " + WebUtility.HtmlEncode( text ) + "</font>" );
		}

		/// <summary>
		/// Log an event to the server log as a debug event.
		/// </summary>
		public void LogDebug( int serverNumber, string text )
		{
			// Debug entries are dropped entirely when debug mode is off; they do not reach the
			// console either.
			if( debugEnabled )
			{
                WriteTextLog(serverNumber, "DEBUG: " + text);
                WriteHtmlLog(serverNumber, "<font color='#808080'>DEBUG: " + WebUtility.HtmlEncode(text) + "</font>");
			}
		}

		/// <summary>
		/// Log an event to the server log as a debug event.
		/// </summary>
		public void LogComponentDebug( ClientConnection2 sharedClient, string text )
		{
			if( debugEnabled )
			{
                WriteTextLog(sharedClient.GetServerId(), "DEBUG: <" + sharedClient.GetDisplayName() + "> " + text);
                WriteHtmlLog(sharedClient.GetServerId(), "<font color='#808080'>DEBUG: <b>" + WebUtility.HtmlEncode("<" + sharedClient.GetDisplayName() + ">") + "</b> " + WebUtility.HtmlEncode(text) + "</font>");
			}
		}

		/// <summary>
		/// Log an event to the server log as a debug event.
		/// </summary>
		public void LogHifDebug( ClientConnection client, string text )
		{
			if( debugEnabled )
			{
                WriteTextLog(0, "HIF DEBUG: <" + client.GetUserName() + "> " + text);
                WriteHtmlLog(0, "<font color='#808080'>HIF DEBUG: <b>" + WebUtility.HtmlEncode("<" + client.GetUserName() + ">") + "</b> " + WebUtility.HtmlEncode(text) + "</font>");
			}
		}

		/// <summary>
		/// Log an exception to the server log as debug event.
		/// </summary>
		public void LogDebugException( int serverNumber, string text )
		{
			if( debugEnabled )
			{
                WriteTextLog(serverNumber, "DEBUG: Exception: " + text);
                WriteHtmlLog(serverNumber, "<font color='#ff8080'>DEBUG: Exception: " + WebUtility.HtmlEncode(text) + "</font>");
			}
		}

		/// <summary>
		/// Log an exception to the server log as debug event.
		/// </summary>
		public void LogComponentDebugException( ClientConnection2 sharedClient, string text )
		{
			if( debugEnabled )
			{
                WriteTextLog(sharedClient.GetServerId(), "DEBUG: <" + sharedClient.GetDisplayName() + "> Exception: " + text);
                WriteHtmlLog(sharedClient.GetServerId(), "<font color='#ff8080'>DEBUG: <b>" + WebUtility.HtmlEncode("<" + sharedClient.GetDisplayName() + ">") + "</b> " + "Exception: " + WebUtility.HtmlEncode(text) + "</font>");
			}
		}

		/// <summary>
		/// Log an exception to the server log as debug event.
		/// </summary>
		public void LogHifDebugException( ClientConnection client, string text )
		{
			if( debugEnabled )
			{
                WriteTextLog(0, "HIF DEBUG: <" + client.GetUserName() + "> Exception: " + text);
                WriteHtmlLog(0, "<font color='#ff8080'>HIF DEBUG: <b>" + WebUtility.HtmlEncode("<" + client.GetUserName() + ">") + "</b> " + "Exception: " + WebUtility.HtmlEncode(text) + "</font>");
			}
		}

		public void wq( int serverNumber, string text ) { Log( serverNumber, text ); }
		public void wr( ClientConnection2 sharedClient, string text ) { LogComponent( sharedClient, text ); }
		public void wr( ClientConnection client, string text ) { LogHif( client, text ); }
		public void ws( int serverNumber, string text ) { LogException( serverNumber, text ); }
		public void ww( int serverNumber, string text ) { LogException( serverNumber, text ); }
		public void wt( ClientConnection2 sharedClient, string text ) { LogComponentException( sharedClient, text ); }
		public void wt( ClientConnection client, string text ) { LogHifException( client, text ); }
		public void a( int serverNumber, string text ) { LogDebug( serverNumber, text ); }
		public void wu( ClientConnection2 sharedClient, string text ) { LogComponentDebug( sharedClient, text ); }
		public void A( int serverNumber, string text ) { LogDebugException( serverNumber, text ); }
		public void wv( ClientConnection2 sharedClient, string text ) { LogComponentDebugException( sharedClient, text ); }
	}
}
