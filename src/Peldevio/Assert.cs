/*
 * Assert.Check throws AssertionError when its condition is false, so a broken invariant stops
 * execution at once.
 */
using System;

namespace Peldevio
{
    public class AssertionError : Exception
    {
        public AssertionError() : base("Assertion failed")
        {
        }
    }

    public static class Assert
    {
        public static void Check(bool aCondition)
        {
            if (!aCondition)
            {
                throw new AssertionError();
            }
        }
    }
}
