/*
 * Covers MacAddress parsing and formatting, the three validation entry points, LLDP chassis IDs
 * built from text or from a MacAddress, and matching on the vendor prefix.
 */
using System;
using DorroZa.Common;
using Xunit;

namespace DorroZa.Tests.Common
{
    public class MacAddressTests
    {
        /// <summary>
        /// Colon or dash separators, either letter case and surrounding spaces all parse to the
        /// same six bytes and format back as upper-case colon text.
        /// </summary>
        [Theory]
        [InlineData("00:07:7c:1a:2b:3c")]
        [InlineData("00-07-7C-1A-2B-3C")]
        [InlineData(" 00:07:7C:1A:2B:3C ")]
        public void ParsesAndFormatsAsUpperCaseColonText(string text)
        {
            var mac = new MacAddress(text);

            Assert.Equal("00:07:7C:1A:2B:3C", mac.ToString());
            Assert.Equal(new byte[] { 0x00, 0x07, 0x7C, 0x1A, 0x2B, 0x3C }, mac.RawBytes);
        }

        /// <summary>
        /// Each row breaks one rule: five or seven groups, a non-hex digit, a one-digit group, or
        /// empty text. IsValid, TryParse and the constructor must all agree, and TryParse leaves
        /// its out value null.
        /// </summary>
        [Theory]
        [InlineData("00:07:7C:1A:2B")]
        [InlineData("00:07:7C:1A:2B:3C:4D")]
        [InlineData("00:07:7C:1A:2B:3G")]
        [InlineData("0:07:7C:1A:2B:3C")]
        [InlineData("")]
        public void RejectsMalformedText(string text)
        {
            Assert.False(MacAddress.IsValid(text));
            Assert.False(MacAddress.TryParse(text, out var mac));
            Assert.Null(mac);
            Assert.Throws<FormatException>(() => new MacAddress(text));
        }

        [Fact]
        public void ChassisIdsFromTextAndBytesMatch()
        {
            var fromText = LldpChassisId.MacAddress("00:07:7c:1a:2b:3c");
            var fromBytes = LldpChassisId.MacAddress(new MacAddress(new byte[] { 0x00, 0x07, 0x7C, 0x1A, 0x2B, 0x3C }));

            // The chassis ID is the same value whether built from lower-case text or from raw
            // bytes, and its Value parses back to the original address.
            Assert.Equal(fromText, fromBytes);
            Assert.Equal(new MacAddress("00:07:7C:1A:2B:3C"), new MacAddress(fromText.Value));
        }

        [Fact]
        public void OuiAddressKeepsTheVendorPrefix()
        {
            var mac = new MacAddress("00:07:7C:1A:2B:3C");

            // OuiAddress keeps the first three bytes and zeroes the rest; the wildcard matches on
            // the same three-byte prefix, so a different third byte misses.
            Assert.Equal(new MacAddress("00:07:7C:00:00:00"), mac.OuiAddress);
            Assert.True(new MacAddressWildcard("00:07:7C:*").Includes(mac));
            Assert.False(new MacAddressWildcard("00:07:7D:*").Includes(mac));
        }
    }
}
