/*
 * Issues a timezone setting through a path-based command session. Execute first checks that the
 * session is at the root path and enters /config/system. It then sends one timezone command, whose
 * argument MapToString builds from the TimeZone value. Finally it leaves both levels and checks
 * that it is back at the root. MapToString turns each listed TimeZone enum value into its tz
 * database name, such as Europe_Berlin into "Europe/Berlin", and throws ArgumentException for any
 * other value. The finally block reads Session.CurrentContext.Path and calls AbortContext while
 * the session still sits at /config/system or /config, so a failure partway through still runs
 * that unwinding before the exception propagates.
 */
using System;
using DorroZa.Common;
using TimeZone = DorroZa.Common.TimeZone;

namespace DorroZa.Cli.TaldeVik.Commands
{
    /// <summary>
    /// A Command subclass that carries one timezone choice, fixed at construction, and applies it
    /// when Execute runs; the context helpers and Session it calls are inherited members, not
    /// defined here.
    /// </summary>
    public class SetTimeZoneConfiguration : Command
    {
        /// <summary>
        /// Because of the alias near the top of the file, this type is DorroZa.Common.TimeZone, not
        /// System.TimeZone, which the using System directive would otherwise also bring into scope.
        /// The property has no setter, so the value cannot change between construction and Execute.
        /// </summary>
        public TimeZone TimeZone { get; }

        /// <summary>
        /// The constructor stores the value without checking it, so a TimeZone value with no case
        /// in MapToString is accepted here and only fails later, inside Execute, when the command
        /// text is built.
        /// </summary>
        public SetTimeZoneConfiguration(TimeZone timeZone)
        {
            TimeZone = timeZone;
        }
        /// <summary>
        /// The steps must run in this order. The root check comes first, then the move into
        /// /config/system, then the command, then two EndContext calls that climb one level each.
        /// Going by the checks after each EndContext, the single GoToContext call opens two levels:
        /// /config and then /config/system. That is why two EndContext calls are needed to get back
        /// to "/".
        /// </summary>
        public override void Execute()
        {
            // Precondition: the session must be at the root path "/" before anything changes. The
            // later check for "/" then compares the end state against this same starting point.
            ContextMustBe("/");

            // This call sits before the try, so if it fails, the finally block below does not run,
            // and no AbortContext call is made for whatever it may have opened.
            GoToContext("/config/system");
            // Everything from here on is covered by the finally block. An exception from
            // MapToString, ExecNoOutput, EndContext or ContextMustBe therefore still reaches the
            // path checks that abort open contexts.
            try
            {
                // MapToString is evaluated while the interpolated string is built, before
                // ExecNoOutput is called. For example, TimeZone.America_New_York yields the
                // command text "timezone America/New_York". An unlisted value throws
                // ArgumentException at this point, so no command is sent, and the finally block
                // then unwinds /config/system and /config.
                ExecNoOutput($"timezone {MapToString(TimeZone)}");

                // Closes the system level; the check below expects this to leave the session at
                // /config. Skipping this call would make that check compare against /config/system
                // instead.
                EndContext();

                // The current menu tree structure has no parentcontext('/config/'), so this syntax gives an absolute path.
                ContextMustBe("/config");
                // The second EndContext climbs from /config to the root. After it, the path check
                // confirms the session ended exactly where the first check in Execute required it
                // to start.
                EndContext();

                // When this check passes, the path is "/", so neither condition in the finally
                // block matches and the cleanup does nothing on the normal path.
                ContextMustBe("/");

            }
            finally
            {
                // The deepest path is tested first on purpose. The two ifs run one after the
                // other, and the second reads the path again. So if aborting /config/system leaves
                // the session at /config, the second block also runs and aborts that level. Trace:
                // a throw at the timezone command leaves the path at /config/system, so the first
                // block runs; if the path is then /config, the second block runs too.
                if (Session.CurrentContext.Path == "/config/system")
                {
                    // This runs only when the failure happened before the first EndContext
                    // finished, for example in MapToString or in the timezone command.
                    AbortContext();
                }
                // This runs both when the first block has just climbed to /config and when the
                // failure came after the first EndContext but before the second one finished.
                if (Session.CurrentContext.Path == "/config")
                {
                    // Any path other than /config/system and /config, including "/" and any
                    // unexpected path, is left alone by this finally block.
                    AbortContext();
                }
            }
        }

        /// <summary>
        /// A private lookup that turns an enum value into the exact string the timezone command
        /// receives. The table is written out by hand because member names cannot be converted
        /// mechanically. America_Los_Angeles becomes "America/Los_Angeles", with one slash, while
        /// America_Argentina_Buenos_Aires becomes "America/Argentina/Buenos_Aires", with two. So
        /// which underscores become slashes depends on the name. Every new TimeZone member needs a
        /// matching case here, or Execute throws.
        /// </summary>
        string MapToString(TimeZone timeZone)
        {
            // The case order has no effect on the result, since each case is a distinct constant
            // and returns at once. Cases are grouped by region prefix, which makes it easier to
            // see whether a member is missing.
            switch (timeZone)
            {
                // In the usual form, the first underscore after the region becomes "/" and the
                // underscores inside the city name stay as they are. For example,
                // Africa_Addis_Ababa maps to "Africa/Addis_Ababa".
                case TimeZone.Africa_Abidjan: return "Africa/Abidjan";
                case TimeZone.Africa_Accra: return "Africa/Accra";
                case TimeZone.Africa_Addis_Ababa: return "Africa/Addis_Ababa";
                case TimeZone.Africa_Algiers: return "Africa/Algiers";
                case TimeZone.Africa_Asmara: return "Africa/Asmara";
                case TimeZone.Africa_Bamako: return "Africa/Bamako";
                case TimeZone.Africa_Bangui: return "Africa/Bangui";
                case TimeZone.Africa_Banjul: return "Africa/Banjul";
                case TimeZone.Africa_Bissau: return "Africa/Bissau";
                case TimeZone.Africa_Blantyre: return "Africa/Blantyre";
                case TimeZone.Africa_Brazzaville: return "Africa/Brazzaville";
                case TimeZone.Africa_Bujumbura: return "Africa/Bujumbura";
                case TimeZone.Africa_Cairo: return "Africa/Cairo";
                case TimeZone.Africa_Casablanca: return "Africa/Casablanca";
                case TimeZone.Africa_Ceuta: return "Africa/Ceuta";
                case TimeZone.Africa_Conakry: return "Africa/Conakry";
                case TimeZone.Africa_Dakar: return "Africa/Dakar";
                case TimeZone.Africa_Dar_es_Salaam: return "Africa/Dar_es_Salaam";
                case TimeZone.Africa_Djibouti: return "Africa/Djibouti";
                case TimeZone.Africa_Douala: return "Africa/Douala";
                case TimeZone.Africa_El_Aaiun: return "Africa/El_Aaiun";
                case TimeZone.Africa_Freetown: return "Africa/Freetown";
                case TimeZone.Africa_Gaborone: return "Africa/Gaborone";
                case TimeZone.Africa_Harare: return "Africa/Harare";
                case TimeZone.Africa_Johannesburg: return "Africa/Johannesburg";
                case TimeZone.Africa_Juba: return "Africa/Juba";
                case TimeZone.Africa_Kampala: return "Africa/Kampala";
                case TimeZone.Africa_Khartoum: return "Africa/Khartoum";
                case TimeZone.Africa_Kigali: return "Africa/Kigali";
                case TimeZone.Africa_Kinshasa: return "Africa/Kinshasa";
                case TimeZone.Africa_Lagos: return "Africa/Lagos";
                case TimeZone.Africa_Libreville: return "Africa/Libreville";
                case TimeZone.Africa_Lome: return "Africa/Lome";
                case TimeZone.Africa_Luanda: return "Africa/Luanda";
                case TimeZone.Africa_Lubumbashi: return "Africa/Lubumbashi";
                case TimeZone.Africa_Lusaka: return "Africa/Lusaka";
                case TimeZone.Africa_Malabo: return "Africa/Malabo";
                case TimeZone.Africa_Maputo: return "Africa/Maputo";
                case TimeZone.Africa_Maseru: return "Africa/Maseru";
                case TimeZone.Africa_Mbabane: return "Africa/Mbabane";
                case TimeZone.Africa_Mogadishu: return "Africa/Mogadishu";
                case TimeZone.Africa_Monrovia: return "Africa/Monrovia";
                case TimeZone.Africa_Nairobi: return "Africa/Nairobi";
                case TimeZone.Africa_Ndjamena: return "Africa/Ndjamena";
                case TimeZone.Africa_Niamey: return "Africa/Niamey";
                case TimeZone.Africa_Nouakchott: return "Africa/Nouakchott";
                case TimeZone.Africa_Ouagadougou: return "Africa/Ouagadougou";
                // The _Minus_ part of a member name stands for a hyphen in the tz name, since C#
                // identifiers cannot contain one. Here Africa_Porto_Minus_Novo maps to
                // "Africa/Porto-Novo".
                case TimeZone.Africa_Porto_Minus_Novo: return "Africa/Porto-Novo";
                case TimeZone.Africa_Sao_Tome: return "Africa/Sao_Tome";
                case TimeZone.Africa_Tripoli: return "Africa/Tripoli";
                case TimeZone.Africa_Tunis: return "Africa/Tunis";
                case TimeZone.Africa_Windhoek: return "Africa/Windhoek";
                case TimeZone.America_Adak: return "America/Adak";
                case TimeZone.America_Anchorage: return "America/Anchorage";
                case TimeZone.America_Anguilla: return "America/Anguilla";
                case TimeZone.America_Antigua: return "America/Antigua";
                case TimeZone.America_Araguaina: return "America/Araguaina";
                // Some names have three segments. Here both the region underscore and the
                // Argentina underscore become slashes, while the underscore in Buenos_Aires stays,
                // giving "America/Argentina/Buenos_Aires".
                case TimeZone.America_Argentina_Buenos_Aires: return "America/Argentina/Buenos_Aires";
                case TimeZone.America_Argentina_Catamarca: return "America/Argentina/Catamarca";
                case TimeZone.America_Argentina_Cordoba: return "America/Argentina/Cordoba";
                case TimeZone.America_Argentina_Jujuy: return "America/Argentina/Jujuy";
                case TimeZone.America_Argentina_La_Rioja: return "America/Argentina/La_Rioja";
                case TimeZone.America_Argentina_Mendoza: return "America/Argentina/Mendoza";
                case TimeZone.America_Argentina_Rio_Gallegos: return "America/Argentina/Rio_Gallegos";
                case TimeZone.America_Argentina_Salta: return "America/Argentina/Salta";
                case TimeZone.America_Argentina_San_Juan: return "America/Argentina/San_Juan";
                case TimeZone.America_Argentina_San_Luis: return "America/Argentina/San_Luis";
                case TimeZone.America_Argentina_Tucuman: return "America/Argentina/Tucuman";
                case TimeZone.America_Argentina_Ushuaia: return "America/Argentina/Ushuaia";
                case TimeZone.America_Aruba: return "America/Aruba";
                case TimeZone.America_Asuncion: return "America/Asuncion";
                case TimeZone.America_Atikokan: return "America/Atikokan";
                case TimeZone.America_Bahia: return "America/Bahia";
                case TimeZone.America_Bahia_Banderas: return "America/Bahia_Banderas";
                case TimeZone.America_Barbados: return "America/Barbados";
                case TimeZone.America_Belem: return "America/Belem";
                case TimeZone.America_Belize: return "America/Belize";
                case TimeZone.America_Blanc_Minus_Sablon: return "America/Blanc-Sablon";
                case TimeZone.America_Boa_Vista: return "America/Boa_Vista";
                case TimeZone.America_Bogota: return "America/Bogota";
                case TimeZone.America_Boise: return "America/Boise";
                case TimeZone.America_Cambridge_Bay: return "America/Cambridge_Bay";
                case TimeZone.America_Campo_Grande: return "America/Campo_Grande";
                case TimeZone.America_Cancun: return "America/Cancun";
                case TimeZone.America_Caracas: return "America/Caracas";
                case TimeZone.America_Cayenne: return "America/Cayenne";
                case TimeZone.America_Cayman: return "America/Cayman";
                case TimeZone.America_Chicago: return "America/Chicago";
                case TimeZone.America_Chihuahua: return "America/Chihuahua";
                case TimeZone.America_Costa_Rica: return "America/Costa_Rica";
                case TimeZone.America_Creston: return "America/Creston";
                case TimeZone.America_Cuiaba: return "America/Cuiaba";
                case TimeZone.America_Curacao: return "America/Curacao";
                case TimeZone.America_Danmarkshavn: return "America/Danmarkshavn";
                case TimeZone.America_Dawson: return "America/Dawson";
                case TimeZone.America_Dawson_Creek: return "America/Dawson_Creek";
                case TimeZone.America_Denver: return "America/Denver";
                case TimeZone.America_Detroit: return "America/Detroit";
                case TimeZone.America_Dominica: return "America/Dominica";
                case TimeZone.America_Edmonton: return "America/Edmonton";
                case TimeZone.America_Eirunepe: return "America/Eirunepe";
                case TimeZone.America_El_Salvador: return "America/El_Salvador";
                case TimeZone.America_Fortaleza: return "America/Fortaleza";
                case TimeZone.America_Glace_Bay: return "America/Glace_Bay";
                case TimeZone.America_Godthab: return "America/Godthab";
                case TimeZone.America_Goose_Bay: return "America/Goose_Bay";
                case TimeZone.America_Grand_Turk: return "America/Grand_Turk";
                case TimeZone.America_Grenada: return "America/Grenada";
                case TimeZone.America_Guadeloupe: return "America/Guadeloupe";
                case TimeZone.America_Guatemala: return "America/Guatemala";
                case TimeZone.America_Guayaquil: return "America/Guayaquil";
                case TimeZone.America_Guyana: return "America/Guyana";
                case TimeZone.America_Halifax: return "America/Halifax";
                case TimeZone.America_Havana: return "America/Havana";
                case TimeZone.America_Hermosillo: return "America/Hermosillo";
                // The Indiana group also has three segments, and Tell_City keeps its inner
                // underscore, giving "America/Indiana/Tell_City".
                case TimeZone.America_Indiana_Indianapolis: return "America/Indiana/Indianapolis";
                case TimeZone.America_Indiana_Knox: return "America/Indiana/Knox";
                case TimeZone.America_Indiana_Marengo: return "America/Indiana/Marengo";
                case TimeZone.America_Indiana_Petersburg: return "America/Indiana/Petersburg";
                case TimeZone.America_Indiana_Tell_City: return "America/Indiana/Tell_City";
                case TimeZone.America_Indiana_Vevay: return "America/Indiana/Vevay";
                case TimeZone.America_Indiana_Vincennes: return "America/Indiana/Vincennes";
                case TimeZone.America_Indiana_Winamac: return "America/Indiana/Winamac";
                case TimeZone.America_Inuvik: return "America/Inuvik";
                case TimeZone.America_Iqaluit: return "America/Iqaluit";
                case TimeZone.America_Jamaica: return "America/Jamaica";
                case TimeZone.America_Juneau: return "America/Juneau";
                // The Kentucky names follow the same three-segment pattern, mapping to
                // "America/Kentucky/Louisville" and "America/Kentucky/Monticello".
                case TimeZone.America_Kentucky_Louisville: return "America/Kentucky/Louisville";
                case TimeZone.America_Kentucky_Monticello: return "America/Kentucky/Monticello";
                case TimeZone.America_La_Paz: return "America/La_Paz";
                case TimeZone.America_Lima: return "America/Lima";
                case TimeZone.America_Los_Angeles: return "America/Los_Angeles";
                case TimeZone.America_Maceio: return "America/Maceio";
                case TimeZone.America_Managua: return "America/Managua";
                case TimeZone.America_Manaus: return "America/Manaus";
                case TimeZone.America_Martinique: return "America/Martinique";
                case TimeZone.America_Matamoros: return "America/Matamoros";
                case TimeZone.America_Mazatlan: return "America/Mazatlan";
                case TimeZone.America_Menominee: return "America/Menominee";
                case TimeZone.America_Merida: return "America/Merida";
                case TimeZone.America_Metlakatla: return "America/Metlakatla";
                case TimeZone.America_Mexico_City: return "America/Mexico_City";
                case TimeZone.America_Miquelon: return "America/Miquelon";
                case TimeZone.America_Moncton: return "America/Moncton";
                case TimeZone.America_Monterrey: return "America/Monterrey";
                case TimeZone.America_Montevideo: return "America/Montevideo";
                case TimeZone.America_Montreal: return "America/Montreal";
                case TimeZone.America_Montserrat: return "America/Montserrat";
                case TimeZone.America_Nassau: return "America/Nassau";
                case TimeZone.America_New_York: return "America/New_York";
                case TimeZone.America_Nipigon: return "America/Nipigon";
                case TimeZone.America_Nome: return "America/Nome";
                case TimeZone.America_Noronha: return "America/Noronha";
                // New_Salem keeps its underscore while the two underscores in front of it become
                // slashes, giving "America/North_Dakota/New_Salem".
                case TimeZone.America_North_Dakota_Beulah: return "America/North_Dakota/Beulah";
                case TimeZone.America_North_Dakota_Center: return "America/North_Dakota/Center";
                case TimeZone.America_North_Dakota_New_Salem: return "America/North_Dakota/New_Salem";
                case TimeZone.America_Ojinaga: return "America/Ojinaga";
                case TimeZone.America_Panama: return "America/Panama";
                case TimeZone.America_Pangnirtung: return "America/Pangnirtung";
                case TimeZone.America_Paramaribo: return "America/Paramaribo";
                case TimeZone.America_Phoenix: return "America/Phoenix";
                // One name can contain two hyphens. Both _Minus_ parts become "-", while the
                // region separator becomes "/", giving "America/Port-au-Prince".
                case TimeZone.America_Port_Minus_au_Minus_Prince: return "America/Port-au-Prince";
                case TimeZone.America_Port_of_Spain: return "America/Port_of_Spain";
                case TimeZone.America_Porto_Velho: return "America/Porto_Velho";
                case TimeZone.America_Puerto_Rico: return "America/Puerto_Rico";
                case TimeZone.America_Rainy_River: return "America/Rainy_River";
                case TimeZone.America_Rankin_Inlet: return "America/Rankin_Inlet";
                case TimeZone.America_Recife: return "America/Recife";
                case TimeZone.America_Regina: return "America/Regina";
                case TimeZone.America_Resolute: return "America/Resolute";
                case TimeZone.America_Rio_Branco: return "America/Rio_Branco";
                case TimeZone.America_Santa_Isabel: return "America/Santa_Isabel";
                case TimeZone.America_Santarem: return "America/Santarem";
                case TimeZone.America_Santiago: return "America/Santiago";
                case TimeZone.America_Santo_Domingo: return "America/Santo_Domingo";
                case TimeZone.America_Sao_Paulo: return "America/Sao_Paulo";
                case TimeZone.America_Scoresbysund: return "America/Scoresbysund";
                case TimeZone.America_Sitka: return "America/Sitka";
                case TimeZone.America_St_Johns: return "America/St_Johns";
                case TimeZone.America_St_Kitts: return "America/St_Kitts";
                case TimeZone.America_St_Lucia: return "America/St_Lucia";
                case TimeZone.America_St_Thomas: return "America/St_Thomas";
                case TimeZone.America_St_Vincent: return "America/St_Vincent";
                case TimeZone.America_Swift_Current: return "America/Swift_Current";
                case TimeZone.America_Tegucigalpa: return "America/Tegucigalpa";
                case TimeZone.America_Thule: return "America/Thule";
                case TimeZone.America_Thunder_Bay: return "America/Thunder_Bay";
                case TimeZone.America_Tijuana: return "America/Tijuana";
                case TimeZone.America_Toronto: return "America/Toronto";
                case TimeZone.America_Tortola: return "America/Tortola";
                case TimeZone.America_Vancouver: return "America/Vancouver";
                case TimeZone.America_Whitehorse: return "America/Whitehorse";
                case TimeZone.America_Winnipeg: return "America/Winnipeg";
                case TimeZone.America_Yakutat: return "America/Yakutat";
                case TimeZone.America_Yellowknife: return "America/Yellowknife";
                case TimeZone.Antarctica_Casey: return "Antarctica/Casey";
                case TimeZone.Antarctica_Davis: return "Antarctica/Davis";
                // Capital letters are kept exactly as they appear in the member name, giving
                // "Antarctica/DumontDUrville", with no case change.
                case TimeZone.Antarctica_DumontDUrville: return "Antarctica/DumontDUrville";
                case TimeZone.Antarctica_Macquarie: return "Antarctica/Macquarie";
                case TimeZone.Antarctica_Mawson: return "Antarctica/Mawson";
                case TimeZone.Antarctica_McMurdo: return "Antarctica/McMurdo";
                case TimeZone.Antarctica_Palmer: return "Antarctica/Palmer";
                case TimeZone.Antarctica_Rothera: return "Antarctica/Rothera";
                case TimeZone.Antarctica_Syowa: return "Antarctica/Syowa";
                case TimeZone.Antarctica_Vostok: return "Antarctica/Vostok";
                case TimeZone.Asia_Aden: return "Asia/Aden";
                case TimeZone.Asia_Almaty: return "Asia/Almaty";
                case TimeZone.Asia_Amman: return "Asia/Amman";
                case TimeZone.Asia_Anadyr: return "Asia/Anadyr";
                case TimeZone.Asia_Aqtau: return "Asia/Aqtau";
                case TimeZone.Asia_Aqtobe: return "Asia/Aqtobe";
                case TimeZone.Asia_Ashgabat: return "Asia/Ashgabat";
                case TimeZone.Asia_Baghdad: return "Asia/Baghdad";
                case TimeZone.Asia_Bahrain: return "Asia/Bahrain";
                case TimeZone.Asia_Baku: return "Asia/Baku";
                case TimeZone.Asia_Bangkok: return "Asia/Bangkok";
                case TimeZone.Asia_Beirut: return "Asia/Beirut";
                case TimeZone.Asia_Bishkek: return "Asia/Bishkek";
                case TimeZone.Asia_Brunei: return "Asia/Brunei";
                case TimeZone.Asia_Choibalsan: return "Asia/Choibalsan";
                case TimeZone.Asia_Chongqing: return "Asia/Chongqing";
                case TimeZone.Asia_Colombo: return "Asia/Colombo";
                case TimeZone.Asia_Damascus: return "Asia/Damascus";
                case TimeZone.Asia_Dhaka: return "Asia/Dhaka";
                case TimeZone.Asia_Dili: return "Asia/Dili";
                case TimeZone.Asia_Dubai: return "Asia/Dubai";
                case TimeZone.Asia_Dushanbe: return "Asia/Dushanbe";
                case TimeZone.Asia_Gaza: return "Asia/Gaza";
                case TimeZone.Asia_Harbin: return "Asia/Harbin";
                case TimeZone.Asia_Hebron: return "Asia/Hebron";
                case TimeZone.Asia_Ho_Chi_Minh: return "Asia/Ho_Chi_Minh";
                case TimeZone.Asia_Hong_Kong: return "Asia/Hong_Kong";
                case TimeZone.Asia_Hovd: return "Asia/Hovd";
                case TimeZone.Asia_Irkutsk: return "Asia/Irkutsk";
                case TimeZone.Asia_Jakarta: return "Asia/Jakarta";
                case TimeZone.Asia_Jayapura: return "Asia/Jayapura";
                case TimeZone.Asia_Jerusalem: return "Asia/Jerusalem";
                case TimeZone.Asia_Kabul: return "Asia/Kabul";
                case TimeZone.Asia_Kamchatka: return "Asia/Kamchatka";
                case TimeZone.Asia_Karachi: return "Asia/Karachi";
                case TimeZone.Asia_Kashgar: return "Asia/Kashgar";
                case TimeZone.Asia_Kathmandu: return "Asia/Kathmandu";
                case TimeZone.Asia_Khandyga: return "Asia/Khandyga";
                case TimeZone.Asia_Kolkata: return "Asia/Kolkata";
                case TimeZone.Asia_Krasnoyarsk: return "Asia/Krasnoyarsk";
                case TimeZone.Asia_Kuala_Lumpur: return "Asia/Kuala_Lumpur";
                case TimeZone.Asia_Kuching: return "Asia/Kuching";
                case TimeZone.Asia_Kuwait: return "Asia/Kuwait";
                case TimeZone.Asia_Macau: return "Asia/Macau";
                case TimeZone.Asia_Magadan: return "Asia/Magadan";
                case TimeZone.Asia_Makassar: return "Asia/Makassar";
                case TimeZone.Asia_Manila: return "Asia/Manila";
                case TimeZone.Asia_Muscat: return "Asia/Muscat";
                case TimeZone.Asia_Nicosia: return "Asia/Nicosia";
                case TimeZone.Asia_Novokuznetsk: return "Asia/Novokuznetsk";
                case TimeZone.Asia_Novosibirsk: return "Asia/Novosibirsk";
                case TimeZone.Asia_Omsk: return "Asia/Omsk";
                case TimeZone.Asia_Oral: return "Asia/Oral";
                case TimeZone.Asia_Phnom_Penh: return "Asia/Phnom_Penh";
                case TimeZone.Asia_Pontianak: return "Asia/Pontianak";
                case TimeZone.Asia_Pyongyang: return "Asia/Pyongyang";
                case TimeZone.Asia_Qatar: return "Asia/Qatar";
                case TimeZone.Asia_Qyzylorda: return "Asia/Qyzylorda";
                case TimeZone.Asia_Rangoon: return "Asia/Rangoon";
                case TimeZone.Asia_Riyadh: return "Asia/Riyadh";
                case TimeZone.Asia_Sakhalin: return "Asia/Sakhalin";
                case TimeZone.Asia_Samarkand: return "Asia/Samarkand";
                case TimeZone.Asia_Seoul: return "Asia/Seoul";
                case TimeZone.Asia_Shanghai: return "Asia/Shanghai";
                case TimeZone.Asia_Singapore: return "Asia/Singapore";
                case TimeZone.Asia_Taipei: return "Asia/Taipei";
                case TimeZone.Asia_Tashkent: return "Asia/Tashkent";
                case TimeZone.Asia_Tbilisi: return "Asia/Tbilisi";
                case TimeZone.Asia_Tehran: return "Asia/Tehran";
                case TimeZone.Asia_Thimphu: return "Asia/Thimphu";
                case TimeZone.Asia_Tokyo: return "Asia/Tokyo";
                case TimeZone.Asia_Ulaanbaatar: return "Asia/Ulaanbaatar";
                case TimeZone.Asia_Urumqi: return "Asia/Urumqi";
                // The same _Minus_ rule applies here: Asia_Ust_Minus_Nera maps to "Asia/Ust-Nera".
                case TimeZone.Asia_Ust_Minus_Nera: return "Asia/Ust-Nera";
                case TimeZone.Asia_Vientiane: return "Asia/Vientiane";
                case TimeZone.Asia_Vladivostok: return "Asia/Vladivostok";
                case TimeZone.Asia_Yakutsk: return "Asia/Yakutsk";
                case TimeZone.Asia_Yekaterinburg: return "Asia/Yekaterinburg";
                case TimeZone.Asia_Yerevan: return "Asia/Yerevan";
                case TimeZone.Atlantic_Azores: return "Atlantic/Azores";
                case TimeZone.Atlantic_Bermuda: return "Atlantic/Bermuda";
                case TimeZone.Atlantic_Canary: return "Atlantic/Canary";
                case TimeZone.Atlantic_Cape_Verde: return "Atlantic/Cape_Verde";
                case TimeZone.Atlantic_Faroe: return "Atlantic/Faroe";
                case TimeZone.Atlantic_Madeira: return "Atlantic/Madeira";
                case TimeZone.Atlantic_Reykjavik: return "Atlantic/Reykjavik";
                case TimeZone.Atlantic_South_Georgia: return "Atlantic/South_Georgia";
                case TimeZone.Atlantic_St_Helena: return "Atlantic/St_Helena";
                case TimeZone.Atlantic_Stanley: return "Atlantic/Stanley";
                case TimeZone.Australia_Adelaide: return "Australia/Adelaide";
                case TimeZone.Australia_Brisbane: return "Australia/Brisbane";
                case TimeZone.Australia_Broken_Hill: return "Australia/Broken_Hill";
                case TimeZone.Australia_Currie: return "Australia/Currie";
                case TimeZone.Australia_Darwin: return "Australia/Darwin";
                case TimeZone.Australia_Eucla: return "Australia/Eucla";
                case TimeZone.Australia_Hobart: return "Australia/Hobart";
                case TimeZone.Australia_Lindeman: return "Australia/Lindeman";
                case TimeZone.Australia_Lord_Howe: return "Australia/Lord_Howe";
                case TimeZone.Australia_Melbourne: return "Australia/Melbourne";
                case TimeZone.Australia_Perth: return "Australia/Perth";
                case TimeZone.Australia_Sydney: return "Australia/Sydney";
                // A member with no region prefix maps to its own name with no slash, as CET,
                // CST6CDT, EST and EST5EDT do here, and as HST, MET, MST, MST7MDT, PST8PDT and WET
                // do further down.
                case TimeZone.CET: return "CET";
                case TimeZone.CST6CDT: return "CST6CDT";
                case TimeZone.EET: return "EET";
                case TimeZone.EST: return "EST";
                case TimeZone.EST5EDT: return "EST5EDT";
                // The Etc group holds fixed-offset names. Under the tz database convention, the
                // sign in Etc/GMT+N is the reverse of the usual one, so Etc/GMT+5 is five hours
                // behind UTC and Etc/GMT-5 is five hours ahead.
                case TimeZone.Etc_GMT: return "Etc/GMT";
                // _Plus_ in a member name becomes "+", so Etc_GMT_Plus_1 maps to "Etc/GMT+1". The
                // cases below run 1, 10, 11, 12, 2, 3 and so on, which is text order rather than
                // numeric order; this has no effect on the switch.
                case TimeZone.Etc_GMT_Plus_1: return "Etc/GMT+1";
                case TimeZone.Etc_GMT_Plus_10: return "Etc/GMT+10";
                case TimeZone.Etc_GMT_Plus_11: return "Etc/GMT+11";
                case TimeZone.Etc_GMT_Plus_12: return "Etc/GMT+12";
                case TimeZone.Etc_GMT_Plus_2: return "Etc/GMT+2";
                case TimeZone.Etc_GMT_Plus_3: return "Etc/GMT+3";
                case TimeZone.Etc_GMT_Plus_4: return "Etc/GMT+4";
                case TimeZone.Etc_GMT_Plus_5: return "Etc/GMT+5";
                case TimeZone.Etc_GMT_Plus_6: return "Etc/GMT+6";
                case TimeZone.Etc_GMT_Plus_7: return "Etc/GMT+7";
                case TimeZone.Etc_GMT_Plus_8: return "Etc/GMT+8";
                case TimeZone.Etc_GMT_Plus_9: return "Etc/GMT+9";
                // _Minus_ becomes "-" here as well, so Etc_GMT_Minus_1 maps to "Etc/GMT-1". The
                // Minus series goes up to 14, while the Plus series above stops at 12.
                case TimeZone.Etc_GMT_Minus_1: return "Etc/GMT-1";
                case TimeZone.Etc_GMT_Minus_10: return "Etc/GMT-10";
                case TimeZone.Etc_GMT_Minus_11: return "Etc/GMT-11";
                case TimeZone.Etc_GMT_Minus_12: return "Etc/GMT-12";
                // Etc_GMT_Minus_13 and Etc_GMT_Minus_14 have no Plus counterparts in this table.
                case TimeZone.Etc_GMT_Minus_13: return "Etc/GMT-13";
                case TimeZone.Etc_GMT_Minus_14: return "Etc/GMT-14";
                case TimeZone.Etc_GMT_Minus_2: return "Etc/GMT-2";
                case TimeZone.Etc_GMT_Minus_3: return "Etc/GMT-3";
                case TimeZone.Etc_GMT_Minus_4: return "Etc/GMT-4";
                case TimeZone.Etc_GMT_Minus_5: return "Etc/GMT-5";
                case TimeZone.Etc_GMT_Minus_6: return "Etc/GMT-6";
                case TimeZone.Etc_GMT_Minus_7: return "Etc/GMT-7";
                case TimeZone.Etc_GMT_Minus_8: return "Etc/GMT-8";
                case TimeZone.Etc_GMT_Minus_9: return "Etc/GMT-9";
                // Etc_UCT and Etc_UTC are separate members that map to separate strings, "Etc/UCT"
                // and "Etc/UTC". The table does not merge them into one.
                case TimeZone.Etc_UCT: return "Etc/UCT";
                case TimeZone.Etc_UTC: return "Etc/UTC";
                case TimeZone.Europe_Amsterdam: return "Europe/Amsterdam";
                case TimeZone.Europe_Andorra: return "Europe/Andorra";
                case TimeZone.Europe_Athens: return "Europe/Athens";
                case TimeZone.Europe_Belgrade: return "Europe/Belgrade";
                case TimeZone.Europe_Berlin: return "Europe/Berlin";
                case TimeZone.Europe_Brussels: return "Europe/Brussels";
                case TimeZone.Europe_Bucharest: return "Europe/Bucharest";
                case TimeZone.Europe_Budapest: return "Europe/Budapest";
                case TimeZone.Europe_Chisinau: return "Europe/Chisinau";
                case TimeZone.Europe_Copenhagen: return "Europe/Copenhagen";
                case TimeZone.Europe_Dublin: return "Europe/Dublin";
                case TimeZone.Europe_Gibraltar: return "Europe/Gibraltar";
                case TimeZone.Europe_Helsinki: return "Europe/Helsinki";
                case TimeZone.Europe_Istanbul: return "Europe/Istanbul";
                case TimeZone.Europe_Kaliningrad: return "Europe/Kaliningrad";
                case TimeZone.Europe_Kiev: return "Europe/Kiev";
                case TimeZone.Europe_Lisbon: return "Europe/Lisbon";
                case TimeZone.Europe_London: return "Europe/London";
                case TimeZone.Europe_Luxembourg: return "Europe/Luxembourg";
                case TimeZone.Europe_Madrid: return "Europe/Madrid";
                case TimeZone.Europe_Malta: return "Europe/Malta";
                case TimeZone.Europe_Minsk: return "Europe/Minsk";
                case TimeZone.Europe_Monaco: return "Europe/Monaco";
                case TimeZone.Europe_Moscow: return "Europe/Moscow";
                case TimeZone.Europe_Oslo: return "Europe/Oslo";
                case TimeZone.Europe_Paris: return "Europe/Paris";
                case TimeZone.Europe_Prague: return "Europe/Prague";
                case TimeZone.Europe_Riga: return "Europe/Riga";
                case TimeZone.Europe_Rome: return "Europe/Rome";
                case TimeZone.Europe_Samara: return "Europe/Samara";
                case TimeZone.Europe_Simferopol: return "Europe/Simferopol";
                case TimeZone.Europe_Sofia: return "Europe/Sofia";
                case TimeZone.Europe_Stockholm: return "Europe/Stockholm";
                case TimeZone.Europe_Tallinn: return "Europe/Tallinn";
                case TimeZone.Europe_Tirane: return "Europe/Tirane";
                case TimeZone.Europe_Uzhgorod: return "Europe/Uzhgorod";
                case TimeZone.Europe_Vaduz: return "Europe/Vaduz";
                case TimeZone.Europe_Vienna: return "Europe/Vienna";
                case TimeZone.Europe_Vilnius: return "Europe/Vilnius";
                case TimeZone.Europe_Volgograd: return "Europe/Volgograd";
                case TimeZone.Europe_Warsaw: return "Europe/Warsaw";
                case TimeZone.Europe_Zaporozhye: return "Europe/Zaporozhye";
                case TimeZone.Europe_Zurich: return "Europe/Zurich";
                // Factory has no region prefix and maps to its own name, just like the
                // abbreviation-style entries.
                case TimeZone.Factory: return "Factory";
                case TimeZone.HST: return "HST";
                case TimeZone.Indian_Antananarivo: return "Indian/Antananarivo";
                case TimeZone.Indian_Chagos: return "Indian/Chagos";
                case TimeZone.Indian_Christmas: return "Indian/Christmas";
                case TimeZone.Indian_Cocos: return "Indian/Cocos";
                case TimeZone.Indian_Comoro: return "Indian/Comoro";
                case TimeZone.Indian_Kerguelen: return "Indian/Kerguelen";
                case TimeZone.Indian_Mahe: return "Indian/Mahe";
                case TimeZone.Indian_Maldives: return "Indian/Maldives";
                case TimeZone.Indian_Mauritius: return "Indian/Mauritius";
                case TimeZone.Indian_Mayotte: return "Indian/Mayotte";
                case TimeZone.Indian_Reunion: return "Indian/Reunion";
                case TimeZone.MET: return "MET";
                case TimeZone.MST: return "MST";
                case TimeZone.MST7MDT: return "MST7MDT";
                case TimeZone.PST8PDT: return "PST8PDT";
                case TimeZone.Pacific_Apia: return "Pacific/Apia";
                case TimeZone.Pacific_Auckland: return "Pacific/Auckland";
                case TimeZone.Pacific_Chatham: return "Pacific/Chatham";
                case TimeZone.Pacific_Chuuk: return "Pacific/Chuuk";
                case TimeZone.Pacific_Easter: return "Pacific/Easter";
                case TimeZone.Pacific_Efate: return "Pacific/Efate";
                case TimeZone.Pacific_Enderbury: return "Pacific/Enderbury";
                case TimeZone.Pacific_Fakaofo: return "Pacific/Fakaofo";
                case TimeZone.Pacific_Fiji: return "Pacific/Fiji";
                case TimeZone.Pacific_Funafuti: return "Pacific/Funafuti";
                case TimeZone.Pacific_Galapagos: return "Pacific/Galapagos";
                case TimeZone.Pacific_Gambier: return "Pacific/Gambier";
                case TimeZone.Pacific_Guadalcanal: return "Pacific/Guadalcanal";
                case TimeZone.Pacific_Guam: return "Pacific/Guam";
                case TimeZone.Pacific_Honolulu: return "Pacific/Honolulu";
                case TimeZone.Pacific_Johnston: return "Pacific/Johnston";
                case TimeZone.Pacific_Kiritimati: return "Pacific/Kiritimati";
                case TimeZone.Pacific_Kosrae: return "Pacific/Kosrae";
                case TimeZone.Pacific_Kwajalein: return "Pacific/Kwajalein";
                case TimeZone.Pacific_Majuro: return "Pacific/Majuro";
                case TimeZone.Pacific_Marquesas: return "Pacific/Marquesas";
                case TimeZone.Pacific_Midway: return "Pacific/Midway";
                case TimeZone.Pacific_Nauru: return "Pacific/Nauru";
                case TimeZone.Pacific_Niue: return "Pacific/Niue";
                case TimeZone.Pacific_Norfolk: return "Pacific/Norfolk";
                case TimeZone.Pacific_Noumea: return "Pacific/Noumea";
                case TimeZone.Pacific_Pago_Pago: return "Pacific/Pago_Pago";
                case TimeZone.Pacific_Palau: return "Pacific/Palau";
                case TimeZone.Pacific_Pitcairn: return "Pacific/Pitcairn";
                case TimeZone.Pacific_Pohnpei: return "Pacific/Pohnpei";
                case TimeZone.Pacific_Port_Moresby: return "Pacific/Port_Moresby";
                case TimeZone.Pacific_Rarotonga: return "Pacific/Rarotonga";
                case TimeZone.Pacific_Saipan: return "Pacific/Saipan";
                case TimeZone.Pacific_Tahiti: return "Pacific/Tahiti";
                case TimeZone.Pacific_Tarawa: return "Pacific/Tarawa";
                case TimeZone.Pacific_Tongatapu: return "Pacific/Tongatapu";
                case TimeZone.Pacific_Wake: return "Pacific/Wake";
                case TimeZone.Pacific_Wallis: return "Pacific/Wallis";
                case TimeZone.WET: return "WET";
                // Any value without a case ends up here. This covers an integer cast to TimeZone
                // and a member added to the enum without a case above. The ArgumentException names
                // timeZone as the parameter. When called from Execute, it is thrown inside the
                // try, so the finally block aborts /config/system and /config before the exception
                // leaves Execute.
                default: throw new ArgumentException("Unknown timezone", nameof(timeZone));
            }
        }
    }
}
