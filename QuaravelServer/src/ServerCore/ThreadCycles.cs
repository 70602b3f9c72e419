/*
 * Counts loop passes per thread: each thread calls RecordCycle once per pass, which bumps its
 * counter and timestamp under a shared lock. WriteReport writes every live thread's label, count
 * and last time to threadreport.txt in the application base directory, and drops entries for
 * threads that have ended.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using Quaravel.Server.Library;

namespace ServerCore
{
  public class ThreadCycles
  {
    /// <summary>
    /// Keyed by the Thread object, and every access goes through lock(records) because many threads
    /// record at once.
    /// </summary>
    static Dictionary<Thread, CycleRecord> records = new Dictionary<Thread, CycleRecord>();
    public class CycleRecord
    {
      public long Count = 0;
      public DateTime LastTime = DateTime.Now;
      public string Label = "<unknown>";
      public CycleRecord(string label)
      {
        Label = label;
      }
    }
    
    public static void RecordCycle()
    {
      RecordCycle(null);
    }
    
    public static void RecordCycle(string label)
    {
      try
      {
        string name = "<unknown>";
        // The explicit label wins over the thread name, which wins over the placeholder, and the
        // chosen name replaces the stored label on every call.
        if (label != null) name = label;
        else if (Thread.CurrentThread.Name != null)
          name = Thread.CurrentThread.Name;

        CycleRecord record;
        lock (records)
        {
          if (records.ContainsKey(Thread.CurrentThread))
          {
            record = records[Thread.CurrentThread];
            // Wraps back to 0 instead of overflowing once the count reaches long.MaxValue.
            if (record.Count != long.MaxValue)
              record.Count++;
            else
              record.Count = 0;
            record.LastTime = DateTime.Now;
            record.Label = name;
          }
          else
          {
            // A thread's first call only creates its record with Count 0, so after n calls Count
            // is n-1.
            records.Add(Thread.CurrentThread, new CycleRecord(name));
          }
        }
      }
      catch
      {
        SvServer.LogException(null);
      }
    }
    
    public static void WriteReport()
    {
      StreamWriter writer = null;
      try
      {
        string basePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        writer = new StreamWriter(basePath + "/threadreport.txt");
        
        lock (records)
        {
          List<Thread> deadThreads = new List<Thread>();

          writer.WriteLine();
          writer.WriteLine("THREADCYCLES ############################################################");
          writer.WriteLine();

          foreach (KeyValuePair<Thread, CycleRecord> k in records)
          {
            try
            {
              CycleRecord tr = k.Value;
              Thread key = k.Key;
              // Ended threads are collected here and removed after the loop, since removing from
              // the dictionary while enumerating it would throw.
              if (!key.IsAlive)
              {
                deadThreads.Add(key);
                continue;
              }

              // Fixed-width columns: the label is padded to 64 characters and the count to 16.
              writer.Write(tr.Label.PadRight(64, ' '));
              writer.Write(tr.Count.ToString().PadRight(16, ' '));
              writer.Write(tr.LastTime.ToString());
              writer.WriteLine();
            }
            catch
            {
              SvServer.LogException(null);
            }
          }
          
          foreach (Thread deadThread in deadThreads)
          {
            records.Remove(deadThread);
          }
        }
      }
      catch
      {
        SvServer.LogException(null);
      }
      finally
      {
        if (writer != null)
        {
          writer.Close();
        }
      }
    }
  }
}
