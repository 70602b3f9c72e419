/*
 * Runs a work routine on its own named thread, calling either the constructor's delegate or the
 * subclass's run override over and over until a stop is requested. The join-request flag is the
 * signal between the controlling thread and the worker: stop sets it, the loop in thread_start
 * checks it before each call, and start clears it. An exception from one call is written to
 * standard error and the loop goes on, so a failing routine is called again rather than ending the
 * thread.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Quaravel.Tools
{
    public abstract class ThreadedObject
    {
        private Thread m_Thread = null;

        [DllImport("kernel32", EntryPoint = "SetThreadPriority")]
        public static extern void SetThreadPriority(IntPtr hThread, int nPriority);
        [DllImport("kernel32", EntryPoint = "GetThreadPriority")]
        public static extern int GetThreadPriority(IntPtr hThread);
        [DllImport("kernel32", EntryPoint = "GetCurrentThread")]
        public static extern IntPtr GetCurrentThread();

        /// <summary>
        /// Called repeatedly, so each call should do one bounded piece of work and return; it can
        /// check joinRequest to return early.
        /// </summary>
        public abstract void run();

        public delegate void thread_func();

        private bool m_blnJoinRequest = false;
        private thread_func m_ThreadFunc = null;
        private string m_strThreadname = "";

        public ThreadedObject(string threadname)
        {
            m_strThreadname = threadname;
        }

        public ThreadedObject(thread_func threadfunc, string threadname)
        {
            m_ThreadFunc = threadfunc;
            m_strThreadname = threadname;
        }

        public string getThreadName()
        {
            return m_strThreadname;
        }

        public void setPriority(ThreadPriority p)
        {
            // Does nothing until start has created the thread.
            if (m_Thread == null) return;
            m_Thread.Priority = p;
        }

        public bool joinRequest()
        {
            return m_blnJoinRequest;
        }

        public void start()
        {
            // If a previous stop was requested and the old thread is still finishing, waits for it
            // so the old and new workers do not overlap; the current-thread check keeps a thread
            // from joining itself.
            if (m_blnJoinRequest && m_Thread != null && m_Thread.IsAlive && m_Thread != Thread.CurrentThread)
                m_Thread.Join();
            m_blnJoinRequest = false;
            m_Thread = new Thread(new ThreadStart(thread_start));
            m_Thread.Name = m_strThreadname;
            m_Thread.Start();
        }

        public void stop()
        {
            stop(true);
        }

        public void stopAndWait()
        {
            m_blnJoinRequest = true;
            // The flag is set first so the worker leaves its loop, then this blocks until the
            // worker has exited.
            if (m_Thread == null) return;
            m_Thread.Join();
            m_Thread = null;
        }

        public void stop(bool wait)
        {
            // Only raises the flag and returns; the worker ends after its current call finishes.
            m_blnJoinRequest = true;
        }

        public void kill()
        {
            if (m_Thread == null) return;
            m_Thread.Abort();
            m_Thread = null;
        }

        public bool isRunning()
        {
            if (m_Thread == null) return false;
            return m_Thread.IsAlive;
        }

        public void thread_start()
        {
            while (!m_blnJoinRequest)
            {
                try
                {
                    if (m_ThreadFunc != null)
                        m_ThreadFunc();
                    else
                        run();
                }
                catch (Exception ex)
                {
                    try
                    {
                        string str = "";
                        str += DateTime.Now.ToString() + " ---------------------------------------\r\n";
                        str += "Thread: " + m_strThreadname + "\r\n";
                        str += ex.Message + "\r\n";
                        str += ex.StackTrace.ToString() + "\r\n";
                        Console.Error.Write(str);
                    }
                    catch { }
                }
            }
        }

        public static void setTimeCritical()
        {
            // On Windows the native calls raise the calling thread's priority; elsewhere the
            // managed Highest priority is used.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                IntPtr hThread = GetCurrentThread();

                int p1 = GetThreadPriority(hThread);
                SetThreadPriority(hThread, 15);
                int p2 = GetThreadPriority(hThread);
            }
            else
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
            }
        }
    }
}
