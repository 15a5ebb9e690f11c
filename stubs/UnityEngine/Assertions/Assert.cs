// Stand-in for the Unity engine: UnityEngine.Assertions, real checks that throw AssertionException.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
	/// <summary>
	/// These checks always run; Unity's carry a Conditional attribute and vanish without
	/// UNITY_ASSERTIONS.
	/// </summary>
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
	}

	public static class Assert
	{
		public static void IsTrue(bool condition, string message = null)
		{
			if (!condition)
				throw new AssertionException("Value was False", message);
		}

		public static void AreEqual<T>(T expected, T actual, string message = null)
		{
			if (!EqualityComparer<T>.Default.Equals(expected, actual))
				throw new AssertionException(string.Format("Values are not equal.\nExpected: {0} == {1}", actual, expected), message);
		}
	}
}
