/*
 * Holds the application's database connection strings and a database name prefix, filled from the
 * "ConnectionStrings" configuration section or from the constructor's defaults. A file-style
 * string is one with a Data Source but no Database= key. The DefaultConnection and LasDB getters
 * turn such a string with a relative path into an absolute path under the common database folder,
 * with a ".db" extension, and store the rewritten string back in their field. The static helpers
 * apply similar rules to strings passed in. Parse failures are not thrown; the value becomes
 * "Exception=" followed by the message.
 */
using System;
using System.Data.Common;
using System.IO;
using Microsoft.Extensions.Configuration;
using Bradeto.Common.Extensions;

namespace Bradeto.Common.Database
{
    public class SrxConnectionStrings
    {

        /// <summary>
        /// Empty means "not chosen yet"; the DbPrefix getter fills it on first read.
        /// </summary>
        private string _dbprefix = "";
        private string _lasdb = "";
        private string _usrdb = "";

        public string DatabaseDirectory { get; set; }

        public string DefaultConnection
        {
            get
            {
                try
                {
                    // Only file-style strings are rewritten. Server-style strings that name a
                    // Database, and null or empty values, are returned as they are, because
                    // NxContains is false for those.
                    if (_usrdb.NxContains("Data Source") && !_usrdb.NxContains(@"Database="))
                    {
                        DbConnectionStringBuilder conn = new DbConnectionStringBuilder();
                        conn.ConnectionString = _usrdb;
                        string sDataSource = (conn["Data Source"])?.ToString();
                        // Once rewritten, the stored path is rooted, so later reads skip this
                        // block and return the cached string unchanged.
                        if (!Path.IsPathRooted(sDataSource))
                        {
                            var dbDir = Path.GetDirectoryName(sDataSource);
                            var dbName = Path.GetFileNameWithoutExtension(sDataSource);
                            
                            dbDir = GarratroAppSettings.CommonProgramDataFolder(SrxConst.DEF_FOLDER_DATABASE);
                            conn["Data Source"] = Path.Combine(dbDir, (dbName + ".db"));
                            _usrdb = conn.ConnectionString;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A malformed string is overwritten with the error text, so every later read
                    // returns that text instead of the original value.
                    _usrdb = "Exception=" + ex.Message;
                }

                return _usrdb;
            }
            set { _usrdb = value; }
        }

        public string LasDB
        {
            get
            {
                try
                {
                    if (_lasdb.NxContains("Data Source") && !_lasdb.NxContains(@"Database="))
                    {
                        DbConnectionStringBuilder conn = new DbConnectionStringBuilder();
                        conn.ConnectionString = _lasdb;
                        string sDataSource = (conn["Data Source"])?.ToString();
                        if (!Path.IsPathRooted(sDataSource))
                        {
                            var dbDir = Path.GetDirectoryName(sDataSource);
                            var dbName = Path.GetFileNameWithoutExtension(sDataSource);

                            dbDir = GarratroAppSettings.CommonProgramDataFolder(SrxConst.DEF_FOLDER_DATABASE);
                            conn["Data Source"] = Path.Combine(dbDir, (dbName + ".db"));
                            _lasdb = conn.ConnectionString;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _lasdb = "Exception=" + ex.Message;
                }
                return _lasdb;
            }
            set { _lasdb = value; }
        }

        public string DbPrefix
        {
            get
            {
                
                try
                {
                    // Picks the prefix once from the first matching host flag, in the order shown,
                    // and falls back to "srxdb". Setting an empty value makes the next read pick
                    // again.
                    if (string.IsNullOrEmpty(_dbprefix))
                    {
                        if (GarratroAppSettings.IsDMZedge) _dbprefix = "dmzdb";
                        else if (GarratroAppSettings.IsSyslog) _dbprefix = "slsdb";
                        else if (GarratroAppSettings.IsIcapAv) _dbprefix = "avsdb";
                        else if (GarratroAppSettings.IsMcm) _dbprefix = "mcmdb";
                        else _dbprefix = "srxdb";
                    }
                }
                catch (Exception ex)
                {
                    _dbprefix = "Exception=" + ex.Message;
                }

                return _dbprefix;
            }
        set { _dbprefix = value; }
    }

        public SrxConnectionStrings()
        {
            DatabaseDirectory = GarratroAppSettings.CommonProgramDataFolder(SrxConst.DEF_FOLDER_DATABASE);

            // These defaults name a Database, so the file-path rewrite in the getters never
            // applies to them.
            DefaultConnection = @"Data Source=.\SrxSqlExpress;Database=srxdb;Trusted_Connection=True;MultipleActiveResultSets=true";
            LasDB = @"Data Source=.\SrxSqlExpress;Database=lasdb;Trusted_Connection=True;MultipleActiveResultSets=true";
        }

        /// <summary>
        /// Unlike the property getters, this always forces the ".db" extension and tests only the
        /// directory part for being rooted. For example, "Data Source=/var/app/x.sqlite" becomes
        /// "/var/app/x.db", while "Data Source=x.sqlite" has no directory and moves to the database
        /// folder. bResetPath moves even rooted paths there.
        /// </summary>
        public static string TouchDbConnectionString(string connectionString, bool bResetPath = false)
        {
            try
            {
                if (connectionString.NxContains("Data Source=") && !connectionString.NxContains(@"Database="))
                {
                    DbConnectionStringBuilder conn = new DbConnectionStringBuilder()
                    { ConnectionString = connectionString };

                    string sDataSource = (conn["Data Source"])?.ToString();
                    var dbDir = Path.GetDirectoryName(sDataSource);
                    var dbName = Path.GetFileNameWithoutExtension(sDataSource);
                    if (!Path.IsPathRooted(dbDir) | bResetPath)
                        dbDir = GarratroAppSettings.CommonProgramDataFolder(SrxConst.DEF_FOLDER_DATABASE);

                    conn["Data Source"] = Path.Combine(dbDir, (dbName + ".db"));
                    connectionString = conn.ConnectionString;

                }
            }
            catch (Exception ex)
            {
                connectionString = "Exception=" + ex.Message;
            }
            
            return connectionString;
        }

        /// <summary>
        /// Returns the raw Data Source only for file-style strings. For server-style or empty input
        /// it returns "", and for an unparseable string it returns the "Exception=" text.
        /// </summary>
        public static string GetDataSourceName(string connectionString)
        {
            string dataSourcePath = "";
            try
            {
                if (connectionString.NxContains("Data Source=") && !connectionString.NxContains(@"Database="))
                {
                    DbConnectionStringBuilder conn = new DbConnectionStringBuilder();
                    conn.ConnectionString = connectionString;
                    dataSourcePath = (conn["Data Source"])?.ToString();
                }
            }

            catch (Exception ex)
            {
                dataSourcePath = "Exception=" + ex.Message;
            }

            return dataSourcePath;

        }

        public static SrxConnectionStrings GetConnectionStrings()
        {
            IConfigurationSection configSection = GarratroAppSettings.Config?.GetSection("ConnectionStrings");
            // When the configuration or the section is missing, or binding gives null, a default
            // instance from the constructor is used. Callers therefore always get an object.
            var connectionSrxStringSection = configSection?.Get<SrxConnectionStrings>();
            if (connectionSrxStringSection == null)
                connectionSrxStringSection = new SrxConnectionStrings();
            return connectionSrxStringSection;
        }
    }
}
