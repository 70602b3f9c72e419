/*
 * Stores log entries in insertion order and reads single fields back by zero-based index; an index
 * outside the list throws ArgumentOutOfRangeException from List indexing, and no locking is done.
 */
using System;
using System.Collections.Generic;

namespace ServerCore
{
	public sealed class ConnectionLog
	{
		public class LogEntry
		{
			public string Text;

			public int Number;

			public bool Flag;

			public DateTime Timestamp;

			public LogEntry()
			{
			}
		}

		private List<LogEntry> entries = new List<LogEntry>();

		public void Add(LogEntry entry)
		{
			entries.Add(entry);
		}

		public string GetText(int index)
		{
			return entries[index].Text;
		}

		public int GetNumber(int index)
		{
			return entries[index].Number;
		}

		public bool GetFlag(int index)
		{
			return entries[index].Flag;
		}

		public DateTime GetTimestamp(int index)
		{
			return entries[index].Timestamp;
		}
	}
}
