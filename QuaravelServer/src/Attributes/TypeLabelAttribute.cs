/*
 * Attribute for enums, interfaces, classes, delegates and structs holding one constructor-given
 * label, read through Label; allowed once per type.
 */
using System;
using System.Runtime.CompilerServices;

namespace Attributes
{
	[AttributeUsage(AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Struct)]
	public class TypeLabelAttribute : Attribute
	{
		private string label;

		public string Label
		{
			get
			{
				return label;
			}
		}

		public TypeLabelAttribute(string label)
		{
			this.label = label;
		}
	}
}
