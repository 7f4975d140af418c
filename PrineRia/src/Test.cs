/*
 * A serializable class whose Ping always returns "Hello".
 */
using System;

namespace PrineRia
{
	[Serializable]
	public class Test
	{
		public string Ping()
		{
			return "Hello";
		}
	}
}
