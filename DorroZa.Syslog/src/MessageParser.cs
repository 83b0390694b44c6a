/*
 * Parses a BSD-style syslog line into a Message. One regex splits the priority, the optional
 * timestamp and the optional hostname/app header from the text, and helper methods turn each
 * captured group into typed values. Parse returns null only when the line does not start with
 * "<digits>"; conversion failures in the helpers reach the caller as exceptions.
 */
using System;
using System.Text.RegularExpressions;

namespace DorroZa.Syslog
{
    public class MessageParser : IMessageParser
    {
        /// <summary>
        /// The priority is required and the "Mmm d hh:mm:ss" timestamp is optional; after them,
        /// either " host app: text" matches or all that is left becomes textonly, so a line without
        /// a full header still yields text.
        /// </summary>
        private static readonly Regex s_rxMessage = new Regex ("^<(?<pri>[0-9]+)>(?<ts>(?<month>[a-z]{3})\\s+(?<day>[0-9]+)\\s+(?<hour>[0-9]+)\\:(?<min>[0-9]+)\\:(?<sec>[0-9]+))?((\\s(?<hostname>[^\\s]+)\\s(?<app>[^\\s]+)\\:\\s*(?<text>.*))|(?<textonly>.*))", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Splits a value such as "sshd[123]" into the name "sshd" and pid 123.
        /// </summary>
        private static readonly Regex s_application = new Regex ("(?<name>[^\\[]+)\\[(?<pid>[0-9]+)\\]", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        public IMessage Parse (string logMessage)
        {
            var m = s_rxMessage.Match (logMessage);
            if (m.Success) {
                var msg = new Message (
                    facility: ParseFacility (m.Groups ["pri"].Value),
                    severity: ParseSeverity (m.Groups ["pri"].Value),
                    timestamp: m.Groups ["ts"].Success ? ParseTimestamp (m.Groups ["month"].Value, m.Groups ["day"].Value, m.Groups ["hour"].Value, m.Groups ["min"].Value, m.Groups ["sec"].Value) : null,
                    hostname: m.Groups ["hostname"].Success ? m.Groups ["hostname"].Value : null,
                    application: m.Groups ["app"].Success ? ParseApplication (m.Groups ["app"].Value) : null,
                    text: m.Groups ["text"].Success ? m.Groups ["text"].Value : m.Groups ["textonly"].Value
                );
                return msg;
            } else {
                return null;
            }
        }

        private Application ParseApplication (string value)
        {
            var m = s_application.Match (value);
            if (m.Success) {
                return new Application (name: m.Groups ["name"].Value, pid: int.Parse (m.Groups ["pid"].Value));
            } else {
                return new Application (name: value, pid: null);
            }
        }

        private Facility ParseFacility (string value)
        {
            var valueInt = int.Parse (value);
            // A priority packs facility*8+severity: <34> gives facility 34/8 = 4 and severity 34%8
            // = 2. Facilities above 23 map to Unknown, and a priority too large for int makes
            // int.Parse throw.
            var facilityInt = valueInt / 8;
            if (facilityInt > 23) {
                return Facility.Unknown;
            } else {
                return (Facility)facilityInt;
            }
        }

        private Severity ParseSeverity (string value)
        {
            var valueInt = int.Parse (value);
            return (Severity)(valueInt % 8);
        }

        private Timestamp ParseTimestamp (string month, string day, string hour, string min, string sec)
        {
            // The month is lowercased before the lookup because the regex accepts any case. A name
            // that is not found throws, and the zero-based index is shifted up by one.
            var monthInt = Timestamp.Months.IndexOf (month.ToLower ());
            if (monthInt < 0) {
                throw new ArgumentOutOfRangeException ("month");
            } else {
                return new Timestamp (
                    mon: monthInt + 1,
                    day: int.Parse (day),
                    hour: int.Parse (hour),
                    min: int.Parse (min),
                    sec: int.Parse (sec)
                );
            }
        }
    }
}
