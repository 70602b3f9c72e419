/*
 * Data-free marker attribute with default usage: any target, once each.
 */
using System;

namespace Attributes
{
	public class PlainMarkerOneAttribute : Attribute
	{
		public PlainMarkerOneAttribute()
		{
		}
	}
}
