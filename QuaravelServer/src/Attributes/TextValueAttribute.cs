/*
 * Attribute holding one constructor-given string, read through Text; default usage applies.
 */
using System;

namespace Attributes
{
	public class TextValueAttribute : Attribute
	{
		private string text;

		public string Text
		{
			get
			{
				return text;
			}
		}

		public TextValueAttribute(string text)
		{
			this.text = text;
		}
	}
}
