/*
 * Data-free marker attribute, allowed once on a method or constructor.
 */
using System;

namespace Attributes
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public class MethodMarkerOneAttribute : Attribute
	{
		public MethodMarkerOneAttribute()
		{
		}
	}
}
