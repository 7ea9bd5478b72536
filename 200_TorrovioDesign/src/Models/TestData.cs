/*
 * Adds creation and last-use times to BaseTestData.
 */
using System;

namespace Torrovio.Design.Models
{
    public class TestData : BaseTestData
    {
        public DateTime CreateTime { get; set; }

        public DateTime LastUsedTime { get; set; }
    }
}
