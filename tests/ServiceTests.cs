/*
 * Integration tests for a running SOAP 1.1 web service. Each test seeds rows through the service's
 * own SQL gateway, calls one or more service methods, and checks the returned XML. P builds
 * elements in the service namespace. Call wraps them in an envelope, posts it, and returns the
 * result or the fault. Row, NonQuery, Seed and Scalar build the gateway's parameter strings. Tests
 * share the service's databases across calls, so most of them key their rows with a fresh GUID or
 * random number so they don't collide with rows from other runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace FilterWebService.Tests
{
    // Calls the service that "bash run.sh test" starts, as its client programs do: SOAP 1.1 over HTTP.
    public class ServiceTests
    {
        /// <summary>
        /// The CCSERVICE_URL environment variable overrides the local default, so the same tests
        /// can target another host.
        /// </summary>
        static readonly string Url = Environment.GetEnvironmentVariable("CCSERVICE_URL") ?? "http://127.0.0.1:8080/CCServiceMain.asmx";
        static readonly XNamespace Ns = "http://tempuri.org/";
        /// <summary>
        /// The _version string picks the database: the test at the end of
        /// SqlGatewayInsertsReadsCountsAndDeletes shows Filter reads from usewebaynet and TiB reads
        /// from tib.
        /// </summary>
        const string Filter = "version=1,Database=usewebaynet";
        const string TiB = "version=1";
        static readonly XElement Ssl = P("sslRec", P("sslUser", "My Proxy User"), P("sslPassword", "My Proxy PassWord"));
        /// <summary>
        /// Differs from Ssl only in the password; WrongProxyUserIsRefused uses it to get each
        /// method's refusal answer.
        /// </summary>
        static readonly XElement BadSsl = P("sslRec", P("sslUser", "My Proxy User"), P("sslPassword", "wrong"));

        /// <summary>
        /// Content is passed straight to XElement, so nested elements become children and numbers
        /// or strings become text.
        /// </summary>
        static XElement P(string name, params object[] content)
        {
            return new XElement(Ns + name, content);
        }

        // Posts the envelope and returns the method's result element, the fault's text, or null when the result is null.
        static XElement Call(string method, params object[] args)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // SOAP 1.1 routes by this quoted action, which is the namespace URI followed by the
            // method name.
            request.Headers.Add("SOAPAction", "\"http://tempuri.org/" + method + "\"");
            using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
            {
                // Arguments become children of the method element in the order given.
                writer.Write(new XElement(soap + "Envelope", new XElement(soap + "Body", P(method, args))));
            }
            WebResponse response;
            // A SOAP fault arrives with an HTTP error status, which throws a WebException; its
            // response is still read so the faultstring can be returned. A failure with no
            // response at all still throws.
            try
            {
                response = request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = e.Response;
            }
            using (response)
            {
                // Returns null when neither element is present. Callers that read .Value then
                // throw, so tests that expect no result use Assert.Null on Call itself.
                return XDocument.Load(response.GetResponseStream()).Descendants()
                    .FirstOrDefault(e => e.Name == Ns + (method + "Result") || e.Name.LocalName == "faultstring");
            }
        }

        /// <summary>
        /// Pairs arguments as name, value. For example, Row("?g", "a", "?t", 2) gives
        /// "?g&lt;=&gt;a?_p?t&lt;=&gt;2". An odd count throws IndexOutOfRangeException on the last
        /// name.
        /// </summary>
        static string Row(params object[] nameValues)
        {
            List<string> prms = new List<string>();
            for (int i = 0; i < nameValues.Length; i += 2)
                prms.Add(nameValues[i] + "<=>" + nameValues[i + 1]);
            return string.Join("?_p", prms);
        }

        static string NonQuery(string version, string sql, params string[] rows)
        {
            // Row strings are joined with "<value>", and each row gives one set of parameters:
            // seeding two rows later yields a count of 2.
            return Call("MySqlExecuteNonQuery", Ssl, P("_sql", sql), P("_parm", string.Join("<value>", rows)), P("_version", version)).Value;
        }

        static void Seed(string version, string sql, params string[] rows)
        {
            // The gateway answers "0" on success, "-1" when a statement fails and "-2" when the
            // credentials are refused.
            Assert.Equal("0", NonQuery(version, sql, rows));
        }

        static string Scalar(string version, string sql)
        {
            return Call("MySqlExecuteScalar", Ssl, P("_sql", sql), P("_version", version)).Value;
        }

        static string StopPageCount(string pgm)
        {
            // Counts come back as text, so callers compare strings such as "2".
            return Scalar(Filter, "select count(*) from wstoppage where pagePgm = '" + pgm + "'");
        }

        static string SqlTime(DateTime time)
        {
            // Uses a 24-hour, sortable form that the SQL inserts take as a datetime literal.
            return time.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// The table name is concatenated in, so one helper seeds both ccserverusers and
        /// ServerRegUsers. The MAC and IP values are derived from the GUID so later lookups can
        /// recognise this row.
        /// </summary>
        static void SeedServerUser(string table, string guid, int installType, DateTime stamp, DateTime installDate, int days, string disk)
        {
            Seed(Filter, "insert into " + table + " (dbGuid, dbInstallType, dbDateTimeStamp, dbinstallDate, dbLicenceDays, dbDiskSerial2, dbMacId, dbRemoteIp) values (?g, ?t, ?s, ?i, ?d, ?k, ?m, ?r)",
                Row("?g", guid, "?t", installType, "?s", SqlTime(stamp), "?i", SqlTime(installDate), "?d", days, "?k", disk, "?m", "mac-" + guid, "?r", "ip-" + guid));
        }

        static void SeedClientUser(string guid, string disk)
        {
            // Install type is fixed at 2, and the server GUID "server-" + guid is what
            // ClientUserExists is expected to return.
            Seed(Filter, "insert into ClientRegUsers (dbGuid, dbServerGuid, dbInstallType, dbDiskSerial2) values (?g, ?s, 2, ?k)", Row("?g", guid, "?s", "server-" + guid, "?k", disk));
        }

        static XElement User(string guid, string disk, int setupType, string mac = "")
        {
            return P("_Usr", P("UsGuid", guid), P("UsMacId", mac), P("usDiskSerial2", disk), P("usSetupType", setupType));
        }

        static string Field(XElement record, string name)
        {
            // Casting a missing element gives null instead of throwing, which the CheckUserExists
            // assertion relies on.
            return (string)record.Element(Ns + name);
        }

        [Fact]
        public void UpdateFilesAreListedInOrderAndFoundByName()
        {
            // A fresh GUID prefix lets the test pick out only this run's rows from the whole
            // table.
            string pgm = Guid.NewGuid().ToString();
            Seed(Filter, "insert into wversions (udVirtualName, udFileVersion, udFileSize, udRelease) values (?n, ?v, ?s, ?r)",
                Row("?n", pgm + "b", "?v", "1.0", "?s", 300, "?r", 3), Row("?n", pgm + "a", "?v", "2.0", "?s", 200, "?r", 2), Row("?n", pgm + "a", "?v", "1.0", "?s", 100, "?r", 1));

            List<XElement> files = Call("GetUpdFileList", Ssl, P("_version", "t")).Elements().ToList();
            Assert.Equal(Scalar(Filter, "select count(*) from wversions"), files.Count.ToString());
            // Rows were inserted as b, a 2.0, a 1.0 and come back as a 1.0, a 2.0, b 1.0, so the
            // list is ordered by name, then version.
            Assert.Equal(new[] { pgm + "a 1.0", pgm + "a 2.0", pgm + "b 1.0" },
                files.Where(f => Field(f, "uVirtualName").StartsWith(pgm)).Select(f => Field(f, "uVirtualName") + " " + Field(f, "uFileVersion")));

            XElement file = Call("GetFileRecByName", Ssl, P("_pgm", pgm + "b"), P("_version", "t"));
            Assert.Equal("300", Field(file, "uFileSize"));
            Assert.Equal("3", Field(file, "uRelease"));
        }

        [Fact]
        public void ServerTimeIsNow()
        {
            // The result is parsed as an xsd:dateTime in UTC and must lie within one minute of the
            // local clock.
            DateTime time = XmlConvert.ToDateTime(Call("GetSrvDteTime").Value, XmlDateTimeSerializationMode.Utc);
            Assert.InRange(time, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }

        [Fact]
        public void ValidUsersPassTheLicenceCheck()
        {
            string guid = Guid.NewGuid().ToString();
            SeedServerUser("ccserverusers", guid, 2, DateTime.Now, DateTime.Now, 30, "disk");
            SeedClientUser(guid, "disk");

            Assert.Equal("0", Call("SCheckValidUser", Ssl, User(guid, "disk", 5)).Value);
            Assert.Equal("0", Call("CheckValidUserClient", Ssl, User(guid, "disk", 1)).Value);
        }

        [Fact]
        public void LicenceCodesTellWhyAServerUserIsRefused()
        {
            string rental = Guid.NewGuid().ToString(), expired = Guid.NewGuid().ToString(), valid = Guid.NewGuid().ToString();
            // Rental: type 4, stamped 8 days ago, expected code 2. Expired: type 3, installed 31
            // days ago with 30 licence days, expected code 4. Valid: type 2, current, 30 days.
            SeedServerUser("ServerRegUsers", rental, 4, DateTime.Now.AddDays(-8), DateTime.Now, 30, "disk");
            SeedServerUser("ServerRegUsers", expired, 3, DateTime.Now, DateTime.Now.AddDays(-31), 30, "disk");
            SeedServerUser("ServerRegUsers", valid, 2, DateTime.Now, DateTime.Now, 30, "disk");

            Func<string, string, int, string> check = (guid, disk, setupType) => Call("SCheckValidUser", Ssl, User(guid, disk, setupType)).Value;
            Assert.Equal("0", check(valid, "disk", 1));
            // Code 1 covers both an unknown GUID and setup type 0; code 3 is a disk serial that
            // doesn't match the registered one.
            Assert.Equal("1", check(Guid.NewGuid().ToString(), "disk", 1));
            Assert.Equal("1", check(valid, "disk", 0));
            Assert.Equal("2", check(rental, "disk", 1));
            Assert.Equal("4", check(expired, "disk", 1));
            Assert.Equal("3", check(valid, "other disk", 1));
        }

        [Fact]
        public void UsersAreFoundByGuidAndByDiskAndMac()
        {
            string guid = Guid.NewGuid().ToString();
            // Putting the GUID in the disk serial makes a disk-and-MAC lookup match only this row.
            SeedServerUser("ServerRegUsers", guid, 2, DateTime.Now, DateTime.Now, 30, "disk-" + guid);
            SeedClientUser(guid, "disk-" + guid);

            // _fromwhere 10 looks a user up by GUID; 13 looks one up by disk serial and MAC.
            // CheckUserExists, called without sslRec, returns a record with no UsGuid.
            Assert.Equal("ip-" + guid, Field(Call("SCheckUserExists", Ssl, User(guid, "", 1), P("_fromwhere", 10)), "UsRemoteIp"));
            Assert.Equal(guid, Field(Call("SCheckUserExists", Ssl, User("", "disk-" + guid, 1, "mac-" + guid), P("_fromwhere", 13)), "UsGuid"));
            Assert.Null(Field(Call("CheckUserExists", User("", "disk-" + guid, 1, "mac-" + guid), P("_fromwhere", 13)), "UsGuid"));
            Assert.Equal("server-" + guid, Field(Call("ClientUserExists", Ssl, User(guid, "", 1), P("_fromwhere", 10)), "UsServerGuid"));
            Assert.Equal("ip-" + guid, Call("GetServerIP", Ssl, P("_guid", guid), P("usSetupType", 1), P("_version", "t")).Value);
        }

        [Fact]
        public void SqlGatewayInsertsReadsCountsAndDeletes()
        {
            string pgm = Guid.NewGuid().ToString();
            string row = Row("?p", pgm, "?t", "*datetime*", "?c", "*remoteip*");
            Seed(Filter, "insert into wstoppage (pagePgm, pagedatetime, pagehttpcode) values (?p, ?t, ?c)", row, row);

            // The reader returns XML text with one Table element per row and one child element per
            // column.
            XElement data = XElement.Parse(Call("MySqlExecuteReader", Ssl, P("_sql", "select pagedatetime, pagehttpcode from wstoppage where pagePgm = ?p"), P("_parm", Row("?p", pgm)), P("_version", Filter)).Value);
            Assert.Equal(2, data.Elements("Table").Count());
            Assert.Equal("127.0.0.1", (string)data.Element("Table").Element("pagehttpcode"));
            Assert.InRange((DateTime)data.Element("Table").Element("pagedatetime"), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            Assert.Equal("2", StopPageCount(pgm));
            Assert.Equal("0", Call("MySqlExecuteCommonQuery", Ssl, P("_sql", "delete from wstoppage where pagePgm = '" + pgm + "'"), P("_version", Filter)).Value);
            Assert.Equal("0", StopPageCount(pgm));

            // SQL database() reports which schema a version string connected to.
            Func<string, string> database = version => XElement.Parse(Call("MySqlExecuteReader", Ssl, P("_sql", "select database() as db"), P("_parm", ""), P("_version", version)).Value).Element("Table").Element("db").Value;
            Assert.Equal("usewebaynet", database(Filter));
            Assert.Equal("tib", database(TiB));
        }

        [Fact]
        public void FailedStatementIsRolledBack()
        {
            string pgm = Guid.NewGuid().ToString();
            // The second statement fails, so the call returns -1 and the first insert in the same
            // call is rolled back, leaving a count of 0.
            Assert.Equal("-1", NonQuery(Filter, "insert into wstoppage (pagePgm) values (?p); insert into nosuchtable values (?p)", Row("?p", pgm)));
            Assert.Equal("0", StopPageCount(pgm));
            // Both calls return -1 (the first has no "<=>" pair, the second starts with a row
            // naming ?x), yet the count below expects one row for this pgm, so at least one of
            // them leaves a row behind.
            Assert.Equal("-1", NonQuery(Filter, "insert into wstoppage (pagePgm) values (?p)", "?p " + pgm));
            Assert.Equal("-1", NonQuery(Filter, "insert into wstoppage (pagePgm) values (?p)", Row("?x", pgm), Row("?p", pgm)));
            Assert.Equal("1", StopPageCount(pgm));
        }

        [Fact]
        public void PagesAreReadFromBothDatabases()
        {
            string pgm = Guid.NewGuid().ToString();
            // Dating the rows 50 years ahead makes them the newest in uyarisayfasi, so GetTUrl
            // returns "new-" rather than "old-".
            DateTime newest = DateTime.Now.AddYears(50);
            Seed(TiB, "insert into uyarisayfasi (zaman, sayfa) values (?z, ?s)", Row("?z", SqlTime(newest), "?s", "new-" + pgm), Row("?z", SqlTime(newest.AddDays(-1)), "?s", "old-" + pgm));
            Seed(Filter, "insert into wstoppage (pagePgm, pagehttpcode) values (?p, ?c)", Row("?p", pgm, "?c", "stop-" + pgm));

            Assert.Equal("new-" + pgm, Field(Call("GetTUrl", Ssl, P("_pgm", pgm), P("_version", "t")), "upagehttpcode"));
            Assert.Equal("stop-" + pgm, Field(Call("GetDUrl", Ssl, P("_pgm", pgm), P("_version", "t")), "upagehttpcode"));
            // Removes the future-dated rows so they do not stay newest for later runs.
            Call("MySqlExecuteCommonQuery", Ssl, P("_sql", "delete from uyarisayfasi where sayfa like '%" + pgm + "'"), P("_version", TiB));
        }

        [Fact]
        public void UrlListsOfAVersionMapTheirTypes()
        {
            // A random high version number keeps this run's URL rows apart from any others.
            int version = new Random().Next(1000000, int.MaxValue);
            Seed(Filter, "insert into wmainurl (uSurum, uwebAdres, uCategory, utur) values (?v, ?a, ?c, ?t)",
                Row("?v", version, "?a", "e.test", "?c", 7, "?t", "E"), Row("?v", version, "?a", "u.test", "?c", 7, "?t", "U"), Row("?v", version, "?a", "s.test", "?c", 7, "?t", "S"));
            // The address is stored with a NUL character in it (char(0)); the expected "e.test"
            // and "k.test" show it comes back without that character.
            Seed(TiB, "insert into guncellemeler (guncellemeSurumNo, webAdres, tur) values (?v, concat(?a, char(0), '.test'), ?t)",
                Row("?v", version, "?a", "e", "?t", "E"), Row("?v", version, "?a", "k", "?t", "K"));

            Func<string, IEnumerable<string>> urls = method => Call(method, Ssl, P("_UrlVer", version), P("_version", "t")).Elements()
                .Select(u => Field(u, "urwebAdres") + " " + Field(u, "urType") + " " + Field(u, "urCat")).OrderBy(u => u);
            // The type letters map to numbers: E gives 1, U gives 2, S gives 3 for the main list,
            // and K gives 3 for the tib list, whose category is always 0.
            Assert.Equal(new[] { "e.test 1 7", "s.test 3 7", "u.test 2 7" }, urls("GetMainUrlByVers"));
            Assert.Equal(new[] { "e.test 1 0", "k.test 3 0" }, urls("GetTibUrlByVers"));
            // A version with no rows gives no result element at all.
            Assert.Null(Call("GetMainUrlByVers", Ssl, P("_UrlVer", version - 1), P("_version", "t")));
        }

        [Fact]
        public void WrongProxyUserIsRefused()
        {
            XElement user = User("x", "x", 1);
            // Each method refuses in its own way: no result, "1", text containing AUTH ERROR,
            // "*AUTHERROR*", "-2" or "-1".
            Assert.Null(Call("GetUpdFileList", BadSsl, P("_version", "t")));
            Assert.Equal("1", Call("SCheckValidUser", BadSsl, user).Value);
            Assert.Equal("1", Call("CheckValidUserClient", BadSsl, user).Value);
            Assert.Null(Call("ClientUserExists", BadSsl, user, P("_fromwhere", 10)));
            Assert.Contains("AUTH ERROR", Call("SCheckUserExists", BadSsl, user, P("_fromwhere", 10)).Value);
            Assert.Equal("*AUTHERROR*", Call("GetServerIP", BadSsl, P("_guid", "x"), P("usSetupType", 1), P("_version", "t")).Value);
            Assert.Contains("AUTH ERROR", Call("MySqlExecuteReader", BadSsl, P("_sql", "select 1"), P("_parm", ""), P("_version", "t")).Value);
            Assert.Equal("-2", Call("MySqlExecuteNonQuery", BadSsl, P("_sql", "select 1"), P("_parm", ""), P("_version", "t")).Value);
            Assert.Equal("-1", Call("MySqlExecuteScalar", BadSsl, P("_sql", "select 1"), P("_version", "t")).Value);
            Assert.Contains("AUTH ERROR", Call("MySqlExecuteCommonQuery", BadSsl, P("_sql", "select 1"), P("_version", "t")).Value);
            Assert.Null(Call("GetMainUrlByVers", BadSsl, P("_UrlVer", 1), P("_version", "t")));
        }

        [Fact]
        public void TripleDesAndHexGiveBackWhatTheyWereGiven()
        {
            // Both instances are built with the same arguments. Copying Key and IV across lets the
            // second one decrypt the first one's output, and the Turkish and Cyrillic text checks
            // that non-ASCII characters survive the round trip.
            WebAlvitoSecurity.TripleDesClss tripDes = new WebAlvitoSecurity.TripleDesClss(true, null, null);
            Assert.Equal("Secret 123", tripDes.DecryptString(tripDes.Encrypt("Secret 123")));
            WebAlvitoSecurity.TripleDesClss other = new WebAlvitoSecurity.TripleDesClss(true, null, null);
            other.Key = tripDes.Key;
            other.IV = tripDes.IV;
            Assert.Equal("Şifre пароль", other.DecryptString(tripDes.Encrypt("Şifre пароль")));
            // The byte values 0 and 255 cover both ends of the hex range.
            Assert.Equal(new byte[] { 0, 15, 171, 255 }, tripDes.HexToByte(tripDes.ByteToHex(new byte[] { 0, 15, 171, 255 })));
        }
    }
}
