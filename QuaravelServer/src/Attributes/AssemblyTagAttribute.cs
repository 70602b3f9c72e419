/*
 * Assembly-level attribute holding one tag string, read through Tag; an assembly may carry
 * several.
 */
using System;

namespace Attributes
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class AssemblyTagAttribute : Attribute
	{
		private string tag = string.Empty;

		public string Tag
		{
			get
			{
				return tag;
			}
		}

		public AssemblyTagAttribute(string tag)
		{
			this.tag = tag;
		}
	}
}
