/*
 * Validators that turn a raw setting value (null, a string or an already typed object) into a
 * ParseResult. Each property getter builds a new delegate on every call. The delegates hold no
 * state of their own apart from the two compiled regexes, which both address parsers share. For
 * the two nullable address parsers, an empty or whitespace-only string means no value, while the
 * bool and ushort parsers reject null outright.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace DorroZa.Common.GeneralSettings
{
    public static class CommonParsers
    {
        /// <summary>
        /// Requires exactly four dot-separated groups of digits. This refuses short forms such as
        /// "10.1" or "167772161", which IPAddress.TryParse would also accept, before TryParse
        /// checks the numbers themselves.
        /// </summary>
        static readonly Regex s_rxIpAddress = new Regex(@"^([0-9]+){1,3}\.([0-9]+){1,3}\.([0-9]+){1,3}\.([0-9]+){1,3}$",
                RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Matches one or more non-empty parts joined by single dots. "host" and "a.b.c" match,
        /// while ".a", "a." and "a..b" do not; any other characters inside a part are allowed.
        /// </summary>
        static readonly Regex s_rxDnsName = new Regex(@"^([^\.]+)(\.[^\.]+)*$",
                RegexOptions.Compiled | RegexOptions.Singleline);

        public static Func<object, ParseResult> NullableAddressParser
        {
            get
            {
                // On success the result is always text or null: a valid IPv4 string or a name
                // comes back trimmed, and an IPAddress object is turned into its string form.
                return o =>
                {
                    if (o == null)
                    {
                        return ParseResult.Ok(null);
                    }
                    if (o is string)
                    {
                        var address = ((string)o).Trim();
                        if (address == "")
                        {
                            return ParseResult.Ok(null);
                        }
                        IPAddress tmp;
                        if (s_rxIpAddress.Match(address).Success && IPAddress.TryParse(address, out tmp))
                        {
                            return ParseResult.Ok(address);
                        }
                        // Text that failed the IP check also reaches this test, so a four-group
                        // numeric string that TryParse refuses still passes here as a name,
                        // because each of its parts is non-empty.
                        if (s_rxDnsName.Match(address).Success)
                        {
                            return ParseResult.Ok(address);
                        }
                        return ParseResult.Fail("Invalid value: Expected an empty value, valid DNS name, or IP address");
                    }
                    if (o is IPAddress)
                    {
                        return ParseResult.Ok(o.ToString());
                    }
                    return ParseResult.Fail("Invalid value: Expected an empty value, valid DNS name, or IP address");
                };
            }
        }

        public static Func<object, ParseResult> NullableIpAddressParser
        {
            get
            {
                return o =>
                {
                    if (o == null)
                    {
                        return ParseResult.Ok(null);
                    }
                    if (o is string)
                    {
                        var address = ((string) o).Trim();
                        if (address == "")
                        {
                            return ParseResult.Ok(null);
                        }
                        IPAddress parsed;
                        if (s_rxIpAddress.Match(address).Success && IPAddress.TryParse(address, out parsed))
                        {
                            return ParseResult.Ok(parsed);
                        }
                        return ParseResult.Fail("Invalid value: Expected an empty value, or IP address");
                    }
                    if (o is IPAddress)
                    {
                        return ParseResult.Ok(o);
                    }
                    return ParseResult.Fail("Invalid value: Expected an empty value, or IP address");
                };
            }
        }

        public static Func<object, ParseResult> BoolParser
        {
            get
            {
                return o =>
                {
                    if (o == null)
                    {
                        return ParseResult.Fail("Invalid value: Expected a boolean value.");
                    }
                    if (o is string)
                    {
                        // The comparison ignores case but not surrounding spaces, so "TRUE" gives
                        // true and " true" fails.
                        if (string.Equals(((string)o), "true", StringComparison.OrdinalIgnoreCase))
                        {
                            return ParseResult.Ok(true);
                        }
                        if (string.Equals(((string)o), "false", StringComparison.OrdinalIgnoreCase))
                        {
                            return ParseResult.Ok(false);
                        }
                        return ParseResult.Fail("Invalid value: Expected a boolean value");
                    }
                    if (o is bool)
                    {
                        return ParseResult.Ok((bool)o);
                    }
                    return ParseResult.Fail("Invalid value: Expected a boolean value");
                };
            }
        }

        public static Func<object, ParseResult> UshortParser
        {
            get
            {
                // Only a string or a boxed ushort is accepted, so a boxed int such as 5 fails even
                // though it is in range. ushort.TryParse refuses text outside 0 to 65535, such as
                // "65536" or "-1".
                return o =>
                {
                    if (o == null)
                        return ParseResult.Fail("Invalid value: Expected an unsigned integer between 0 and 65535.");
                    if (o is string)
                    {
                        ushort parsed;

                        if (!ushort.TryParse((string)o, out parsed))
                            return ParseResult.Fail("Invalid value: Expected an unsigned integer between 0 and 65535");

                        return ParseResult.Ok(parsed);
                    }
                    if (o is ushort)
                        return ParseResult.Ok((ushort)o);

                    return ParseResult.Fail("Invalid value: Expected an unsigned integer between 0 and 65535");
                };
            }
        }

    }
}
