/*
 * Checks SetConfig against the shipped settings file: a written value reads back, the stored
 * numeric and boolean keys parse, and a key with no value yields a default chosen by the flag
 * argument.
 */
using SolteTra.LogicUnit;
using Xunit;

namespace SolteTra.Tests
{
    public class SetConfigTests
    {
        [Fact]
        public void SetConfigValueReadsBackThroughShippedFile()
        {
            Rig.Start();
            string light = SetConfig.GetConfig("Light", 2);
            SetConfig.setConfig("Light", "70");
            Assert.Equal("70", SetConfig.GetConfig("Light", 2));
            // Restores the shipped value so later tests read what the file holds.
            SetConfig.setConfig("Light", light);
            // ucDeviceControl parses each one.
            foreach (string key in new[] { "Light", "Volume", "Sensitive" })
                Assert.InRange(int.Parse(SetConfig.GetConfig(key, 0)), 0, 100);
            // bool.Parse throws on anything but true or false, so a bad stored value fails the
            // test.
            foreach (string key in new[] { "isStart", "isSleep" })
                bool.Parse(SetConfig.GetConfig(key, 0));
        }

        [Fact]
        public void KeyWithoutValueGivesDefaultByFlag()
        {
            Rig.Start();
            Assert.Equal("false", SetConfig.GetConfig("noSuchKey", 1));
            Assert.Equal("0", SetConfig.GetConfig("noSuchKey", 2));
            Assert.Equal("", SetConfig.GetConfig("noSuchKey", 3));
        }
    }
}
