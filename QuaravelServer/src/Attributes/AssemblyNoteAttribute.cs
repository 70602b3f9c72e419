/*
 * Assembly-level attribute holding one note string, read through Note; an assembly may carry
 * several.
 */
using System;

namespace Attributes
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class AssemblyNoteAttribute : Attribute
	{
		private string note = string.Empty;

		public string Note
		{
			get
			{
				return note;
			}
		}

		public AssemblyNoteAttribute(string note)
		{
			this.note = note;
		}
	}
}
