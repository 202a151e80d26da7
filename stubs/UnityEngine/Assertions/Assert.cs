// Stand-in for the Unity engine: UnityEngine.Assertions (Assert.IsTrue / IsNotNull; a failed check throws AssertionException when raiseExceptions, else logs an error).
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = false;

        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message)
        {
            if (!condition) Fail("Value was False", message);
        }

        public static void IsNotNull(object value) => IsNotNull(value, null);
        public static void IsNotNull(object value, string message)
        {
            if (value == null || (value is Object o && o == null)) Fail("Value was Null", message);
        }

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException("Assertion failure. " + message, userMessage);
            // Logs with LogType.Error; Unity logs a failed assertion with LogType.Assert.
            Debug.LogError("Assertion failure. " + message + (userMessage == null ? "" : "\n" + userMessage));
        }
    }
}
