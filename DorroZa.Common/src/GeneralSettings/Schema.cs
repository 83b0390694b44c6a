/*
 * Describes which settings exist, grouped first by category and then by settings group, and
 * provides a built-in default set of them. A Schema is built from category-to-groups pairs: its
 * constructor copies each group sequence into a list and stores the lists in a dictionary keyed by
 * category. CategorizedGroupedSettings hands those lists back out as pairs. The static constructor
 * assembles the default data for logging, network, time and alarm settings and keeps it in one
 * shared instance reached through DefaultSchema. Each setting entry carries a dotted key, two text
 * strings, a value type and a default value, plus either a parse function or a list of enumerated
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DorroZa.Common.GeneralSettings
{
    /// <summary>
    /// Implements ISchema over a category-keyed dictionary that is filled once in the constructor;
    /// no member of this class adds, removes or replaces entries afterwards. Callers can build an
    /// instance from any set of category pairs, while DefaultSchema offers the one built from the
    /// data in the static constructor.
    /// </summary>
    public class Schema : ISchema
    {
        #region Private members

        /// <summary>
        /// The shared schema built by the static constructor and returned by DefaultSchema. Being
        /// static readonly, it can only be assigned during type initialization, so every caller
        /// gets the same instance.
        /// </summary>
        private static readonly ISchema s_defaultSchema;
        /// <summary>
        /// Maps each category to its groups. Keys are unique because ToDictionary throws on a
        /// repeated key. Each value is a List created by ToList in the constructor, so later
        /// changes to the caller's sequences do not show here. The group objects inside are the
        /// same references the caller passed.
        /// </summary>
        private readonly IDictionary<Category, IList<ISettingsGroupDefinition>> m_settings;

        /// <summary>
        /// The runtime runs this once, before the first access to DefaultSchema or the first
        /// instance is made. An exception thrown here surfaces as TypeInitializationException on
        /// that access and on later ones. Two entries in the data need care when edited. The
        /// sntp.pollinterval default is cast to ushort because a bare 600 is an int and would not
        /// match typeof(ushort). The time.sethosttime parser ignores its input: parsing any text,
        /// say "x" at 14:05 local time, yields ParseResult.Ok holding DateTime.Now, 14:05 that day,
        /// and never a failure.
        /// </summary>
        static Schema()
        {
            // Four categories: Logging (one group, two settings), Network (one group, four
            // settings), Time (groups time and sntp, two settings each) and Alarm (one group, one
            // enumerated setting with six options, defaulting to DisableOnAllPorts). The
            // collection initializer calls Add, so listing a Category twice throws
            // ArgumentException. The setting arrays are typed ISettingDefinition[] so that
            // SettingDefinition and EnumSettingDefinition can share one array, as in the time
            // group. The group arrays from new[] are SettingsGroupDefinition[], which convert to
            // IEnumerable<ISettingsGroupDefinition> through covariance. Every setting key starts
            // with its group key and a dot, for example time.timezone under time.
            var schema =
                new Dictionary<Category, IEnumerable<ISettingsGroupDefinition>>
                {
                    {
                        Category.Logging,
                        new[]
                        {
                            new SettingsGroupDefinition(
                                "logging.syslog",
                                "Syslog settings",
                                "Settings regarding syslog logging.",
                                new ISettingDefinition[]
                                {
                                    new SettingDefinition(
                                        "logging.syslog.server1",
                                        "Syslog Server 1",
                                        "The address of the first syslog server.",
                                        typeof(string),
                                        null,
                                        CommonParsers.NullableAddressParser),

                                    new SettingDefinition(
                                        "logging.syslog.server2",
                                        "Syslog Server 2",
                                        "The address of the second syslog server.",
                                        typeof (string),
                                        null,
                                        CommonParsers.NullableAddressParser)
                                })
                        }
                    },
                    {
                        Category.Network,
                        new[]
                        {
                            new SettingsGroupDefinition(
                                "network.global",
                                "Global network settings",
                                "Various global network settings.",
                                new ISettingDefinition[]
                                {
                                    new SettingDefinition(
                                        "network.global.defaultgateway",
                                        "Default gateway",
                                        "The default gateway",
                                        typeof (IPAddress),
                                        null,
                                        CommonParsers.NullableIpAddressParser),
                                    new SettingDefinition(
                                        "network.global.routing",
                                        "Routing",
                                        "IP-forwarding between VLANs",
                                        typeof (bool),
                                        true,
                                        CommonParsers.BoolParser,
                                        true),
                                    new SettingDefinition(
                                        "network.global.dns1",
                                        "DNS server 1",
                                        "Address of first DNS server",
                                        typeof (IPAddress),
                                        null,
                                        CommonParsers.NullableIpAddressParser),
                                    new SettingDefinition(
                                        "network.global.dns2",
                                        "DNS server 2",
                                        "Address of second DNS server",
                                        typeof (IPAddress),
                                        null,
                                        CommonParsers.NullableIpAddressParser)
                                })
                        }
                    },
                    {
                        Category.Time,
                        new[]
                        {
                            new SettingsGroupDefinition(
                                "time",
                                "Time Settings", 
                                "Time settings such as current date/time and timezone.",
                                new ISettingDefinition[]
                                {
                                    new SettingDefinition(
                                        "time.sethosttime",
                                        "Set host time",
                                        "Sets the time of the device to the host's time.",
                                        typeof (DateTime),
                                        DateTime.MinValue,
                                        o => ParseResult.Ok(DateTime.Now)),
                                    new EnumSettingDefinition(
                                        "time.timezone", 
                                        "Time zone",
                                        "The time zone of the device's local time clock.",
                                        typeof (TimeZone),
                                        new []
                                        {
                                            new EnumeratedValue("Africa/Abidjan", "", TimeZone.Africa_Abidjan),
                                            new EnumeratedValue("Africa/Accra", "", TimeZone.Africa_Accra),
                                            new EnumeratedValue("Africa/Addis Ababa", "", TimeZone.Africa_Addis_Ababa),
                                            new EnumeratedValue("Africa/Algiers", "", TimeZone.Africa_Algiers),
                                            new EnumeratedValue("Africa/Asmara", "", TimeZone.Africa_Asmara),
                                            new EnumeratedValue("Africa/Bamako", "", TimeZone.Africa_Bamako),
                                            new EnumeratedValue("Africa/Bangui", "", TimeZone.Africa_Bangui),
                                            new EnumeratedValue("Africa/Banjul", "", TimeZone.Africa_Banjul),
                                            new EnumeratedValue("Africa/Bissau", "", TimeZone.Africa_Bissau),
                                            new EnumeratedValue("Africa/Blantyre", "", TimeZone.Africa_Blantyre),
                                            new EnumeratedValue("Africa/Brazzaville", "", TimeZone.Africa_Brazzaville),
                                            new EnumeratedValue("Africa/Bujumbura", "", TimeZone.Africa_Bujumbura),
                                            new EnumeratedValue("Africa/Cairo", "", TimeZone.Africa_Cairo),
                                            new EnumeratedValue("Africa/Casablanca", "", TimeZone.Africa_Casablanca),
                                            new EnumeratedValue("Africa/Ceuta", "", TimeZone.Africa_Ceuta),
                                            new EnumeratedValue("Africa/Conakry", "", TimeZone.Africa_Conakry),
                                            new EnumeratedValue("Africa/Dakar", "", TimeZone.Africa_Dakar),
                                            new EnumeratedValue("Africa/Dar es Salaam", "", TimeZone.Africa_Dar_es_Salaam),
                                            new EnumeratedValue("Africa/Djibouti", "", TimeZone.Africa_Djibouti),
                                            new EnumeratedValue("Africa/Douala", "", TimeZone.Africa_Douala),
                                            new EnumeratedValue("Africa/El Aaiun", "", TimeZone.Africa_El_Aaiun),
                                            new EnumeratedValue("Africa/Freetown", "", TimeZone.Africa_Freetown),
                                            new EnumeratedValue("Africa/Gaborone", "", TimeZone.Africa_Gaborone),
                                            new EnumeratedValue("Africa/Harare", "", TimeZone.Africa_Harare),
                                            new EnumeratedValue("Africa/Johannesburg", "", TimeZone.Africa_Johannesburg),
                                            new EnumeratedValue("Africa/Juba", "", TimeZone.Africa_Juba),
                                            new EnumeratedValue("Africa/Kampala", "", TimeZone.Africa_Kampala),
                                            new EnumeratedValue("Africa/Khartoum", "", TimeZone.Africa_Khartoum),
                                            new EnumeratedValue("Africa/Kigali", "", TimeZone.Africa_Kigali),
                                            new EnumeratedValue("Africa/Kinshasa", "", TimeZone.Africa_Kinshasa),
                                            new EnumeratedValue("Africa/Lagos", "", TimeZone.Africa_Lagos),
                                            new EnumeratedValue("Africa/Libreville", "", TimeZone.Africa_Libreville),
                                            new EnumeratedValue("Africa/Lome", "", TimeZone.Africa_Lome),
                                            new EnumeratedValue("Africa/Luanda", "", TimeZone.Africa_Luanda),
                                            new EnumeratedValue("Africa/Lubumbashi", "", TimeZone.Africa_Lubumbashi),
                                            new EnumeratedValue("Africa/Lusaka", "", TimeZone.Africa_Lusaka),
                                            new EnumeratedValue("Africa/Malabo", "", TimeZone.Africa_Malabo),
                                            new EnumeratedValue("Africa/Maputo", "", TimeZone.Africa_Maputo),
                                            new EnumeratedValue("Africa/Maseru", "", TimeZone.Africa_Maseru),
                                            new EnumeratedValue("Africa/Mbabane", "", TimeZone.Africa_Mbabane),
                                            new EnumeratedValue("Africa/Mogadishu", "", TimeZone.Africa_Mogadishu),
                                            new EnumeratedValue("Africa/Monrovia", "", TimeZone.Africa_Monrovia),
                                            new EnumeratedValue("Africa/Nairobi", "", TimeZone.Africa_Nairobi),
                                            new EnumeratedValue("Africa/Ndjamena", "", TimeZone.Africa_Ndjamena),
                                            new EnumeratedValue("Africa/Niamey", "", TimeZone.Africa_Niamey),
                                            new EnumeratedValue("Africa/Nouakchott", "", TimeZone.Africa_Nouakchott),
                                            new EnumeratedValue("Africa/Ouagadougou", "", TimeZone.Africa_Ouagadougou),
                                            new EnumeratedValue("Africa/Porto-Novo", "", TimeZone.Africa_Porto_Minus_Novo),
                                            new EnumeratedValue("Africa/Sao Tome", "", TimeZone.Africa_Sao_Tome),
                                            new EnumeratedValue("Africa/Tripoli", "", TimeZone.Africa_Tripoli),
                                            new EnumeratedValue("Africa/Tunis", "", TimeZone.Africa_Tunis),
                                            new EnumeratedValue("Africa/Windhoek", "", TimeZone.Africa_Windhoek),
                                            new EnumeratedValue("America/Adak", "", TimeZone.America_Adak),
                                            new EnumeratedValue("America/Anchorage", "", TimeZone.America_Anchorage),
                                            new EnumeratedValue("America/Anguilla", "", TimeZone.America_Anguilla),
                                            new EnumeratedValue("America/Antigua", "", TimeZone.America_Antigua),
                                            new EnumeratedValue("America/Araguaina", "", TimeZone.America_Araguaina),
                                            new EnumeratedValue("America/Argentina/Buenos Aires", "", TimeZone.America_Argentina_Buenos_Aires),
                                            new EnumeratedValue("America/Argentina/Catamarca", "", TimeZone.America_Argentina_Catamarca),
                                            new EnumeratedValue("America/Argentina/Cordoba", "", TimeZone.America_Argentina_Cordoba),
                                            new EnumeratedValue("America/Argentina/Jujuy", "", TimeZone.America_Argentina_Jujuy),
                                            new EnumeratedValue("America/Argentina/La Rioja", "", TimeZone.America_Argentina_La_Rioja),
                                            new EnumeratedValue("America/Argentina/Mendoza", "", TimeZone.America_Argentina_Mendoza),
                                            new EnumeratedValue("America/Argentina/Rio Gallegos", "", TimeZone.America_Argentina_Rio_Gallegos),
                                            new EnumeratedValue("America/Argentina/Salta", "", TimeZone.America_Argentina_Salta),
                                            new EnumeratedValue("America/Argentina/San Juan", "", TimeZone.America_Argentina_San_Juan),
                                            new EnumeratedValue("America/Argentina/San Luis", "", TimeZone.America_Argentina_San_Luis),
                                            new EnumeratedValue("America/Argentina/Tucuman", "", TimeZone.America_Argentina_Tucuman),
                                            new EnumeratedValue("America/Argentina/Ushuaia", "", TimeZone.America_Argentina_Ushuaia),
                                            new EnumeratedValue("America/Aruba", "", TimeZone.America_Aruba),
                                            new EnumeratedValue("America/Asuncion", "", TimeZone.America_Asuncion),
                                            new EnumeratedValue("America/Atikokan", "", TimeZone.America_Atikokan),
                                            new EnumeratedValue("America/Bahia", "", TimeZone.America_Bahia),
                                            new EnumeratedValue("America/Bahia Banderas", "", TimeZone.America_Bahia_Banderas),
                                            new EnumeratedValue("America/Barbados", "", TimeZone.America_Barbados),
                                            new EnumeratedValue("America/Belem", "", TimeZone.America_Belem),
                                            new EnumeratedValue("America/Belize", "", TimeZone.America_Belize),
                                            new EnumeratedValue("America/Blanc-Sablon", "", TimeZone.America_Blanc_Minus_Sablon),
                                            new EnumeratedValue("America/Boa Vista", "", TimeZone.America_Boa_Vista),
                                            new EnumeratedValue("America/Bogota", "", TimeZone.America_Bogota),
                                            new EnumeratedValue("America/Boise", "", TimeZone.America_Boise),
                                            new EnumeratedValue("America/Cambridge Bay", "", TimeZone.America_Cambridge_Bay),
                                            new EnumeratedValue("America/Campo Grande", "", TimeZone.America_Campo_Grande),
                                            new EnumeratedValue("America/Cancun", "", TimeZone.America_Cancun),
                                            new EnumeratedValue("America/Caracas", "", TimeZone.America_Caracas),
                                            new EnumeratedValue("America/Cayenne", "", TimeZone.America_Cayenne),
                                            new EnumeratedValue("America/Cayman", "", TimeZone.America_Cayman),
                                            new EnumeratedValue("America/Chicago", "", TimeZone.America_Chicago),
                                            new EnumeratedValue("America/Chihuahua", "", TimeZone.America_Chihuahua),
                                            new EnumeratedValue("America/Costa Rica", "", TimeZone.America_Costa_Rica),
                                            new EnumeratedValue("America/Creston", "", TimeZone.America_Creston),
                                            new EnumeratedValue("America/Cuiaba", "", TimeZone.America_Cuiaba),
                                            new EnumeratedValue("America/Curacao", "", TimeZone.America_Curacao),
                                            new EnumeratedValue("America/Danmarkshavn", "", TimeZone.America_Danmarkshavn),
                                            new EnumeratedValue("America/Dawson", "", TimeZone.America_Dawson),
                                            new EnumeratedValue("America/Dawson Creek", "", TimeZone.America_Dawson_Creek),
                                            new EnumeratedValue("America/Denver", "", TimeZone.America_Denver),
                                            new EnumeratedValue("America/Detroit", "", TimeZone.America_Detroit),
                                            new EnumeratedValue("America/Dominica", "", TimeZone.America_Dominica),
                                            new EnumeratedValue("America/Edmonton", "", TimeZone.America_Edmonton),
                                            new EnumeratedValue("America/Eirunepe", "", TimeZone.America_Eirunepe),
                                            new EnumeratedValue("America/El Salvador", "", TimeZone.America_El_Salvador),
                                            new EnumeratedValue("America/Fortaleza", "", TimeZone.America_Fortaleza),
                                            new EnumeratedValue("America/Glace Bay", "", TimeZone.America_Glace_Bay),
                                            new EnumeratedValue("America/Godthab", "", TimeZone.America_Godthab),
                                            new EnumeratedValue("America/Goose Bay", "", TimeZone.America_Goose_Bay),
                                            new EnumeratedValue("America/Grand Turk", "", TimeZone.America_Grand_Turk),
                                            new EnumeratedValue("America/Grenada", "", TimeZone.America_Grenada),
                                            new EnumeratedValue("America/Guadeloupe", "", TimeZone.America_Guadeloupe),
                                            new EnumeratedValue("America/Guatemala", "", TimeZone.America_Guatemala),
                                            new EnumeratedValue("America/Guayaquil", "", TimeZone.America_Guayaquil),
                                            new EnumeratedValue("America/Guyana", "", TimeZone.America_Guyana),
                                            new EnumeratedValue("America/Halifax", "", TimeZone.America_Halifax),
                                            new EnumeratedValue("America/Havana", "", TimeZone.America_Havana),
                                            new EnumeratedValue("America/Hermosillo", "", TimeZone.America_Hermosillo),
                                            new EnumeratedValue("America/Indiana/Indianapolis", "", TimeZone.America_Indiana_Indianapolis),
                                            new EnumeratedValue("America/Indiana/Knox", "", TimeZone.America_Indiana_Knox),
                                            new EnumeratedValue("America/Indiana/Marengo", "", TimeZone.America_Indiana_Marengo),
                                            new EnumeratedValue("America/Indiana/Petersburg", "", TimeZone.America_Indiana_Petersburg),
                                            new EnumeratedValue("America/Indiana/Tell City", "", TimeZone.America_Indiana_Tell_City),
                                            new EnumeratedValue("America/Indiana/Vevay", "", TimeZone.America_Indiana_Vevay),
                                            new EnumeratedValue("America/Indiana/Vincennes", "", TimeZone.America_Indiana_Vincennes),
                                            new EnumeratedValue("America/Indiana/Winamac", "", TimeZone.America_Indiana_Winamac),
                                            new EnumeratedValue("America/Inuvik", "", TimeZone.America_Inuvik),
                                            new EnumeratedValue("America/Iqaluit", "", TimeZone.America_Iqaluit),
                                            new EnumeratedValue("America/Jamaica", "", TimeZone.America_Jamaica),
                                            new EnumeratedValue("America/Juneau", "", TimeZone.America_Juneau),
                                            new EnumeratedValue("America/Kentucky/Louisville", "", TimeZone.America_Kentucky_Louisville),
                                            new EnumeratedValue("America/Kentucky/Monticello", "", TimeZone.America_Kentucky_Monticello),
                                            new EnumeratedValue("America/La Paz", "", TimeZone.America_La_Paz),
                                            new EnumeratedValue("America/Lima", "", TimeZone.America_Lima),
                                            new EnumeratedValue("America/Los Angeles", "", TimeZone.America_Los_Angeles),
                                            new EnumeratedValue("America/Maceio", "", TimeZone.America_Maceio),
                                            new EnumeratedValue("America/Managua", "", TimeZone.America_Managua),
                                            new EnumeratedValue("America/Manaus", "", TimeZone.America_Manaus),
                                            new EnumeratedValue("America/Martinique", "", TimeZone.America_Martinique),
                                            new EnumeratedValue("America/Matamoros", "", TimeZone.America_Matamoros),
                                            new EnumeratedValue("America/Mazatlan", "", TimeZone.America_Mazatlan),
                                            new EnumeratedValue("America/Menominee", "", TimeZone.America_Menominee),
                                            new EnumeratedValue("America/Merida", "", TimeZone.America_Merida),
                                            new EnumeratedValue("America/Metlakatla", "", TimeZone.America_Metlakatla),
                                            new EnumeratedValue("America/Mexico City", "", TimeZone.America_Mexico_City),
                                            new EnumeratedValue("America/Miquelon", "", TimeZone.America_Miquelon),
                                            new EnumeratedValue("America/Moncton", "", TimeZone.America_Moncton),
                                            new EnumeratedValue("America/Monterrey", "", TimeZone.America_Monterrey),
                                            new EnumeratedValue("America/Montevideo", "", TimeZone.America_Montevideo),
                                            new EnumeratedValue("America/Montreal", "", TimeZone.America_Montreal),
                                            new EnumeratedValue("America/Montserrat", "", TimeZone.America_Montserrat),
                                            new EnumeratedValue("America/Nassau", "", TimeZone.America_Nassau),
                                            new EnumeratedValue("America/New York", "", TimeZone.America_New_York),
                                            new EnumeratedValue("America/Nipigon", "", TimeZone.America_Nipigon),
                                            new EnumeratedValue("America/Nome", "", TimeZone.America_Nome),
                                            new EnumeratedValue("America/Noronha", "", TimeZone.America_Noronha),
                                            new EnumeratedValue("America/North Dakota/Beulah", "", TimeZone.America_North_Dakota_Beulah),
                                            new EnumeratedValue("America/North Dakota/Center", "", TimeZone.America_North_Dakota_Center),
                                            new EnumeratedValue("America/North Dakota/New Salem", "", TimeZone.America_North_Dakota_New_Salem),
                                            new EnumeratedValue("America/Ojinaga", "", TimeZone.America_Ojinaga),
                                            new EnumeratedValue("America/Panama", "", TimeZone.America_Panama),
                                            new EnumeratedValue("America/Pangnirtung", "", TimeZone.America_Pangnirtung),
                                            new EnumeratedValue("America/Paramaribo", "", TimeZone.America_Paramaribo),
                                            new EnumeratedValue("America/Phoenix", "", TimeZone.America_Phoenix),
                                            new EnumeratedValue("America/Port-au-Prince", "", TimeZone.America_Port_Minus_au_Minus_Prince),
                                            new EnumeratedValue("America/Port of Spain", "", TimeZone.America_Port_of_Spain),
                                            new EnumeratedValue("America/Porto Velho", "", TimeZone.America_Porto_Velho),
                                            new EnumeratedValue("America/Puerto Rico", "", TimeZone.America_Puerto_Rico),
                                            new EnumeratedValue("America/Rainy River", "", TimeZone.America_Rainy_River),
                                            new EnumeratedValue("America/Rankin Inlet", "", TimeZone.America_Rankin_Inlet),
                                            new EnumeratedValue("America/Recife", "", TimeZone.America_Recife),
                                            new EnumeratedValue("America/Regina", "", TimeZone.America_Regina),
                                            new EnumeratedValue("America/Resolute", "", TimeZone.America_Resolute),
                                            new EnumeratedValue("America/Rio Branco", "", TimeZone.America_Rio_Branco),
                                            new EnumeratedValue("America/Santa Isabel", "", TimeZone.America_Santa_Isabel),
                                            new EnumeratedValue("America/Santarem", "", TimeZone.America_Santarem),
                                            new EnumeratedValue("America/Santiago", "", TimeZone.America_Santiago),
                                            new EnumeratedValue("America/Santo Domingo", "", TimeZone.America_Santo_Domingo),
                                            new EnumeratedValue("America/Sao Paulo", "", TimeZone.America_Sao_Paulo),
                                            new EnumeratedValue("America/Scoresbysund", "", TimeZone.America_Scoresbysund),
                                            new EnumeratedValue("America/Sitka", "", TimeZone.America_Sitka),
                                            new EnumeratedValue("America/St Johns", "", TimeZone.America_St_Johns),
                                            new EnumeratedValue("America/St Kitts", "", TimeZone.America_St_Kitts),
                                            new EnumeratedValue("America/St Lucia", "", TimeZone.America_St_Lucia),
                                            new EnumeratedValue("America/St Thomas", "", TimeZone.America_St_Thomas),
                                            new EnumeratedValue("America/St Vincent", "", TimeZone.America_St_Vincent),
                                            new EnumeratedValue("America/Swift Current", "", TimeZone.America_Swift_Current),
                                            new EnumeratedValue("America/Tegucigalpa", "", TimeZone.America_Tegucigalpa),
                                            new EnumeratedValue("America/Thule", "", TimeZone.America_Thule),
                                            new EnumeratedValue("America/Thunder Bay", "", TimeZone.America_Thunder_Bay),
                                            new EnumeratedValue("America/Tijuana", "", TimeZone.America_Tijuana),
                                            new EnumeratedValue("America/Toronto", "", TimeZone.America_Toronto),
                                            new EnumeratedValue("America/Tortola", "", TimeZone.America_Tortola),
                                            new EnumeratedValue("America/Vancouver", "", TimeZone.America_Vancouver),
                                            new EnumeratedValue("America/Whitehorse", "", TimeZone.America_Whitehorse),
                                            new EnumeratedValue("America/Winnipeg", "", TimeZone.America_Winnipeg),
                                            new EnumeratedValue("America/Yakutat", "", TimeZone.America_Yakutat),
                                            new EnumeratedValue("America/Yellowknife", "", TimeZone.America_Yellowknife),
                                            new EnumeratedValue("Antarctica/Casey", "", TimeZone.Antarctica_Casey),
                                            new EnumeratedValue("Antarctica/Davis", "", TimeZone.Antarctica_Davis),
                                            new EnumeratedValue("Antarctica/DumontDUrville", "", TimeZone.Antarctica_DumontDUrville),
                                            new EnumeratedValue("Antarctica/Macquarie", "", TimeZone.Antarctica_Macquarie),
                                            new EnumeratedValue("Antarctica/Mawson", "", TimeZone.Antarctica_Mawson),
                                            new EnumeratedValue("Antarctica/McMurdo", "", TimeZone.Antarctica_McMurdo),
                                            new EnumeratedValue("Antarctica/Palmer", "", TimeZone.Antarctica_Palmer),
                                            new EnumeratedValue("Antarctica/Rothera", "", TimeZone.Antarctica_Rothera),
                                            new EnumeratedValue("Antarctica/Syowa", "", TimeZone.Antarctica_Syowa),
                                            new EnumeratedValue("Antarctica/Vostok", "", TimeZone.Antarctica_Vostok),
                                            new EnumeratedValue("Asia/Aden", "", TimeZone.Asia_Aden),
                                            new EnumeratedValue("Asia/Almaty", "", TimeZone.Asia_Almaty),
                                            new EnumeratedValue("Asia/Amman", "", TimeZone.Asia_Amman),
                                            new EnumeratedValue("Asia/Anadyr", "", TimeZone.Asia_Anadyr),
                                            new EnumeratedValue("Asia/Aqtau", "", TimeZone.Asia_Aqtau),
                                            new EnumeratedValue("Asia/Aqtobe", "", TimeZone.Asia_Aqtobe),
                                            new EnumeratedValue("Asia/Ashgabat", "", TimeZone.Asia_Ashgabat),
                                            new EnumeratedValue("Asia/Baghdad", "", TimeZone.Asia_Baghdad),
                                            new EnumeratedValue("Asia/Bahrain", "", TimeZone.Asia_Bahrain),
                                            new EnumeratedValue("Asia/Baku", "", TimeZone.Asia_Baku),
                                            new EnumeratedValue("Asia/Bangkok", "", TimeZone.Asia_Bangkok),
                                            new EnumeratedValue("Asia/Beirut", "", TimeZone.Asia_Beirut),
                                            new EnumeratedValue("Asia/Bishkek", "", TimeZone.Asia_Bishkek),
                                            new EnumeratedValue("Asia/Brunei", "", TimeZone.Asia_Brunei),
                                            new EnumeratedValue("Asia/Choibalsan", "", TimeZone.Asia_Choibalsan),
                                            new EnumeratedValue("Asia/Chongqing", "", TimeZone.Asia_Chongqing),
                                            new EnumeratedValue("Asia/Colombo", "", TimeZone.Asia_Colombo),
                                            new EnumeratedValue("Asia/Damascus", "", TimeZone.Asia_Damascus),
                                            new EnumeratedValue("Asia/Dhaka", "", TimeZone.Asia_Dhaka),
                                            new EnumeratedValue("Asia/Dili", "", TimeZone.Asia_Dili),
                                            new EnumeratedValue("Asia/Dubai", "", TimeZone.Asia_Dubai),
                                            new EnumeratedValue("Asia/Dushanbe", "", TimeZone.Asia_Dushanbe),
                                            new EnumeratedValue("Asia/Gaza", "", TimeZone.Asia_Gaza),
                                            new EnumeratedValue("Asia/Harbin", "", TimeZone.Asia_Harbin),
                                            new EnumeratedValue("Asia/Hebron", "", TimeZone.Asia_Hebron),
                                            new EnumeratedValue("Asia/Ho Chi Minh", "", TimeZone.Asia_Ho_Chi_Minh),
                                            new EnumeratedValue("Asia/Hong Kong", "", TimeZone.Asia_Hong_Kong),
                                            new EnumeratedValue("Asia/Hovd", "", TimeZone.Asia_Hovd),
                                            new EnumeratedValue("Asia/Irkutsk", "", TimeZone.Asia_Irkutsk),
                                            new EnumeratedValue("Asia/Jakarta", "", TimeZone.Asia_Jakarta),
                                            new EnumeratedValue("Asia/Jayapura", "", TimeZone.Asia_Jayapura),
                                            new EnumeratedValue("Asia/Jerusalem", "", TimeZone.Asia_Jerusalem),
                                            new EnumeratedValue("Asia/Kabul", "", TimeZone.Asia_Kabul),
                                            new EnumeratedValue("Asia/Kamchatka", "", TimeZone.Asia_Kamchatka),
                                            new EnumeratedValue("Asia/Karachi", "", TimeZone.Asia_Karachi),
                                            new EnumeratedValue("Asia/Kashgar", "", TimeZone.Asia_Kashgar),
                                            new EnumeratedValue("Asia/Kathmandu", "", TimeZone.Asia_Kathmandu),
                                            new EnumeratedValue("Asia/Khandyga", "", TimeZone.Asia_Khandyga),
                                            new EnumeratedValue("Asia/Kolkata", "", TimeZone.Asia_Kolkata),
                                            new EnumeratedValue("Asia/Krasnoyarsk", "", TimeZone.Asia_Krasnoyarsk),
                                            new EnumeratedValue("Asia/Kuala Lumpur", "", TimeZone.Asia_Kuala_Lumpur),
                                            new EnumeratedValue("Asia/Kuching", "", TimeZone.Asia_Kuching),
                                            new EnumeratedValue("Asia/Kuwait", "", TimeZone.Asia_Kuwait),
                                            new EnumeratedValue("Asia/Macau", "", TimeZone.Asia_Macau),
                                            new EnumeratedValue("Asia/Magadan", "", TimeZone.Asia_Magadan),
                                            new EnumeratedValue("Asia/Makassar", "", TimeZone.Asia_Makassar),
                                            new EnumeratedValue("Asia/Manila", "", TimeZone.Asia_Manila),
                                            new EnumeratedValue("Asia/Muscat", "", TimeZone.Asia_Muscat),
                                            new EnumeratedValue("Asia/Nicosia", "", TimeZone.Asia_Nicosia),
                                            new EnumeratedValue("Asia/Novokuznetsk", "", TimeZone.Asia_Novokuznetsk),
                                            new EnumeratedValue("Asia/Novosibirsk", "", TimeZone.Asia_Novosibirsk),
                                            new EnumeratedValue("Asia/Omsk", "", TimeZone.Asia_Omsk),
                                            new EnumeratedValue("Asia/Oral", "", TimeZone.Asia_Oral),
                                            new EnumeratedValue("Asia/Phnom Penh", "", TimeZone.Asia_Phnom_Penh),
                                            new EnumeratedValue("Asia/Pontianak", "", TimeZone.Asia_Pontianak),
                                            new EnumeratedValue("Asia/Pyongyang", "", TimeZone.Asia_Pyongyang),
                                            new EnumeratedValue("Asia/Qatar", "", TimeZone.Asia_Qatar),
                                            new EnumeratedValue("Asia/Qyzylorda", "", TimeZone.Asia_Qyzylorda),
                                            new EnumeratedValue("Asia/Rangoon", "", TimeZone.Asia_Rangoon),
                                            new EnumeratedValue("Asia/Riyadh", "", TimeZone.Asia_Riyadh),
                                            new EnumeratedValue("Asia/Sakhalin", "", TimeZone.Asia_Sakhalin),
                                            new EnumeratedValue("Asia/Samarkand", "", TimeZone.Asia_Samarkand),
                                            new EnumeratedValue("Asia/Seoul", "", TimeZone.Asia_Seoul),
                                            new EnumeratedValue("Asia/Shanghai", "", TimeZone.Asia_Shanghai),
                                            new EnumeratedValue("Asia/Singapore", "", TimeZone.Asia_Singapore),
                                            new EnumeratedValue("Asia/Taipei", "", TimeZone.Asia_Taipei),
                                            new EnumeratedValue("Asia/Tashkent", "", TimeZone.Asia_Tashkent),
                                            new EnumeratedValue("Asia/Tbilisi", "", TimeZone.Asia_Tbilisi),
                                            new EnumeratedValue("Asia/Tehran", "", TimeZone.Asia_Tehran),
                                            new EnumeratedValue("Asia/Thimphu", "", TimeZone.Asia_Thimphu),
                                            new EnumeratedValue("Asia/Tokyo", "", TimeZone.Asia_Tokyo),
                                            new EnumeratedValue("Asia/Ulaanbaatar", "", TimeZone.Asia_Ulaanbaatar),
                                            new EnumeratedValue("Asia/Urumqi", "", TimeZone.Asia_Urumqi),
                                            new EnumeratedValue("Asia/Ust-Nera", "", TimeZone.Asia_Ust_Minus_Nera),
                                            new EnumeratedValue("Asia/Vientiane", "", TimeZone.Asia_Vientiane),
                                            new EnumeratedValue("Asia/Vladivostok", "", TimeZone.Asia_Vladivostok),
                                            new EnumeratedValue("Asia/Yakutsk", "", TimeZone.Asia_Yakutsk),
                                            new EnumeratedValue("Asia/Yekaterinburg", "", TimeZone.Asia_Yekaterinburg),
                                            new EnumeratedValue("Asia/Yerevan", "", TimeZone.Asia_Yerevan),
                                            new EnumeratedValue("Atlantic/Azores", "", TimeZone.Atlantic_Azores),
                                            new EnumeratedValue("Atlantic/Bermuda", "", TimeZone.Atlantic_Bermuda),
                                            new EnumeratedValue("Atlantic/Canary", "", TimeZone.Atlantic_Canary),
                                            new EnumeratedValue("Atlantic/Cape Verde", "", TimeZone.Atlantic_Cape_Verde),
                                            new EnumeratedValue("Atlantic/Faroe", "", TimeZone.Atlantic_Faroe),
                                            new EnumeratedValue("Atlantic/Madeira", "", TimeZone.Atlantic_Madeira),
                                            new EnumeratedValue("Atlantic/Reykjavik", "", TimeZone.Atlantic_Reykjavik),
                                            new EnumeratedValue("Atlantic/South Georgia", "", TimeZone.Atlantic_South_Georgia),
                                            new EnumeratedValue("Atlantic/St Helena", "", TimeZone.Atlantic_St_Helena),
                                            new EnumeratedValue("Atlantic/Stanley", "", TimeZone.Atlantic_Stanley),
                                            new EnumeratedValue("Australia/Adelaide", "", TimeZone.Australia_Adelaide),
                                            new EnumeratedValue("Australia/Brisbane", "", TimeZone.Australia_Brisbane),
                                            new EnumeratedValue("Australia/Broken Hill", "", TimeZone.Australia_Broken_Hill),
                                            new EnumeratedValue("Australia/Currie", "", TimeZone.Australia_Currie),
                                            new EnumeratedValue("Australia/Darwin", "", TimeZone.Australia_Darwin),
                                            new EnumeratedValue("Australia/Eucla", "", TimeZone.Australia_Eucla),
                                            new EnumeratedValue("Australia/Hobart", "", TimeZone.Australia_Hobart),
                                            new EnumeratedValue("Australia/Lindeman", "", TimeZone.Australia_Lindeman),
                                            new EnumeratedValue("Australia/Lord Howe", "", TimeZone.Australia_Lord_Howe),
                                            new EnumeratedValue("Australia/Melbourne", "", TimeZone.Australia_Melbourne),
                                            new EnumeratedValue("Australia/Perth", "", TimeZone.Australia_Perth),
                                            new EnumeratedValue("Australia/Sydney", "", TimeZone.Australia_Sydney),
                                            new EnumeratedValue("CET", "", TimeZone.CET),
                                            new EnumeratedValue("CST6CDT", "", TimeZone.CST6CDT),
                                            new EnumeratedValue("EET", "", TimeZone.EET),
                                            new EnumeratedValue("EST", "", TimeZone.EST),
                                            new EnumeratedValue("EST5EDT", "", TimeZone.EST5EDT),
                                            new EnumeratedValue("Etc/GMT", "", TimeZone.Etc_GMT),
                                            new EnumeratedValue("Etc/GMT+1", "", TimeZone.Etc_GMT_Plus_1),
                                            new EnumeratedValue("Etc/GMT+10", "", TimeZone.Etc_GMT_Plus_10),
                                            new EnumeratedValue("Etc/GMT+11", "", TimeZone.Etc_GMT_Plus_11),
                                            new EnumeratedValue("Etc/GMT+12", "", TimeZone.Etc_GMT_Plus_12),
                                            new EnumeratedValue("Etc/GMT+2", "", TimeZone.Etc_GMT_Plus_2),
                                            new EnumeratedValue("Etc/GMT+3", "", TimeZone.Etc_GMT_Plus_3),
                                            new EnumeratedValue("Etc/GMT+4", "", TimeZone.Etc_GMT_Plus_4),
                                            new EnumeratedValue("Etc/GMT+5", "", TimeZone.Etc_GMT_Plus_5),
                                            new EnumeratedValue("Etc/GMT+6", "", TimeZone.Etc_GMT_Plus_6),
                                            new EnumeratedValue("Etc/GMT+7", "", TimeZone.Etc_GMT_Plus_7),
                                            new EnumeratedValue("Etc/GMT+8", "", TimeZone.Etc_GMT_Plus_8),
                                            new EnumeratedValue("Etc/GMT+9", "", TimeZone.Etc_GMT_Plus_9),
                                            new EnumeratedValue("Etc/GMT-1", "", TimeZone.Etc_GMT_Minus_1),
                                            new EnumeratedValue("Etc/GMT-10", "", TimeZone.Etc_GMT_Minus_10),
                                            new EnumeratedValue("Etc/GMT-11", "", TimeZone.Etc_GMT_Minus_11),
                                            new EnumeratedValue("Etc/GMT-12", "", TimeZone.Etc_GMT_Minus_12),
                                            new EnumeratedValue("Etc/GMT-13", "", TimeZone.Etc_GMT_Minus_13),
                                            new EnumeratedValue("Etc/GMT-14", "", TimeZone.Etc_GMT_Minus_14),
                                            new EnumeratedValue("Etc/GMT-2", "", TimeZone.Etc_GMT_Minus_2),
                                            new EnumeratedValue("Etc/GMT-3", "", TimeZone.Etc_GMT_Minus_3),
                                            new EnumeratedValue("Etc/GMT-4", "", TimeZone.Etc_GMT_Minus_4),
                                            new EnumeratedValue("Etc/GMT-5", "", TimeZone.Etc_GMT_Minus_5),
                                            new EnumeratedValue("Etc/GMT-6", "", TimeZone.Etc_GMT_Minus_6),
                                            new EnumeratedValue("Etc/GMT-7", "", TimeZone.Etc_GMT_Minus_7),
                                            new EnumeratedValue("Etc/GMT-8", "", TimeZone.Etc_GMT_Minus_8),
                                            new EnumeratedValue("Etc/GMT-9", "", TimeZone.Etc_GMT_Minus_9),
                                            new EnumeratedValue("Etc/UCT", "", TimeZone.Etc_UCT),
                                            new EnumeratedValue("Etc/UTC", "", TimeZone.Etc_UTC),
                                            new EnumeratedValue("Europe/Amsterdam", "", TimeZone.Europe_Amsterdam),
                                            new EnumeratedValue("Europe/Andorra", "", TimeZone.Europe_Andorra),
                                            new EnumeratedValue("Europe/Athens", "", TimeZone.Europe_Athens),
                                            new EnumeratedValue("Europe/Belgrade", "", TimeZone.Europe_Belgrade),
                                            new EnumeratedValue("Europe/Berlin", "", TimeZone.Europe_Berlin),
                                            new EnumeratedValue("Europe/Brussels", "", TimeZone.Europe_Brussels),
                                            new EnumeratedValue("Europe/Bucharest", "", TimeZone.Europe_Bucharest),
                                            new EnumeratedValue("Europe/Budapest", "", TimeZone.Europe_Budapest),
                                            new EnumeratedValue("Europe/Chisinau", "", TimeZone.Europe_Chisinau),
                                            new EnumeratedValue("Europe/Copenhagen", "", TimeZone.Europe_Copenhagen),
                                            new EnumeratedValue("Europe/Dublin", "", TimeZone.Europe_Dublin),
                                            new EnumeratedValue("Europe/Gibraltar", "", TimeZone.Europe_Gibraltar),
                                            new EnumeratedValue("Europe/Helsinki", "", TimeZone.Europe_Helsinki),
                                            new EnumeratedValue("Europe/Istanbul", "", TimeZone.Europe_Istanbul),
                                            new EnumeratedValue("Europe/Kaliningrad", "", TimeZone.Europe_Kaliningrad),
                                            new EnumeratedValue("Europe/Kiev", "", TimeZone.Europe_Kiev),
                                            new EnumeratedValue("Europe/Lisbon", "", TimeZone.Europe_Lisbon),
                                            new EnumeratedValue("Europe/London", "", TimeZone.Europe_London),
                                            new EnumeratedValue("Europe/Luxembourg", "", TimeZone.Europe_Luxembourg),
                                            new EnumeratedValue("Europe/Madrid", "", TimeZone.Europe_Madrid),
                                            new EnumeratedValue("Europe/Malta", "", TimeZone.Europe_Malta),
                                            new EnumeratedValue("Europe/Minsk", "", TimeZone.Europe_Minsk),
                                            new EnumeratedValue("Europe/Monaco", "", TimeZone.Europe_Monaco),
                                            new EnumeratedValue("Europe/Moscow", "", TimeZone.Europe_Moscow),
                                            new EnumeratedValue("Europe/Oslo", "", TimeZone.Europe_Oslo),
                                            new EnumeratedValue("Europe/Paris", "", TimeZone.Europe_Paris),
                                            new EnumeratedValue("Europe/Prague", "", TimeZone.Europe_Prague),
                                            new EnumeratedValue("Europe/Riga", "", TimeZone.Europe_Riga),
                                            new EnumeratedValue("Europe/Rome", "", TimeZone.Europe_Rome),
                                            new EnumeratedValue("Europe/Samara", "", TimeZone.Europe_Samara),
                                            new EnumeratedValue("Europe/Simferopol", "", TimeZone.Europe_Simferopol),
                                            new EnumeratedValue("Europe/Sofia", "", TimeZone.Europe_Sofia),
                                            new EnumeratedValue("Europe/Stockholm", "", TimeZone.Europe_Stockholm),
                                            new EnumeratedValue("Europe/Tallinn", "", TimeZone.Europe_Tallinn),
                                            new EnumeratedValue("Europe/Tirane", "", TimeZone.Europe_Tirane),
                                            new EnumeratedValue("Europe/Uzhgorod", "", TimeZone.Europe_Uzhgorod),
                                            new EnumeratedValue("Europe/Vaduz", "", TimeZone.Europe_Vaduz),
                                            new EnumeratedValue("Europe/Vienna", "", TimeZone.Europe_Vienna),
                                            new EnumeratedValue("Europe/Vilnius", "", TimeZone.Europe_Vilnius),
                                            new EnumeratedValue("Europe/Volgograd", "", TimeZone.Europe_Volgograd),
                                            new EnumeratedValue("Europe/Warsaw", "", TimeZone.Europe_Warsaw),
                                            new EnumeratedValue("Europe/Zaporozhye", "", TimeZone.Europe_Zaporozhye),
                                            new EnumeratedValue("Europe/Zurich", "", TimeZone.Europe_Zurich),
                                            new EnumeratedValue("Factory", "", TimeZone.Factory),
                                            new EnumeratedValue("HST", "", TimeZone.HST),
                                            new EnumeratedValue("Indian/Antananarivo", "", TimeZone.Indian_Antananarivo),
                                            new EnumeratedValue("Indian/Chagos", "", TimeZone.Indian_Chagos),
                                            new EnumeratedValue("Indian/Christmas", "", TimeZone.Indian_Christmas),
                                            new EnumeratedValue("Indian/Cocos", "", TimeZone.Indian_Cocos),
                                            new EnumeratedValue("Indian/Comoro", "", TimeZone.Indian_Comoro),
                                            new EnumeratedValue("Indian/Kerguelen", "", TimeZone.Indian_Kerguelen),
                                            new EnumeratedValue("Indian/Mahe", "", TimeZone.Indian_Mahe),
                                            new EnumeratedValue("Indian/Maldives", "", TimeZone.Indian_Maldives),
                                            new EnumeratedValue("Indian/Mauritius", "", TimeZone.Indian_Mauritius),
                                            new EnumeratedValue("Indian/Mayotte", "", TimeZone.Indian_Mayotte),
                                            new EnumeratedValue("Indian/Reunion", "", TimeZone.Indian_Reunion),
                                            new EnumeratedValue("MET", "", TimeZone.MET),
                                            new EnumeratedValue("MST", "", TimeZone.MST),
                                            new EnumeratedValue("MST7MDT", "", TimeZone.MST7MDT),
                                            new EnumeratedValue("PST8PDT", "", TimeZone.PST8PDT),
                                            new EnumeratedValue("Pacific/Apia", "", TimeZone.Pacific_Apia),
                                            new EnumeratedValue("Pacific/Auckland", "", TimeZone.Pacific_Auckland),
                                            new EnumeratedValue("Pacific/Chatham", "", TimeZone.Pacific_Chatham),
                                            new EnumeratedValue("Pacific/Chuuk", "", TimeZone.Pacific_Chuuk),
                                            new EnumeratedValue("Pacific/Easter", "", TimeZone.Pacific_Easter),
                                            new EnumeratedValue("Pacific/Efate", "", TimeZone.Pacific_Efate),
                                            new EnumeratedValue("Pacific/Enderbury", "", TimeZone.Pacific_Enderbury),
                                            new EnumeratedValue("Pacific/Fakaofo", "", TimeZone.Pacific_Fakaofo),
                                            new EnumeratedValue("Pacific/Fiji", "", TimeZone.Pacific_Fiji),
                                            new EnumeratedValue("Pacific/Funafuti", "", TimeZone.Pacific_Funafuti),
                                            new EnumeratedValue("Pacific/Galapagos", "", TimeZone.Pacific_Galapagos),
                                            new EnumeratedValue("Pacific/Gambier", "", TimeZone.Pacific_Gambier),
                                            new EnumeratedValue("Pacific/Guadalcanal", "", TimeZone.Pacific_Guadalcanal),
                                            new EnumeratedValue("Pacific/Guam", "", TimeZone.Pacific_Guam),
                                            new EnumeratedValue("Pacific/Honolulu", "", TimeZone.Pacific_Honolulu),
                                            new EnumeratedValue("Pacific/Johnston", "", TimeZone.Pacific_Johnston),
                                            new EnumeratedValue("Pacific/Kiritimati", "", TimeZone.Pacific_Kiritimati),
                                            new EnumeratedValue("Pacific/Kosrae", "", TimeZone.Pacific_Kosrae),
                                            new EnumeratedValue("Pacific/Kwajalein", "", TimeZone.Pacific_Kwajalein),
                                            new EnumeratedValue("Pacific/Majuro", "", TimeZone.Pacific_Majuro),
                                            new EnumeratedValue("Pacific/Marquesas", "", TimeZone.Pacific_Marquesas),
                                            new EnumeratedValue("Pacific/Midway", "", TimeZone.Pacific_Midway),
                                            new EnumeratedValue("Pacific/Nauru", "", TimeZone.Pacific_Nauru),
                                            new EnumeratedValue("Pacific/Niue", "", TimeZone.Pacific_Niue),
                                            new EnumeratedValue("Pacific/Norfolk", "", TimeZone.Pacific_Norfolk),
                                            new EnumeratedValue("Pacific/Noumea", "", TimeZone.Pacific_Noumea),
                                            new EnumeratedValue("Pacific/Pago Pago", "", TimeZone.Pacific_Pago_Pago),
                                            new EnumeratedValue("Pacific/Palau", "", TimeZone.Pacific_Palau),
                                            new EnumeratedValue("Pacific/Pitcairn", "", TimeZone.Pacific_Pitcairn),
                                            new EnumeratedValue("Pacific/Pohnpei", "", TimeZone.Pacific_Pohnpei),
                                            new EnumeratedValue("Pacific/Port Moresby", "", TimeZone.Pacific_Port_Moresby),
                                            new EnumeratedValue("Pacific/Rarotonga", "", TimeZone.Pacific_Rarotonga),
                                            new EnumeratedValue("Pacific/Saipan", "", TimeZone.Pacific_Saipan),
                                            new EnumeratedValue("Pacific/Tahiti", "", TimeZone.Pacific_Tahiti),
                                            new EnumeratedValue("Pacific/Tarawa", "", TimeZone.Pacific_Tarawa),
                                            new EnumeratedValue("Pacific/Tongatapu", "", TimeZone.Pacific_Tongatapu),
                                            new EnumeratedValue("Pacific/Wake", "", TimeZone.Pacific_Wake),
                                            new EnumeratedValue("Pacific/Wallis", "", TimeZone.Pacific_Wallis),
                                            new EnumeratedValue("WET", "", TimeZone.WET)
                                        },
                                        TimeZone.Etc_UTC)
                                }),
                            new SettingsGroupDefinition(
                                "sntp",
                                "SNTP Settings",
                                "Settings regarding SNTP.",
                                new ISettingDefinition[]
                                {
                                    new SettingDefinition(
                                        "sntp.server",
                                        "NTP server address",
                                        "The address of the NTP server.",
                                        typeof(string),
                                        null,
                                        CommonParsers.NullableAddressParser),
                                    new SettingDefinition(
                                        "sntp.pollinterval",
                                        "NTP poll interval",
                                        "The poll interval in seconds.",
                                        typeof(ushort),
                                        (ushort) 600,
                                        CommonParsers.UshortParser),
                                })
                        }
                    },
                    {
                        Category.Alarm, new[] {
                            new SettingsGroupDefinition(
                                "alarm",
                                "Global alarm settings",
                                "Link alarm settings",
                                new ISettingDefinition[] {
                                    new EnumSettingDefinition(
                                        "alarm.link",
                                        "Link Alarm",
                                        "Select option to enable/disable link alarm on ports.",
                                        typeof(LinkAlarmOperation),
                                        new[] {
                                            new EnumeratedValue("Enable on all tagged ports", string.Empty, LinkAlarmOperation.EnableOnTaggedPorts),
                                            new EnumeratedValue("Enable on all untagged ports", string.Empty, LinkAlarmOperation.EnableOnUntaggedPorts),
                                            new EnumeratedValue("Enable on all FRNT ports", string.Empty, LinkAlarmOperation.EnableOnFrntPorts),
                                            new EnumeratedValue("Enable on all RSTP ports (non Admin Edge)", string.Empty, LinkAlarmOperation.EnableOnRstpNonAdminPorts),
                                            new EnumeratedValue("Enable on all ports currently having link status up (except PC)", string.Empty, LinkAlarmOperation.EnableOnLinkUpExceptPc),
                                            new EnumeratedValue("Disable on all ports", string.Empty, LinkAlarmOperation.DisableOnAllPorts)
                                        },
                                        LinkAlarmOperation.DisableOnAllPorts
                                        ) }
                            )
                        }
                    }
                };

            // Goes through the public constructor, so the default data gets the same null check
            // and list copying as any caller's data, and the local dictionary is not kept. In the
            // time.timezone list, zone names map to TimeZone members by turning slashes and spaces
            // into underscores, a hyphen into _Minus_ and a plus into _Plus_, so "Etc/GMT+1" maps
            // to Etc_GMT_Plus_1 and "Africa/Porto-Novo" to Africa_Porto_Minus_Novo. That setting
            // defaults to Etc_UTC. TimeZone resolves to a type in this namespace or an enclosing
            // one, which C# prefers over System.TimeZone from the using System directive.
            s_defaultSchema = new Schema(schema);
        }

        #endregion

        /// <summary>
        /// Accepts any sequence of category pairs, such as a Dictionary like the default data, and
        /// copies it into m_settings. An empty sequence gives a schema with no categories. A null
        /// group sequence for some category makes ToList throw ArgumentNullException, and a
        /// repeated category makes ToDictionary throw ArgumentException; in either case no schema
        /// is created.
        /// </summary>
        public Schema(IEnumerable<KeyValuePair<Category, IEnumerable<ISettingsGroupDefinition>>> settings)
        {
            // Rejects null up front with the name of this parameter, so the exception names
            // settings and does not come from inside ToDictionary under LINQ's own parameter name.
            if (settings == null)
                throw new ArgumentNullException("settings");

            // ToList reads each group sequence exactly once, here, so lazy sequences are not
            // re-evaluated later. The cast is needed because ToList returns
            // List<ISettingsGroupDefinition>. Without it, ToDictionary would infer a
            // Dictionary<Category, List<...>>, which cannot be assigned to IDictionary<Category,
            // IList<...>> because IDictionary is invariant in its value type. Example: the Time
            // pair in the default data, holding a two-element array, becomes the key Time with a
            // List of those same two groups.
            m_settings =
                settings.ToDictionary(
                    kv => kv.Key,
                    // Convert IEnumerable<SettingsGroup> to List<SettingsGroup>
                    kv => (IList<ISettingsGroupDefinition>) kv.Value.ToList());
        }

        /// <summary>
        /// Returns a collection of Category -> IEnumerable of SettingsGroup
        /// </summary>
        public IEnumerable<KeyValuePair<Category, IEnumerable<ISettingsGroupDefinition>>> CategorizedGroupedSettings
        {
            // Built lazily by Select: each enumeration walks m_settings again and wraps each
            // stored list in a new pair typed as IEnumerable, without copying the lists. The pairs
            // come out in the dictionary's enumeration order, which Dictionary does not promise
            // will match the order the categories were supplied in. For the default schema this
            // yields four pairs, one per category, and the Time pair holds two groups.
            get { return m_settings.Select(kv => new KeyValuePair<Category, IEnumerable<ISettingsGroupDefinition>>(kv.Key, kv.Value)); }
        }

        /// <summary>
        /// The schema that all products must at least contain
        /// </summary>
        public static ISchema DefaultSchema
        {
            // Returns the single instance made in the static constructor, so every call gets the
            // same object. If no other use of the type has happened yet, this access is what runs
            // the static constructor.
            get { return s_defaultSchema; }
        }
    }
}
