// Stand-in for the Unity engine: UnityEngine.Assertions; a failed assertion throws AssertionException, as the engine does by default.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage)
        {
        }
    }

    /// <summary>
    /// In this stub every call is checked and can fail in any build, while Unity marks these
    /// methods Conditional on UNITY_ASSERTIONS, so its compiler drops the calls from builds without
    /// that symbol.
    /// </summary>
    public static class Assert
    {
        public static bool raiseExceptions = true;

        private static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogError("Assertion failed. " + message + (userMessage == null ? "" : " " + userMessage));
        }

        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition) Fail("Value was False", message);
        }

        public static void IsFalse(bool condition, string message = null)
        {
            if (condition) Fail("Value was True", message);
        }

        public static void IsNull<T>(T value, string message = null) where T : class
        {
            if (!(value is Object unityObject ? unityObject == null : value == null)) Fail("Value was not Null", message);
        }

        public static void IsNotNull<T>(T value, string message = null) where T : class
        {
            if (value is Object unityObject ? unityObject == null : value == null) Fail("Value was Null", message);
        }

        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, message);
        }

        public static void AreNotEqual<T>(T expected, T actual, string message = null)
        {
            if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal. Expected: " + expected + " != " + actual, message);
        }

        public static void AreApproximatelyEqual(float expected, float actual, float tolerance = 1E-05f, string message = null)
        {
            if (Math.Abs(actual - expected) > tolerance) Fail("Values are not close enough. Expected: " + expected + " == " + actual, message);
        }

        public static void AreNotApproximatelyEqual(float expected, float actual, float tolerance = 1E-05f, string message = null)
        {
            if (Math.Abs(actual - expected) <= tolerance) Fail("Values are close. Expected: " + expected + " != " + actual, message);
        }
    }
}

namespace UnityEngine.Assertions.Must
{
    public static class MustExtensions
    {
        public static void MustBeTrue(this bool value, string message = null) => Assert.IsTrue(value, message);
        public static void MustBeFalse(this bool value, string message = null) => Assert.IsFalse(value, message);
        public static void MustBeNull<T>(this T value, string message = null) where T : class => Assert.IsNull(value, message);
        public static void MustNotBeNull<T>(this T value, string message = null) where T : class => Assert.IsNotNull(value, message);
        public static void MustBeEqual<T>(this T actual, T expected, string message = null) => Assert.AreEqual(expected, actual, message);
        public static void MustNotBeEqual<T>(this T actual, T expected, string message = null) => Assert.AreNotEqual(expected, actual, message);
    }
}
