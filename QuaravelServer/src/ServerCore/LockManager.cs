using System;

using System.IO;
using System.Threading;
using System.Collections.Generic;

using System.Diagnostics;

using Quaravel.Server.Library;

namespace ServerCore
{
	/// <summary>
	/// Provides locking mechanims used for the server.
	/// </summary>
	public sealed class LockManager
	{
		/// <summary>
		/// Keyed by GetHashCode, not by object identity. Two different objects with equal hash
		/// codes share one entry and therefore one mutex.
		/// </summary>
		private static Dictionary<int, LockManager.LockEntry> locks = new Dictionary<int, LockManager.LockEntry>();
		/// <summary>
		/// Cleared every report cycle, so entries live for at most about five seconds.
		/// </summary>
		private static List<int> uiReport = new List<int>();

		private static Thread reportThread;			//thread for report
		/// <summary>
		/// Read by the report thread between cycles. Setting it takes effect only after the current
		/// sleep, up to five seconds.
		/// </summary>
		private static bool stopReporting = false;		//thread killer
		/// <summary>
		/// Also read by WaitForLock. When false, lock attempts are not recorded and the report is
		/// skipped.
		/// </summary>
		private static bool reportingEnabled = true;		//report output?

		/// <summary>
		/// Specifies whether mutex locking requests should be reported to a file.
		/// </summary>
		public static void SetReporting( bool e )
		{
			reportingEnabled = e;
		}

		/// <summary>
		/// Initializes LockManager for server use.
		/// </summary>
		public static void StartReporting()
		{
			// Create our background file reporter always.  If file reporting
			// is off, this just takes a little CPU time and disk space.
			stopReporting = false;
			// Each call starts a new thread. Calling it again without StopReporting leaves two
			// loops writing the same report file.
			reportThread = new Thread( new ThreadStart( ReportLoop ) );
			reportThread.Name = "LockManager Report";
			reportThread.Start();
		}

		/// <summary>
		/// Halt all LockManager threads.
		/// </summary>
		public static void StopReporting()
		{
			stopReporting = true;
		}

		private static void ReportLoop()
		{
			// Every five seconds the report file is rewritten from scratch, so it always shows a
			// current snapshot and not a history.
			while( !stopReporting )
			{
				if( reportingEnabled )
				{
					//file report
					lock( locks )
					{
						StreamWriter sw =  null;
						try
						{
							//get path to directory that application is in
							string appDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
							// This StreamWriter constructor overwrites the file and does not
							// append.
							sw = new StreamWriter( appDir + "/lockreport.txt" );

							foreach( KeyValuePair<int, LockManager.LockEntry> lockSearch in locks )                        
							{
								//looping through every lock object
								LockManager.LockEntry lockInfo = lockSearch.Value;

								//find lock id
								int lockId = lockSearch.Key;

								//write the name of the lock
								sw.WriteLine( lockInfo.Name );

								//write lock id
								sw.Write( lockId.ToString().PadRight( 16, ' ' ) );

								// Three states: never acquired, free but previously held, or held
								// now.
								if( lockInfo.CurrentLock == null && lockInfo.LastLock == null )
								{
									//if completely free - write that there is no owner
									sw.WriteLine( "Not locked!" );
								}
								else if( lockInfo.CurrentLock == null )
								{
									//write previous owner information (last thread to get a lock for this)
									LockManager.LockAttempt previousOwner = lockInfo.LastLock;
									// Columns are padded to 32, 32 and 16 characters so rows line
									// up. Longer values push the later columns out of line.
									string fileAndLine = ( previousOwner.FileName + ":" + previousOwner.LineNumber ).PadRight( 32, ' ' );
									string threadName = previousOwner.ThreadName.PadRight( 32, ' ' );
									string ticks = previousOwner.Timestamp.ToLongTimeString().PadRight( 16, ' ' );

									sw.WriteLine( "Last lock: " + fileAndLine+threadName+ticks );
								}
								else
								{
									//write owner information (current thread to get a lock)
									LockManager.LockAttempt owner = lockInfo.CurrentLock;
									string fileAndLine = ( owner.FileName + ":" + owner.LineNumber ).PadRight( 32, ' ' );
									string threadName = owner.ThreadName.PadRight( 32, ' ' );
									string ticks = owner.Timestamp.ToLongTimeString().PadRight( 16, ' ' );

									sw.WriteLine( "Locked by: " + fileAndLine+threadName+ticks );
								}

								//write who is trying to access this lock (how many threads are waiting)
								foreach( LockManager.LockAttempt tryer in lockInfo.Waiters )
								{
									string fileAndLine = ( tryer.FileName + ":" + tryer.LineNumber ).PadRight( 32, ' ' );
									string threadName = tryer.ThreadName.PadRight( 32, ' ' );
									string ticks = tryer.Timestamp.ToLongTimeString().PadRight( 16, ' ' );

									sw.WriteLine( "\tTrying: " + fileAndLine+threadName+ticks );
								}
							}
						}
						catch( Exception e )
						{
							//can't help it if we get an exception here
							SvServer.LogException( e );
						}
						finally
						{
							if( sw != null )
								sw.Close();
						}
					}
				}

				//record thread cycles and write their report
				ThreadCycles.RecordCycle();
				ThreadCycles.WriteReport();

				//clear UI report
				lock( uiReport )
				{
					uiReport.Clear();
				}

				// The interval sets both how fresh the report is and how long StopReporting can
				// take to be noticed.
				Thread.Sleep( 5000 );
			}
		}

		/// <summary>
		/// Retrieve lock information.
		/// </summary>
		public static LockManager.LockEntry GetLockEntry( object o )
		{
			// The hash is taken outside the lock. An object whose hash code changes later maps to
			// a different entry.
			int hashCode = o.GetHashCode();

			lock( locks )
			{
				if( locks.ContainsKey( hashCode ) )
				{
					return locks[hashCode];
				}

				// This is the first time we have locked with a specific
				// hash...
				LockManager.LockEntry ld =  new LockManager.LockEntry();
				// The name comes from the first object seen with this hash. Later objects with the
				// same hash keep that name.
				ld.Name = o.ToString();
				ld.Hash = hashCode;
				locks.Add( hashCode, ld );
				return ld;
			}
		}

		/// <summary>
		/// Delete lock information.
		/// </summary>
		public static void RemoveLockEntry( LockManager.LockEntry ld )
		{
			if( ld == null )
				return;

			lock( locks )
			{
				// The ContainsKey guard makes removing an already removed entry do nothing.
				if( locks.ContainsKey( ld.Hash ) )
				{
					locks.Remove( ld.Hash );
				}
			}
		}

		/// <summary>
		/// Acquire a mutex lock.  LockManager provides very detailed lock information for
		/// debugging purposes.  Use instead of Monitor.Enter and SyncLock statements.
		/// </summary>
		public static void WaitForLock( LockManager.LockEntry ld )
		{
			// Exceptions are logged and swallowed, so the caller continues as if it held the lock
			// even when the wait failed.
			try
			{
                if (reportingEnabled)
                {
                    // Frame 1 is the caller of WaitForLock. File name and line number are
                    // available only when debug symbols are present; otherwise they are null and
                    // 0.
                    StackFrame sf = new StackFrame(1, true);

                    // Record the TryIdentify, and add it to the queue for the lock
                    // stack...
                    LockManager.LockAttempt ti = new LockManager.LockAttempt();
                    ti.FileName = Path.GetFileName(sf.GetFileName());
                    ti.LineNumber = sf.GetFileLineNumber();
                    ti.ThreadName = Thread.CurrentThread.Name;
                    if (ti.ThreadName == null)
                        ti.ThreadName = "<no name>";                
    
                    // The waiter is recorded before blocking, so a thread stuck on the mutex shows
                    // up as "Trying" in the report.
                    ld.AddWaiter(ti);

                    // Try and acquire a lock...
                    ld.LockMutex.WaitOne();

                    // Moves the attempt from the waiters to the holder, under the same lock
                    // AddWaiter uses.
                    ld.AcquireLock(ti);
				}
                else
                    ld.LockMutex.WaitOne();
			}
			catch( Exception e )
			{
				SvServer.LogException( e );

				//file report this crashing occured because we are REALLY going to crash next thing...
				//otherwise strange race conditions occur which will be tough to figure out
				try
				{
					//get path to directory that application is in
					string appDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
					// Written to a fixed file name, so only the latest failure is kept.
					File.WriteAllText( appDir + "/lockmanager_ex_start.txt", e.Message );
				}
				catch
				{
					SvServer.LogException( null );
				}
			}			
		}

		/// <summary>
		/// Signal that a thread is done acquiring a lock.  Use instead of Monitor.Exit.
		/// </summary>
		public static void ReleaseLock( LockManager.LockEntry ld )
		{
			try
			{
				// The holder fields are cleared before the mutex is released. Doing it afterwards
				// could wipe the next holder's record.
				ld.LastLock = ld.CurrentLock;
				ld.CurrentLock = null;

				// A Mutex must be released by the thread that acquired it. A call from any other
				// thread throws, and that is caught below.
				ld.LockMutex.ReleaseMutex();
			}
			catch( Exception e )
			{
				SvServer.LogException( e );

				//file report this crashing occured because we are REALLY going to crash next thing...
				//otherwise strange race conditions occur which will be tough to figure out
				try
				{
					//get path to directory that application is in
					string appDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
					File.WriteAllText( appDir + "/lockmanager_ex_end.txt", e.Message );
				}
				catch
				{
                    SvServer.LogException( null );
				}
			}
		}


		/// <summary>
		/// Records a thread's attempt to acquire a lock and where it was made.
		/// </summary>
		public class LockAttempt
		{
			/// <summary>
			/// Set when the attempt is created, which is the time of the wait and not of the
			/// acquire.
			/// </summary>
			public DateTime Timestamp = DateTime.Now;
			public string FileName = "";
			public int LineNumber;
			public string ThreadName = "";
		}

		/// <summary>
		/// Per-lock state and its mutex. One instance exists per distinct hash code in the locks
		/// dictionary.
		/// </summary>
		public class LockEntry
		{
			/// <summary>
			/// Lock descriptive name.
			/// </summary>
			public string Name = "";

			/// <summary>
			/// Unique lock ID.
			/// </summary>
			public int Hash = 0;

			/// <summary>
			/// The lock holders identify...
			/// </summary>
			public LockAttempt CurrentLock = null;

			/// <summary>
			/// The previous lock holders identify.  Helps to figure out possible conflicts
			/// in code since 2 or more threads try to access the same lock.
			/// </summary>
			public LockAttempt LastLock = null;

			/// <summary>
			/// List of lock attempters.  We may have a lock and still be waiting for a second
			/// lock.  Used to determine deadlock situation.
			/// </summary>
			public List<LockAttempt> Waiters = new List<LockManager.LockAttempt>();

			/// <summary>
			/// The lock.
			/// </summary>
			public Mutex LockMutex = new Mutex();

			public void AddWaiter( LockManager.LockAttempt attempt )
			{
				// Waiters is shared between the threads trying this lock, so changes to it are
				// serialized.
				lock( Waiters )
				{
					Waiters.Add( attempt );
				}
			}

			public void AcquireLock( LockManager.LockAttempt attempt )
			{
				lock( Waiters )
				{
					Waiters.Remove( attempt );
					CurrentLock = attempt;
				}
			}
		}
	}
}
