/*
 * Event data naming a test case whose run was skipped, with an optional reason; a null test case
 * throws on construction.
 */
using System;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    public class TestCaseRunSkippedEventArgs : EventArgs
    {
        public TestCase TestCase { get; }

        public String SkipReason { get; }

        public TestCaseRunSkippedEventArgs(TestCase testCase, String skipReason)
        {
            this.TestCase = testCase ?? throw new ArgumentNullException(nameof(testCase));
            this.SkipReason = skipReason;
        }
    }
}
