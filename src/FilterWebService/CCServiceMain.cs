/*
 * Runs an ASP.NET ASMX web service that answers client programs from two MySQL databases.
 * Connection 1 (Filter settings) holds licence tables, update-file lists, stop pages and URL
 * lists; connection 0 (TiB settings) holds the update URL list and the warning page. Most web
 * methods first compare the caller's TSslRecord with the ProxyUser and ProxyPassWord app settings,
 * open a fresh connection per call, read only what they need and close it. Failures are logged
 * through log4net and reported as sentinel values such as null, -1, "*EXCP*" or "<=EXCEPTION=>"
 * strings rather than faults. The generic MySqlExecute* methods run caller-supplied SQL, and
 * GetUpdFileList, GetMainUrlByVers and GetTibUrlByVers call MySqlExecuteScalar first to size their
 * result arrays.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Net.Mail;
using System.ComponentModel;
using System.Threading;
using MySql.Data.MySqlClient;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;
using log4net; 

[assembly: log4net.Config.XmlConfigurator]

namespace FilterWebService
{
    /// <summary>
    /// Web service class; every public member marked [WebMethod] is exposed over SOAP, while the
    /// r-prefixed public helpers and CheckUserExists are plain methods that other methods call.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class CCServiceMain : System.Web.Services.WebService
    {
        /// <summary>
        /// One static log4net logger shared by all requests; the assembly-level XmlConfigurator
        /// attribute above makes log4net read its settings from the application configuration.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(CCServiceMain));

        public class TBinaryFile
        {
            public Byte[] uFileBinary = null;
            public long uFileSize = 0;
        }

        /// <summary>
        /// Client-side licence row returned by rClientUserExists; only the key, server key, MAC,
        /// local IP, install type and disk serial are filled, the other fields stay at their
        /// defaults.
        /// </summary>
        public class TClientRecs
        {
            /// <summary>
            /// Empty when no row matched, or the text "rClientUserExists open&lt;=EXCEPTION=&gt;"
            /// when the database could not be opened, so callers tell the three cases apart by this
            /// field.
            /// </summary>
            public string UsGuid;
            public string UsServerGuid; //* varsa
            public string UsClientName;
            public DateTime UsDateTimeStamp;
            public DateTime USUpdateDateTime;
            public string UsMacId;
            public string UsLocalIp;
            public byte UsInstallType;
            public DateTime usLastAccessDate;
            public string usNetDadiVer;
            public string usGuardVer;
            public string usComment;
            public string UsDiskSerial2;
            public string UsRemoteIp;
        }

        /// <summary>
        /// Credentials sent with each call; CheckUser compares both fields exactly with the
        /// ProxyUser and ProxyPassWord application settings.
        /// </summary>
        public class TSslRecord
        {
            public string sslUser;
            public string sslPassword;
        }

        /// <summary>
        /// Result of GetTUrl and GetDUrl; upagehttpcode is empty and upagedatetime is
        /// DateTime.MinValue when no row was found or the database failed.
        /// </summary>
        public class TStopPage
        {
            public DateTime upagedatetime;
            public string upagePgm;
            public string upagehttpcode;
        }

        /// <summary>
        /// One row of the wversions table; each string field becomes "*NONE*" and each number 0
        /// when its column cannot be read.
        /// </summary>
        public class TFileRecord
        {
            public string uFileName;
            public string uVirtualName;
            public long uFileSize;
            public string uFileVersion;
            public string uFilePath;
            public int uRelease;
            public int uFileType;
            public string uTestFileName;
            public string uTestFileVersion;
            public long uTestFileSize;
        }

        /// <summary>
        /// Used both as the query input for the licence checks (key, disk serial, MAC, setup type)
        /// and as the full row returned by rCheckUserExists.
        /// </summary>
        public class TUserRecord
        {
            public string UsUserName;
            public string UsUserPass;
            public string UsGuid;
            public DateTime UsBirthDate;
            public string UsMail;
            public string UsPhone;
            public string UsCity;
            public string UsCountry;
            public string UsAddress;
            public string UsZipCode;
            public DateTime UsDateTimeStamp;
            public DateTime USUpdateDateTime;
            public string UsMacId;
            public string UsLocalIp;
            public byte UsInstallType;
            public DateTime usLastAccessDate;
            public string usNetDadiVer;
            public string usGuardVer;
            public string usComment;
            public string usReseller;
            public byte usResellerType; //distile 0 1 perakende 2 oem
            public DateTime usSoldDate;
            public string usFaturaNo;
            public int usLicenceCount;
            public string usDiskSerial2;
            public byte usKKStatus;
            public string UsRemoteIp;
            /// <summary>
            /// Chooses which licence table a lookup uses; the mapping differs between the
            /// client-side and server-side methods, and unknown values fall back to the default
            /// table of each switch.
            /// </summary>
            public byte usSetupType;
            public DateTime UsDbInstallDate;
            public int UsUserId4Tib;
            public int UsLicenceDays;
        }

        public class TClientNames
        {
            public string ucCName ;
            public string ucGuid ;
            public DateTime UsDateTimeStamp;
        }

        /// <summary>
        /// One URL entry returned by GetMainUrlByVers and GetTibUrlByVers.
        /// </summary>
        public class TRestUrlRecs
        {
            public string urwebAdres;
            public short urCat;
            /// <summary>
            /// Numeric code made from the single-character type column: 1, 2 or 3 depending on the
            /// letter, with 1 as the fallback.
            /// </summary>
            public byte urType ;
            public string urPgm;
        }


        /// <summary>
        /// Returns true only when both user name and password match the configured proxy account; a
        /// mismatch is logged at Fatal level with the user name.
        /// </summary>
        private bool CheckUser(TSslRecord sslRec)
        { 
            // The non-short-circuit & makes both Equals calls run, so the password comparison
            // happens even when the user name already differs.
            bool ret = sslRec.sslUser.Equals(System.Configuration.ConfigurationManager.AppSettings["ProxyUser"]) & sslRec.sslPassword.Equals(System.Configuration.ConfigurationManager.AppSettings["ProxyPassWord"]);
            if (!ret) log.Fatal("Error Check User:"+ sslRec.sslUser);
            return ret;
        }


        /// <summary>
        /// Returns every wversions row ordered by virtual name and then by version text, or null
        /// when the count is below 1 or the database fails.
        /// </summary>
        [WebMethod]
        public TFileRecord[] GetUpdFileList(TSslRecord sslRec, string _version)
        {



             log.Debug("GetUpdFileList Open Connection:" + Thread.CurrentPrincipal.Identity.Name);
            
            // The count call also performs the credential check: MySqlExecuteScalar returns -1 for
            // bad credentials, so this method then returns null. The version text contains
            // "usewebaynet" after position 0, so the count runs on connection 1, the same database
            // read below.
            int vsonuc = MySqlExecuteScalar(sslRec, "select count(*) from wversions","version=0,Database=usewebaynet,Caller=GetUpdFileList");
            TFileRecord[] fRecs;
            if (vsonuc < 1) return null;

            // The array is sized from the count taken above on a separate connection, and the loop
            // below fills one slot per row read.
            fRecs = new TFileRecord[vsonuc];

            MySqlConnection con = new MySqlConnection(GetConnString(1));
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                log.Error("GetUpdFileList Open Connection:" + ex.Message+ " version :"+ _version);
                return null;
            }

            // String ordering of udFileVersion means "10" sorts before "9" within one virtual
            // name.
            string sqlQuery = "select * from wversions order by udVirtualName,udFileVersion";
            MySqlCommand comm = new MySqlCommand(sqlQuery, con);
            comm.CommandType = CommandType.Text;

            MySqlDataReader msqlReader;
            try
            {
                msqlReader = comm.ExecuteReader();
            }
            catch (Exception ex)
            {
                log.Error("GetUpdFileList msqlReader:" + ex.Message + " version :" + _version);
                comm.Dispose();
                con.Close();
                return null;
            }
            int i = 0;
            while (msqlReader.Read())
            {
                fRecs[i] = new TFileRecord();

                // Each column is read in its own try so a NULL or missing value only replaces that
                // one field with "*NONE*" or 0 instead of dropping the row.
                try
                { fRecs[i].uVirtualName = msqlReader.GetString(msqlReader.GetOrdinal("udVirtualName")); }
                catch { fRecs[i].uVirtualName = "*NONE*"; }

                try
                { fRecs[i].uFileName = msqlReader.GetString(msqlReader.GetOrdinal("udFileName")); }
                catch { fRecs[i].uFileName = "*NONE*"; }

                try
                { fRecs[i].uFileVersion = msqlReader.GetString(msqlReader.GetOrdinal("udFileVersion")); }
                catch { fRecs[i].uFileVersion = "*NONE*"; }

                try
                { fRecs[i].uFilePath = msqlReader.GetString(msqlReader.GetOrdinal("udFilePath")); }
                catch { fRecs[i].uFilePath = "*NONE*"; }


                // The size column is read as a 32-bit integer and widened into the long field.
                try
                { fRecs[i].uFileSize = msqlReader.GetInt32(msqlReader.GetOrdinal("udFileSize")); }
                catch { fRecs[i].uFileSize = 0; }

                try
                { fRecs[i].uRelease = msqlReader.GetByte(msqlReader.GetOrdinal("udRelease")); }
                catch { fRecs[i].uRelease = 0; }

                try
                { fRecs[i].uFileType = msqlReader.GetByte(msqlReader.GetOrdinal("udFileType")); }
                catch { fRecs[i].uFileType = 0; }

                try
                { fRecs[i].uTestFileName = msqlReader.GetString(msqlReader.GetOrdinal("udTestFileName")); }
                catch { fRecs[i].uTestFileName = "*NONE*"; }

                try
                { fRecs[i].uTestFileVersion = msqlReader.GetString(msqlReader.GetOrdinal("udTestFileVersion")); }
                catch { fRecs[i].uTestFileVersion = "*NONE*"; }

                try
                { fRecs[i].uTestFileSize = msqlReader.GetInt32(msqlReader.GetOrdinal("udTestFileSize")); }
                catch { fRecs[i].uTestFileSize = 0; }

                i++;

            }
            // Reader, command and connection are released in this order only on the success path;
            // the error paths above close the connection themselves.
            msqlReader.Close();
            comm.Dispose();
            con.Close();
            con.Dispose();

            return fRecs;
        }

        /// <summary>
        /// Looks up wversions rows whose udVirtualName equals _pgm (null becomes an empty string)
        /// and returns one record.
        /// </summary>
        [WebMethod]
        public TFileRecord GetFileRecByName(TSslRecord sslRec, string _pgm, string _version)
        {
            MySqlConnection con = new MySqlConnection(GetConnString(1));
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                log.Error("GetFileRecByName Open Connection:" + ex.Message + " version :" + _version);
                return null;
            }

            string sqlQuery = "select * from wversions where udVirtualName = @pgm";
            MySqlCommand comm = new MySqlCommand(sqlQuery, con);
            comm.CommandType = CommandType.Text;
            comm.Parameters.AddWithValue("@pgm", _pgm ?? "");

            MySqlDataReader msqlReader;
            try
            {
                msqlReader = comm.ExecuteReader();
            }
            catch (Exception ex)
            {
                log.Error("GetFileRecByName msqlReader:" + ex.Message + " version :" + _version);
                comm.Dispose();
                con.Close();
                return null;
            }
            // With no matching row the record comes back with uFileSize 0 and all string fields
            // null, not "*NONE*".
            TFileRecord fRec = new TFileRecord();
            fRec.uFileSize = 0;

            // Every matching row overwrites the same record, so when several rows share the name
            // the last one read is returned.
            while (msqlReader.Read())
            {
                try
                { fRec.uVirtualName = msqlReader.GetString(msqlReader.GetOrdinal("udVirtualName")); }
                catch { fRec.uVirtualName = "*NONE*"; }

                try
                { fRec.uFileName = msqlReader.GetString(msqlReader.GetOrdinal("udFileName")); }
                catch { fRec.uFileName = "*NONE*"; }

                try
                { fRec.uFileVersion = msqlReader.GetString(msqlReader.GetOrdinal("udFileVersion")); }
                catch { fRec.uFileVersion = "*NONE*"; }

                try
                { fRec.uFilePath = msqlReader.GetString(msqlReader.GetOrdinal("udFilePath")); }
                catch { fRec.uFilePath = "*NONE*"; }


                try
                { fRec.uFileSize = msqlReader.GetInt32(msqlReader.GetOrdinal("udFileSize")); }
                catch { fRec.uFileSize = 0; }

                try
                { fRec.uRelease = msqlReader.GetByte(msqlReader.GetOrdinal("udRelease")); }
                catch { fRec.uRelease = 0; }

                try
                { fRec.uFileType = msqlReader.GetByte(msqlReader.GetOrdinal("udFileType")); }
                catch { fRec.uFileType = 0; }

                try
                { fRec.uTestFileName = msqlReader.GetString(msqlReader.GetOrdinal("udTestFileName")); }
                catch { fRec.uTestFileName = "*NONE*"; }

                try
                { fRec.uTestFileVersion = msqlReader.GetString(msqlReader.GetOrdinal("udTestFileVersion")); }
                catch { fRec.uTestFileVersion = "*NONE*"; }

                try
                { fRec.uTestFileSize = msqlReader.GetInt32(msqlReader.GetOrdinal("udTestFileSize")); }
                catch { fRec.uTestFileSize = 0; }

            }
            msqlReader.Close();
            comm.Dispose();
            con.Close();
            con.Dispose();

            return fRec;
        }



        /// <summary>
        /// Returns the web server's local clock, letting clients compare their time with it.
        /// </summary>
        [WebMethod]
        public DateTime GetSrvDteTime()
        {
            return DateTime.Now ;
        }

        #region CHECK VALID USER

        /// <summary>
        /// Checks a client install against ClientRegUsers or ccclientusers by key. Returns 1 for
        /// bad credentials, database failure or unknown key, 3 when the stored disk serial differs
        /// from _Usr.usDiskSerial2, and 0 otherwise.
        /// </summary>
        [WebMethod]
        public int CheckValidUserClient(TSslRecord sslRec, TUserRecord _Usr)
        {
            int ret = 0;
            if (!CheckUser(sslRec)) return 1;

            string tablename = "";


            // Setup type 5 selects ccclientusers; 1 and every other value use ClientRegUsers. The
            // table name is inserted with String.Format because identifiers cannot be bound as
            // parameters.
            switch (_Usr.usSetupType)
            {
                case 1:
                    tablename = "ClientRegUsers";
                    break;
                case 5:
                    tablename = "ccclientusers";
                    break;
                default:
                    tablename = "ClientRegUsers";
                    break;
            }


            MySqlConnection con = new MySqlConnection(GetConnString(1));
            try
            {
                con.Open();
            }
            catch (MySqlException mySqlE)
            {
                log.Error("CheckValidUserClient Open Connection:" + mySqlE.Message + " Info:" + _Usr.usComment);
                return 1;
            }

            string sqlQuery = String.Format("select  dbInstallType,dbMacId,dbDiskSerial2  from {0} Where dbGuid = @guid", tablename);
            MySqlCommand comm = new MySqlCommand(sqlQuery, con);
            comm.CommandType = CommandType.Text;
            comm.Parameters.AddWithValue("@guid", _Usr.UsGuid ?? "");

            MySqlDataReader msqlReader;
            try
            {
            msqlReader = comm.ExecuteReader();
            }
            catch (Exception ex)
            {
                log.Error("CheckValidUserClient msqlReader:" + ex.Message + " Info:" + _Usr.usComment);
                comm.Dispose();
                con.Close();
                return 1;

            }

            try
            {
                // Only the first row for the key is examined; HasRows separates "no such key" (1)
                // from a found row.
                if (!msqlReader.HasRows)
                    ret = 1;
                else
                {
                    msqlReader.Read();

                    // CompareTo is culture-aware and case-sensitive, so any character difference
                    // in the serial yields 3; no expiry check is made on the client side.
                    if (_Usr.usDiskSerial2.CompareTo(msqlReader.GetString(msqlReader.GetOrdinal("dbDiskSerial2"))) != 0)
                        ret = 3;
                }
            }
            finally
            {
                con.Close();
            }
            return ret;
        }


        //server tarafındaki kullanıcı kontrolünü yapıyor

        [WebMethod]
        public int SCheckValidUser(TSslRecord sslRec, TUserRecord _Usr)
        {

            if (!CheckUser(sslRec))
                return 1; //user doesnt exist

            return rCheckValidUser(_Usr);

        }

        /// <summary>
        /// Server-side licence check returning 0 valid, 1 unknown key, 2 rental licence idle too
        /// long, 3 disk serial mismatch, 4 normal licence past its days. A connection or query
        /// failure also returns 0, the same code as a valid licence.
        /// </summary>
        public int rCheckValidUser(TUserRecord _Usr)
        {
            int ret = 0;
            string tablename = "";


            // Server mapping: 0 DadiRegUsers, 1 ServerRegUsers, 4 DadiFreeUsers, 5 ccserverusers,
            // anything else DadiRegUsers.
            switch (_Usr.usSetupType)
            {
                case 0:
                    tablename = "DadiRegUsers";
                    break;
                case 1:
                    tablename = "ServerRegUsers";
                    break;
                case 4:
                    tablename = "DadiFreeUsers";
                    break;
                case 5:
                    tablename = "ccserverusers";
                    break;
                default:
                    tablename = "DadiRegUsers";
                    break;
            }

            string sqlQuery = String.Format("select  dbInstallType,dbDateTimeStamp,dbMacId,dbDiskSerial2,dbinstallDate,dbLicenceDays  from {0} Where dbGuid = @guid", tablename);
            log.InfoFormat("rCheckValidUser Started for {0}", tablename);
            MySqlConnection con = new MySqlConnection(GetConnString(1));

            try
            {
                con.Open();
            }
            catch (MySqlException mySqlE)
            {
                log.Error("rCheckValidUser Open Connection:" + mySqlE.Message + " Info :" + _Usr.usComment);

                return 0;
            }


            MySqlCommand comm = new MySqlCommand(sqlQuery, con);
            comm.CommandType = CommandType.Text;
            comm.Parameters.AddWithValue("@guid", _Usr.UsGuid ?? "");

            MySqlDataReader msqlReader;
            try
            {
                msqlReader = comm.ExecuteReader();
            }
            catch (Exception ex)
            {
                log.Error("rCheckValidUser msqlReader:" + ex.Message +" Info :"+_Usr.usComment);

                comm.Dispose();
                con.Close();
                return 0;

            }
            try
            {
                if (!msqlReader.HasRows)
                {
                    ret = 1;
                }
                else
                {

                    msqlReader.Read();


                    // Install types 1, 4 and 7 are checked against last activity, types 2, 3, 5
                    // and 6 against install date plus licence days; any other type skips expiry
                    // and goes straight to the serial check.
                    byte installType = msqlReader.GetByte(msqlReader.GetOrdinal("dbInstallType"));

                    //kiralsayn ise
                    if ((installType == 1) || (installType == 4) || (installType == 7))
                    {
                        // Example: a dbDateTimeStamp eight days ago plus 7 days lies one day in
                        // the past, so the result is 2; six days ago would still pass.
                        if (msqlReader.GetDateTime(msqlReader.GetOrdinal("dbDateTimeStamp")).AddDays(7) < DateTime.Now) //1 haftadan fazla aktif olmamışşsa expired ed
                        {
                            ret = 2;
                        }
                    }
                    else //normal likans
                    {
                        if ((installType == 2) || (installType == 3) || (installType == 5) || (installType == 6))
                        {
                            // Example: dbinstallDate 40 days ago with dbLicenceDays 30 gives an
                            // end 10 days in the past, so the result is 4.
                            if (msqlReader.GetDateTime(msqlReader.GetOrdinal("dbinstallDate")).AddDays(msqlReader.GetInt32(msqlReader.GetOrdinal("dbLicenceDays"))) < DateTime.Now)
                            {
                                ret = 4;
                            }
                        }
                    }

                    //lisansı expire edilmemişşse
                    if (ret == 0)
                    {
                        // The serial is compared only when no expiry code was set, so an expired
                        // licence reports 2 or 4 even when the disk serial also differs.
                        if (_Usr.usDiskSerial2.CompareTo(msqlReader.GetString(msqlReader.GetOrdinal("dbDiskSerial2"))) != 0)
                            ret = 3;
                    }
                }
            }
            finally
            {
                con.Close();
            }

            return ret;
        }
        #endregion CHECK VALID USER

        #region clientUserexists

        /// <summary>
        /// Reads one client licence row by key (_fromwhere 10) or by disk serial (13) from the
        /// table chosen by usSetupType and copies selected columns into a TClientRecs.
        /// </summary>
        public TClientRecs rClientUserExists (TUserRecord _Usr, int _fromwhere)
        {
            TClientRecs ret = new TClientRecs();

            ret.UsGuid = "";

            MySqlConnection con = new MySqlConnection(GetConnString(1));
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                log.Error("rClientUserExists Open Connection:" + ex.Message + " pgm Info:" + _Usr.usComment);

                // This sentinel text in UsGuid is how callers learn that the connection failed,
                // since no exception is thrown for it.
                ret.UsGuid = "rClientUserExists open<=EXCEPTION=>";

                return ret;
            }


            string sqlQuery = "";
            String tableName = "";
            MySqlCommand comm = new MySqlCommand(sqlQuery, con);

            comm.CommandType = CommandType.Text;
            switch (_Usr.usSetupType)
            {
                case 1:
                    tableName = "ClientRegUsers";
                    break;
                case 5:
                    tableName = "ccclientusers";
                    break;
                default:
                    tableName = "ClientRegUsers";
                    break;
            }   

            // The command object already exists, so parameters are added here and the SQL text is
            // assigned afterwards; both must be set before ExecuteReader.
            switch (_fromwhere)
            {
                case 10:
                    sqlQuery = String.Format("select * from {0} where dbGuid = @guid",tableName);
                    comm.Parameters.AddWithValue("@guid", _Usr.UsGuid ?? "");
                    break;
                case 13:
                    sqlQuery = String.Format("select * from {0} where dbDiskSerial2 = @diskSerial",tableName);
                    comm.Parameters.AddWithValue("@diskSerial", _Usr.usDiskSerial2 ?? "");
                    break;


                // For any other value the command text becomes "NONE", which the server rejects,
                // so ExecuteReader throws and the catch below rethrows it after closing the
                // connection.
                default:
                    sqlQuery = "NONE";
                    log.Error("rClientUserExists"+_Usr.usComment + " where:" + _fromwhere);
                    break;
            }
            comm.CommandText = sqlQuery;


            MySqlDataReader msqlReader;
            try
            {
                msqlReader = comm.ExecuteReader();
            }
            catch
            {
                con.Close();
                throw;
            }
            // Only the first matching row is used; with no row UsGuid stays empty and the other
            // fields stay null or 0.
            if (msqlReader.Read())
            {

                ret.UsGuid = msqlReader.GetString(msqlReader.GetOrdinal("dbGuid"));

                try
                { ret.UsServerGuid = msqlReader.GetString(msqlReader.GetOrdinal("dbServerGuid")); }
                catch { ret.UsServerGuid = ""; }


                try
                { ret.UsMacId = msqlReader.GetString(msqlReader.GetOrdinal("dbMacId")); }
                catch { ret.UsMacId = ""; }

                try
                { ret.UsLocalIp = msqlReader.GetString(msqlReader.GetOrdinal("dbLocalIp")); }
                catch { ret.UsLocalIp = ""; }

                try
                { ret.UsInstallType = msqlReader.GetByte(msqlReader.GetOrdinal("dbInstallType")); }
                catch { ret.UsInstallType = 0; }

                try
                { ret.UsDiskSerial2 = msqlReader.GetString(msqlReader.GetOrdinal("dbDiskSerial2")); }
                catch { ret.UsDiskSerial2 = ""; }
            }

            con.Close();


            return ret;

        }

        /// <summary>
        /// Web entry for rClientUserExists; returns null for bad credentials and for any _fromwhere
        /// other than 10 or 13, so the "NONE" branch is never reached from here.
        /// </summary>
        [WebMethod]
        public TClientRecs ClientUserExists(TSslRecord sslRec, TUserRecord _Usr, int _fromwhere)
        {
            if (!CheckUser(sslRec))
            {
                return null;
            }
            switch (_fromwhere)
            {
                case 10:
                case 13:
                    return rClientUserExists(_Usr, _fromwhere);
            }

            return null;

        }
        #endregion clientUserexists


        #region SCheckUserExists

        /// <summary>
        /// Unlike the other checks, bad credentials raise an exception with the message "AUTH
        /// ERROR", which reaches the client as a SOAP fault.
        /// </summary>
        [WebMethod]
        public TUserRecord SCheckUserExists(TSslRecord sslRec, TUserRecord _Usr, int _fromwhere)
        {
            if (!CheckUser(sslRec)) throw new Exception("AUTH ERROR");
            return CheckUserExists(_Usr, _fromwhere);
        }

        /// <summary>
        /// Returns the stored dbRemoteIp of a server install: "*AUTHERROR*" for bad credentials,
        /// "*EXCP*" for database failures, "*NONE*" when the key is unknown.
        /// </summary>
        [WebMethod]
        public string GetServerIP(TSslRecord sslRec, string _guid, int usSetupType, string _version)
        {

            if (!CheckUser(sslRec)) return "*AUTHERROR*"; //user doesnt exist

            string tablename = "";
            // Setup type 5 reads ccserverusers; 1 and every other value read ServerRegUsers.
            switch (usSetupType)
            {
                case 1:
                    tablename = "ServerRegUsers";
                    break;
                case 5:
                    tablename = "ccserverusers";
                    break;
                default:
                    tablename = "ServerRegUsers";
                    break;
            }



            MySqlConnection con = new MySqlConnection(GetConnString(1));
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                log.Error("GetServerIP Open Connection:" + ex.Message+ " pgminfo:"+ _version);
                return "*EXCP*";
            }

            string sqlQuery = String.Format("select dbRemoteIp from {0} Where dbGuid = @guid", tablename);

            MySqlCommand comm = new MySqlCommand(sqlQuery, con);
            comm.CommandType = CommandType.Text;
            comm.Parameters.AddWithValue("@guid", _guid ?? "");
            string retVal = "*NONE*";

            MySqlDataReader msqlReader;
            try
            {
                msqlReader = comm.ExecuteReader();
            }
            catch (Exception ex)
            {
                con.Close();
                log.Error("GetServerIP execute reader:" + ex.Message + " pgminfo:" + _version);
                return "*EXCP*";
            }
            if (msqlReader.Read())
                retVal = msqlReader.GetString(msqlReader.GetOrdinal("dbRemoteIp"));

            con.Close();

            return retVal;
        }
        //CheckUserExists server için yazıldı
        public TUserRecord rCheckUserExists(TUserRecord _Usr, int _fromwhere)
        {


            // usSetupType is copied into the result before any query, so even the failure and
            // not-found results carry the caller's setup type.
            TUserRecord ret = new TUserRecord();
            ret.UsGuid = "";
            ret.usSetupType = _Usr.usSetupType;

            MySqlConnection con = new MySqlConnection(GetConnString(1));
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                log.Error("rCheckUserExists Open Connection:" + ex.Message + " pgminfo:" + _Usr.usComment);

                ret.UsGuid = "rCheckUserExists open<=EXCEPTION=>";

                return ret;
            }


            string sqlQuery = "";
            String tableName = "";
            MySqlCommand comm = new MySqlCommand(sqlQuery, con);
            comm.CommandType = CommandType.Text;

            switch (_Usr.usSetupType)
            {
                case 0:
                    tableName = "DadiRegUsers";
                    break;
                case 1:
                    tableName = "ServerRegUsers";
                    break;
                case 4:
                    tableName = "DadiFreeUsers";
                    break;
                case 5:
                    tableName = "ccserverusers";
                    break;
                default:
                    tableName = "DadiRegUsers";
                    break;
            }

            // 10 looks up by key; 13 needs both disk serial and MAC to match, and other values
            // fall to the "NONE" text that makes ExecuteReader throw.
            switch (_fromwhere)
            {
                case 10:
                    sqlQuery = String.Format("select * from {0} where dbGuid = @guid", tableName);
                    comm.Parameters.AddWithValue("@guid", _Usr.UsGuid ?? "");
                    break;
                case 13:
                    // Descending install type puts the highest type first; for example rows with
                    // types 2 and 5 for the same machine return the type 5 row, since only one row
                    // is read.
                    sqlQuery = String.Format("select * from {0} where dbDiskSerial2 = @diskSerial and dbMacId = @macId order by dbInstallType desc", tableName);
                    comm.Parameters.AddWithValue("@diskSerial", _Usr.usDiskSerial2 ?? "");
                    comm.Parameters.AddWithValue("@macId", _Usr.UsMacId ?? "");
                    break;

                default:
                    sqlQuery = "NONE";
                    log.Error("rCheckUserExists" + _Usr.usComment + " where:" + _fromwhere);
                    break;
            }
            comm.CommandText = sqlQuery;


            MySqlDataReader msqlReader;
            try
            {
                msqlReader = comm.ExecuteReader();
            }
            catch
            {
                con.Close();
                throw;
            }
            // Found rows are recognised by a non-empty UsGuid; dbGuid is read outside any try, so
            // an unreadable key propagates as an exception.
            if (msqlReader.Read())
            {
                ret.UsGuid = msqlReader.GetString(msqlReader.GetOrdinal("dbGuid"));

                try
                { ret.UsUserName = msqlReader.GetString(msqlReader.GetOrdinal("dbUserName")); }
                catch { ret.UsUserName = ""; }

                try
                { ret.UsUserPass = msqlReader.GetString(msqlReader.GetOrdinal("dbUserPass")); }
                catch { ret.UsUserPass = ""; }

                // Unreadable dates fall back to the current server time, except the install date
                // below which falls back to DateTime.MinValue.
                try
                { ret.UsBirthDate = msqlReader.GetDateTime(msqlReader.GetOrdinal("dbBirthDate")); }
                catch { ret.UsBirthDate = DateTime.Now; }

                try
                { ret.UsMail = msqlReader.GetString(msqlReader.GetOrdinal("dbemail")); }
                catch { ret.UsMail = ""; }

                try
                { ret.UsPhone = msqlReader.GetString(msqlReader.GetOrdinal("dbPhone")); }
                catch { ret.UsPhone = ""; }

                try
                { ret.UsCity = msqlReader.GetString(msqlReader.GetOrdinal("dbCity")); }
                catch { ret.UsCity = ""; }

                try
                { ret.UsCountry = msqlReader.GetString(msqlReader.GetOrdinal("dbCounrty")); }
                catch { ret.UsCountry = ""; }

                try
                { ret.UsAddress = msqlReader.GetString(msqlReader.GetOrdinal("dbAddress")); }
                catch { ret.UsAddress = ""; }

                try
                { ret.UsZipCode = msqlReader.GetString(msqlReader.GetOrdinal("dbZipCode")); }
                catch { ret.UsZipCode = ""; }

                try
                { ret.UsDateTimeStamp = msqlReader.GetDateTime(msqlReader.GetOrdinal("dbDateTimeStamp")); }
                catch { ret.UsDateTimeStamp = DateTime.Now; }

                try
                { ret.USUpdateDateTime = msqlReader.GetDateTime(msqlReader.GetOrdinal("dbUpdateDateTime")); }
                catch { ret.USUpdateDateTime = DateTime.Now; }

                try
                { ret.UsMacId = msqlReader.GetString(msqlReader.GetOrdinal("dbMacId")); }
                catch { ret.UsMacId = ""; }

                try
                { ret.UsLocalIp = msqlReader.GetString(msqlReader.GetOrdinal("dbLocalIp")); }
                catch { ret.UsLocalIp = ""; }

                try
                { ret.UsInstallType = msqlReader.GetByte(msqlReader.GetOrdinal("dbInstallType")); }
                catch { ret.UsInstallType = 0; }

                try
                { ret.usLicenceCount = msqlReader.GetInt32(msqlReader.GetOrdinal("dbLicenceCount")); }
                catch { ret.usLicenceCount = 0; }

                try
                { ret.usDiskSerial2 = msqlReader.GetString(msqlReader.GetOrdinal("dbDiskSerial2")); }
                catch { ret.usDiskSerial2 = ""; }

                try
                { ret.usKKStatus = msqlReader.GetByte(msqlReader.GetOrdinal("dbKKStatus")); }
                catch { ret.usKKStatus = 0; }

                try
                { ret.UsDbInstallDate = msqlReader.GetDateTime(msqlReader.GetOrdinal("dbinstallDate")); }
                catch { ret.UsDbInstallDate = DateTime.MinValue; }

                try
                { ret.UsRemoteIp = msqlReader.GetString(msqlReader.GetOrdinal("dbRemoteIp")); }
                catch { ret.UsRemoteIp = ""; }

                try
                { ret.UsUserId4Tib = msqlReader.GetInt32(msqlReader.GetOrdinal("dbUserId4Tib")); }
                catch { ret.UsUserId4Tib = 0; }

                try
                { ret.UsLicenceDays = msqlReader.GetInt32(msqlReader.GetOrdinal("dbLicenceDays")); }
                catch { ret.UsLicenceDays = 0; }

            }

            con.Close();

            return ret;

        }

        /// <summary>
        /// Dispatches only _fromwhere 10 and 13 to rCheckUserExists; other values are logged and
        /// return null.
        /// </summary>
        public TUserRecord CheckUserExists(TUserRecord _Usr, int _fromwhere)
        {

            switch (_fromwhere)
            {
                case 10:
                case 13:

                    return rCheckUserExists(_Usr, _fromwhere);


            }

            log.Error("Error CheckUserExists "+" w:"+_fromwhere+" pgm info"+ _Usr.usComment);

            return null;

        }

        #endregion SCheckUserExists

        #region MYSQL WEBMETHODS
        /// <summary>
        /// Splits a multi-row parameter string on the literal "&lt;value&gt;" and drops empty
        /// pieces; for example "A&lt;value&gt;B" gives two entries and an empty string gives none.
        /// </summary>
        string[] StrtoArray(string _param)
        {
            string[] separators = { "<value>" };

            string[] _parms = _param.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);

            return _parms;
        }

        /// <summary>
        /// Splits one parameter set on the literal "?_p", turns each non-empty piece into a
        /// TMySqlPrmItemN.TMySqlPrmItem and sorts the list with PrmSortObj before it is bound.
        /// </summary>
        ArrayList StrtoSqlParams(string _param)
        {
            ArrayList _parms = new ArrayList();

            string[] parms;

            string[] separators2 = { "?_p" };

            parms = _param.Split(separators2, System.StringSplitOptions.RemoveEmptyEntries);


            foreach (string parm in parms)
                _parms.Add(new TMySqlPrmItemN.TMySqlPrmItem(parm));

            _parms.Sort(new PrmSortObj());

            return _parms;
        }

        /// <summary>
        /// Runs caller-supplied SQL with the given parameters, fills a DataSet and returns it as
        /// XML text. Bad credentials throw "AUTH ERROR"; open and fill failures return strings
        /// ending in "&lt;=EXCEPTION=&gt;".
        /// </summary>
        [WebMethod]
        public String MySqlExecuteReader(TSslRecord sslRec, string _sql, string _parm, string _version) //fill dataset
        {
            if (!CheckUser(sslRec)) throw new Exception("AUTH ERROR");

            MySqlConnection con;

            // Connection 1 is used only when "usewebaynet" occurs after the first character of
            // _version; a string starting with it, or lacking it, uses connection 0.
            if (_version.IndexOf("usewebaynet") > 0)
                con = new MySqlConnection(GetConnString(1));
            else
                con = new MySqlConnection(GetConnString(0));


            MySqlDataAdapter adap = new MySqlDataAdapter();

            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                log.Error("MySqlExecuteReader Open Connection:" + ex.Message +" sql:"+_sql+" version :"+ _version);

                return "MySqlExecuteReader open<=EXCEPTION=>";
            }


            MySqlCommand comm = new MySqlCommand(_sql, con);
            comm.CommandType = CommandType.Text;
            ArrayList _parms = StrtoSqlParams(_parm);
            foreach (TMySqlPrmItemN.TMySqlPrmItem xParm in _parms)
            {
                MySqlParameter parm;
                // Parameter type 0 and unknown types bind the text as given, 1 parses it as a date
                // with Turkish culture rules, and 2 ignores the value and binds the caller's
                // REMOTE_ADDR from the current HTTP request.
                switch(xParm.PrmType)
                {
                    case 0:
                        parm = new MySqlParameter(xParm.Prm, xParm.Value);
                        break;
                    case 1:
                        parm = new MySqlParameter(xParm.Prm, Convert.ToDateTime(xParm.Value, new CultureInfo("tr-TR")));
                        break;
                    case 2:
                        parm = new MySqlParameter(xParm.Prm, HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"]);
                        break;
                    default:
                        parm = new MySqlParameter(xParm.Prm, xParm.Value);
                        break;
                }
                comm.Parameters.Add(parm);
            }

            adap.SelectCommand = comm;

            DataSet ds = new DataSet();


            try
            {
                adap.Fill(ds);
            }
            catch (Exception ex)
            {
                log.Error("MySqlExecuteReader :" + ex.Message + " sql:" + _sql + " version :" + _version);
                con.Close();
                return "MySqlExecuteReader fill<=EXCEPTION=>";
            }

            con.Close();


            // The DataSet is created without a name, so GetXml wraps the rows in the default
            // NewDataSet root element.
            return ds.GetXml();
        }

        /// <summary>
        /// Executes one statement once per parameter set in _parm, each set in its own transaction.
        /// Returns -2 for bad credentials, -1 when the connection fails, when no parameter set is
        /// given or when any set fails, and 0 otherwise; affected row counts are not reported.
        /// </summary>
        [WebMethod]
        public int MySqlExecuteNonQuery(TSslRecord sslRec, string _sql, string _parm, string _version)
        {
            int nRec = -1;

            if (!CheckUser(sslRec))
            {
                log.Error("MySqlExecuteNonQuery Auth Error"+_version);
                return -2;
            }

            log.InfoFormat("MySqlExecuteNonQuery Started for {0}", _sql);

            MySqlConnection con;

            if (_version.IndexOf("usewebaynet") > 0)
                con = new MySqlConnection(GetConnString(1));
            else
                con = new MySqlConnection(GetConnString(0));


            try
            {
                con.Open();
            }
            catch (MySqlException myEx)
            {
                log.Error("MySqlExecuteNonQuery Open Connection:" + myEx.Message+" sql:"+_sql + " version :" + _version);

                return -1;
            }
            try
            {
                // nRec becomes 0 only when at least one set exists; an empty _parm leaves it at -1
                // and executes nothing.
                string[] _parms = StrtoArray(_parm);
                if (_parms.Length > 0) nRec = 0;

                foreach (string parm in _parms)
                {
                    MySqlCommand comm = con.CreateCommand();
                    comm.CommandType = CommandType.Text;
                    comm.Connection = con;
                    // A new transaction is opened per set, so sets are committed independently of
                    // each other.
                    MySqlTransaction myTrans = con.BeginTransaction();
                    comm.Transaction = myTrans;
                    comm.CommandText = _sql;

                    ArrayList _prms = StrtoSqlParams(parm);

                    foreach (TMySqlPrmItemN.TMySqlPrmItem xParm in _prms)
                    {
                        MySqlParameter prm;
                        switch (xParm.PrmType)
                    {
                        case 0:
                                prm = new MySqlParameter(xParm.Prm, xParm.Value);
                        break;
                        case 1:
                            prm = new MySqlParameter(xParm.Prm, Convert.ToDateTime(xParm.Value, new CultureInfo("tr-TR")));
                        break;
                        case 2:
                                prm = new MySqlParameter(xParm.Prm, HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"]);
                        break;
                        default:
                                prm = new MySqlParameter(xParm.Prm, xParm.Value);
                        break;
                    }
                        comm.Parameters.Add(prm);

                    }
                    // A failing set is rolled back and marks the whole call -1, but the loop
                    // carries on; for example with three sets where the second fails, the first
                    // and third stay committed and the call returns -1.
                    try
                    {
                        comm.ExecuteNonQuery();
                        myTrans.Commit();
                    }
                    catch (MySqlException myEx)
                    {
                        myTrans.Rollback();
                        log.Error("MySqlExecuteNonQuery MySql:" + myEx.Message + " sql:" + _sql + " version :" + _version);
                        nRec = -1;
                    }
                    catch (Exception e)
                    {
                        myTrans.Rollback();
                        log.Error("MySqlExecuteNonQuery:" + e.Message + " sql:" + _sql + " version :" + _version);
                        nRec = -1;
                    }

                }

            }
            catch(Exception ex)
            {
                // Catches failures outside a single execution, such as parsing the parameter
                // string, and the finally block still closes the connection.
                nRec = -1;
                log.ErrorFormat("MySqlExecuteNonQuery: {0} ", ex.Message);

            }
            finally
            {

                con.Close();

            }



            return nRec;
        }

        /// <summary>
        /// Builds a connection string from a configured pattern by inserting the password, which is
        /// stored Base64-encoded and decrypted with TripleDesClss. 0 uses the TiB settings, 1 the
        /// Filter settings, and any other value returns an empty string.
        /// </summary>
        private string GetConnString(byte _what)
        {
            WebAlvitoSecurity.TripleDesClss tripDec = new WebAlvitoSecurity.TripleDesClss(false, "LrWX+VRcU233AFCuV2uoPvoIZEfCtAxh", "AocZE87Veqo=");

            string ConnstrPattern;

            switch (_what)
            {
                case 0:
                    ConnstrPattern = System.Configuration.ConfigurationManager.AppSettings["TiBConnString"];
                    return String.Format(ConnstrPattern, tripDec.DecryptString(Convert.FromBase64String(System.Configuration.ConfigurationManager.AppSettings["TiBPassWord"])));

                case 1:
                    ConnstrPattern = System.Configuration.ConfigurationManager.AppSettings["FilterConnString"];
                    return String.Format(ConnstrPattern, tripDec.DecryptString(Convert.FromBase64String(System.Configuration.ConfigurationManager.AppSettings["FilterPassWord"])));

                default:
                    return "";
            }

        }

        /// <summary>
        /// Runs unparameterised SQL and parses the first column of the first row as an int. Returns
        /// -1 for bad credentials, connection or query failures and non-numeric results, so -1
        /// cannot be told apart from a real value of -1.
        /// </summary>
        [WebMethod]
        public int MySqlExecuteScalar(TSslRecord sslRec, string _sql, string _version)
        {
            int nRec = -1;

            if (!CheckUser(sslRec))
            {
                return nRec;
            }

            MySqlConnection con;

            if (_version.IndexOf("usewebaynet") > 0)
                con = new MySqlConnection(GetConnString(1));
            else
                con = new MySqlConnection(GetConnString(0));

            try
            {
                con.Open();
            }
            catch (MySqlException myEx)
            {
                log.Error("MySqlExecuteScalar Open Connection:" + myEx.Message + " sql:"+_sql+" version :"+ _version);
                return -1;
            }
            try
            {
                MySqlCommand comm = new MySqlCommand(_sql, con);
                comm.CommandType = CommandType.Text;
                try
                {
                    // A query that returns no rows gives a null scalar; calling ToString on it
                    // throws, which the general catch turns into -1.
                    nRec = Int32.Parse(comm.ExecuteScalar().ToString());
                }
                catch (MySqlException myEx)
                {
                    log.Error("MySqlExecuteScalar MySql:" + myEx.Message + " sql:" + _sql + " version :" + _version);
                    
                    nRec = -1;
                }
                catch (Exception e)
                {
                    log.Error("MySqlExecuteScalar:" + e.Message+" sql:"+_sql+" version :"+_version);

                    nRec = -1;
                }


            }
            catch
            {
                nRec = -1;
            }
            finally
            {
                con.Close();
            }


            return nRec;
        }

        //parametresiz senteçler için kullanılıyor...
        [WebMethod]
        public int MySqlExecuteCommonQuery(TSslRecord sslRec, string _sql, string _version) //sonuç önemsenmez
        {
            // Runs an unparameterised statement and ignores its affected-row count: 0 means it
            // ran, -1 means it failed, and bad credentials throw "AUTH ERROR".
            int nRec = -1;

            if ( !CheckUser(sslRec))
            {
                throw new Exception("AUTH ERROR");
            }
            MySqlConnection con;
            if (_version.IndexOf("usewebaynet") > 0)
                con = new MySqlConnection(GetConnString(1));
            else
                con = new MySqlConnection(GetConnString(0));

            try
            {
                con.Open();
            }
            catch (MySqlException myEx)
            {
                log.Error("MySqlExecuteCommonQuery Open Connection:" + myEx.Message + " sql:" + _sql + " version :" + _version);
 
                return -1;
            }



            try
            {
                MySqlCommand comm = new MySqlCommand(_sql, con);
                comm.CommandType = CommandType.Text;
                try
                {
                    // nRec is set to 0 before execution, so a thrown exception is what moves it
                    // back to -1.
                    nRec = 0;
                    comm.ExecuteNonQuery();
                }
                catch (MySqlException myEx)
                {
                    log.Error("MySqlExecuteCommonQuery MySql:" + myEx.Message + " sql:" + _sql + " version :" + _version);
                    nRec = -1;
                }
                catch (Exception e)
                {
                    log.Error("MySqlExecuteCommonQuery:" + e.Message + " sql:" + _sql + " version :" + _version);
                    nRec = -1;
                }


            }
            catch
            {
                nRec = -1;
            }
            finally
            {
                con.Close();
            }

            return nRec;
        }
        #endregion

        /// <summary>
        /// Returns the newest entry of the warning-page table on connection 0, or an empty
        /// TStopPage when there is none or the database fails.
        /// </summary>
        [WebMethod]
        public TStopPage GetTUrl(TSslRecord sslRec, string _pgm, string _version)
        {

            TStopPage ret = new TStopPage();
            ret.upagehttpcode = "";

            MySqlConnection con = new MySqlConnection(GetConnString(0));
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                log.Error("GetTUrl Open Connection:" + ex.Message + " pgm Info:" + _version);
                return ret;

            }
            MySqlCommand comm = new MySqlCommand();
            comm.Connection = con;
            comm.CommandType = CommandType.Text;
            // Descending time with LIMIT 0,1 returns only the most recent row.
            comm.CommandText = "select zaman,sayfa from uyarisayfasi order by zaman desc LIMIT 0,1";

            MySqlDataReader msqlReader;
            try
            {
                msqlReader = comm.ExecuteReader();
            }
            catch (Exception ex)
            {
                log.Error("GetTUrl ExecuteReader:" + ex.Message + " pgm Info:" + _version);
                con.Close();
                return ret;

            }


            if (msqlReader.Read())
            {
                try
                {
                    ret.upagedatetime = msqlReader.GetDateTime(msqlReader.GetOrdinal("zaman"));
                }
                catch
                {
                    ret.upagedatetime = DateTime.MinValue;
                }
                try
                {
                    ret.upagehttpcode = msqlReader.GetString(msqlReader.GetOrdinal("sayfa"));
                }
                catch
                {
                    ret.upagehttpcode = "";
                }

            }
            con.Close();

            return ret;




        }

        /// <summary>
        /// Returns the wstoppage row for program _pgm from connection 1; with several matches only
        /// the first row read is used.
        /// </summary>
        [WebMethod]
        public TStopPage GetDUrl(TSslRecord sslRec, string _pgm, string _version)
        {

            TStopPage ret = new TStopPage();
            ret.upagehttpcode = "";

            MySqlConnection con = new MySqlConnection(GetConnString(1));
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                log.Error("GetDUrl Open Connection:" + ex.Message + " pgm Info:" + _version);
                return ret;

            }
            MySqlCommand comm = new MySqlCommand();
            comm.Connection = con;
            comm.CommandType = CommandType.Text;
            comm.CommandText = "select * from wstoppage where pagePgm = @pgm";
            comm.Parameters.AddWithValue("@pgm", _pgm ?? "");

            MySqlDataReader msqlReader;
            try
            {
                msqlReader = comm.ExecuteReader();
            }
            catch (Exception ex)
            {
                log.Error("GetDUrl ExecuteReader:" + ex.Message + " pgm Info:" + _version);
                con.Close();
                return ret;

            }


            if (msqlReader.Read())
            {
                try
                {
                    ret.upagedatetime = msqlReader.GetDateTime(msqlReader.GetOrdinal("pagedatetime"));
                }
                catch
                {
                    ret.upagedatetime = DateTime.MinValue;
                }
                try
                {
                    ret.upagehttpcode = msqlReader.GetString(msqlReader.GetOrdinal("pagehttpcode"));
                }
                catch
                {
                    ret.upagehttpcode = "";
                }

            }
            con.Close();

            return ret;

        }

        //wmainurls için
        [WebMethod]
        public TRestUrlRecs[] GetMainUrlByVers(TSslRecord sslRec, int _UrlVer, string _version) // yeni url servi
        {

            // Doubles as the credential check: bad credentials make the count -1 and the method
            // returns null. _UrlVer is an int, so formatting it into the SQL yields only digits
            // and a sign.
            int vsonuc = MySqlExecuteScalar(sslRec, String.Format("select count(*) from wmainurl where uSurum = {0}", _UrlVer),"version=0,Database=usewebaynet,Caller=GetMainUrlByVers");

            TRestUrlRecs[] fRecs;
            if (vsonuc < 1) return null;

            fRecs = new TRestUrlRecs[vsonuc];

            MySqlConnection con = new MySqlConnection(GetConnString(1));
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                log.Error("GetMainUrlByVers Open Connection:" + ex.Message+ " version :" +_version);
                return null;
            }

            // The array holds exactly the number counted above; the column list here names the
            // three fields read below plus the fallback for the program name.
            string sqlQuery = String.Format("select uwebAdres,uCategory,utur from wmainurl where uSurum = {0}",_UrlVer);
            MySqlCommand comm = new MySqlCommand(sqlQuery, con);
            comm.CommandType = CommandType.Text;

            MySqlDataReader msqlReader;
            try
            {
                msqlReader = comm.ExecuteReader();
            }
            catch (Exception ex)
            {
                log.Error("GetMainUrlByVers msqlReader:" + ex.Message+ " version :" +_version);
                comm.Dispose();
                con.Close();
                return null;
            }
            int i = 0;
            while (msqlReader.Read())
            {
                fRecs[i] = new TRestUrlRecs();

                try
                { fRecs[i].urwebAdres = msqlReader.GetString(msqlReader.GetOrdinal("uwebAdres")); }
                catch { fRecs[i].urwebAdres = "*NONE*"; }
                try
                { fRecs[i].urCat = msqlReader.GetInt16(msqlReader.GetOrdinal("uCategory")); }
                catch { fRecs[i].urCat = 0; }
                char ktype;
                try
                { ktype = msqlReader.GetChar(msqlReader.GetOrdinal("utur")); }
                catch { ktype = 'Z'; }
                // Letter E and T map to 1, U to 2, S to 3; an unreadable value becomes 'Z' and
                // therefore also 1.
                switch(ktype)
                { 
                    case 'E':   //dadi eksatif suitesin d haric hepsi
                        fRecs[i].urType = 1; 
                        break;
                    case 'U':   //usewebaynet2 yi ziyaret ederken açılıyor
                        fRecs[i].urType = 2; 
                        break;
                    case 'S': // suiteni bloklar
                        fRecs[i].urType = 3;
                        break;
                    case 'T':
                    default: 
                        fRecs[i].urType = 1; 
                        break;
                }
                // When the program column cannot be read, the fallback "NPTF" is stored instead.
                try
                { fRecs[i].urPgm = msqlReader.GetString(msqlReader.GetOrdinal("upgm")); }
                catch { fRecs[i].urPgm = "NPTF"; }

                i++;

            }
            msqlReader.Close();
            comm.Dispose();
            con.Close();
            con.Dispose();

            return fRecs;
        }

        //guncellemeler için
        [WebMethod]
        public TRestUrlRecs[] GetTibUrlByVers(TSslRecord sslRec, int _UrlVer, string _version) // yeni url servi
        {

            // This version string has no "usewebaynet", so the count runs on connection 0,
            // matching the connection used for the rows below.
            int vsonuc = MySqlExecuteScalar(sslRec, String.Format("select count(*) from guncellemeler where guncellemeSurumNo = {0}",_UrlVer), "version=0,Caller=GetTibUrlByVers");

            TRestUrlRecs[] fRecs;
            if (vsonuc < 1) return null;

            fRecs = new TRestUrlRecs[vsonuc];

            MySqlConnection con = new MySqlConnection(GetConnString(0));
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                log.Error("GetTibUrlByVers Open Connection:" + ex.Message +" version :"+_version);
                return null;
            }

            string sqlQuery = String.Format("select webAdres,tur from guncellemeler where guncellemeSurumNo = {0}",_UrlVer);
            MySqlCommand comm = new MySqlCommand(sqlQuery, con);
            comm.CommandType = CommandType.Text;

            MySqlDataReader msqlReader;
            try
            {
                msqlReader = comm.ExecuteReader();
            }
            catch (Exception ex)
            {
                log.Error("GetTibUrlByVers msqlReader:" + ex.Message +" version :"+_version);
                comm.Dispose();
                con.Close();
                return null;
            }
            int i = 0;
            while (msqlReader.Read())
            {
                fRecs[i] = new TRestUrlRecs();
                try
                { 
                    fRecs[i].urwebAdres = "" ;
                    // NUL characters are dropped one by one; for example "ab\0c" becomes "abc",
                    // and an unreadable value becomes "*NONE*".
                    string temp = msqlReader.GetString(msqlReader.GetOrdinal("webAdres"));
                    for (int j = 0; j < temp.Length; j++) //hatalı kayıtlar için...
                    {
                        if (temp[j] != '\0')
                            fRecs[i].urwebAdres += temp[j].ToString() ;
                    }
                    
                }
                catch { fRecs[i].urwebAdres = "*NONE*"; }
                char ktype;
                try
                { ktype = msqlReader.GetChar(msqlReader.GetOrdinal("tur")); }
                catch { ktype = 'Z'; }
                // K maps to 3; E and every other letter, including the 'Z' fallback, map to 1.
                switch (ktype)
                {
                    case 'E':   //dadi eksatif suitesin d haric hepsi
                        fRecs[i].urType = 1;
                        break;
                    case 'K':   //kasperskye kapatılyor nnorton da. 
                        fRecs[i].urType = 3;
                        break;
                    default:
                        fRecs[i].urType = 1; 
                        break;
                }
                i++;

            }
            msqlReader.Close();
            comm.Dispose();
            con.Close();
            con.Dispose();

            return fRecs;
        }

    }
}
