/*
 * Describes local database tables as column and table objects that build their own CREATE TABLE
 * text and key filter, and keeps program-wide settings and helpers in the static Master class.
 * Master's static constructor works out the ini file and database file paths from the running
 * assembly's location. Setting dbFile closes any open connection and rebuilds the connection
 * string, so connect() must be called again afterwards. connect, createCommand and executeScalar
 * share one SqlCeConnection; the last two return null or a given default instead of throwing when
 * it is not open. Settings round-trip through a key=value text file, and agentId is fetched from a
 * remote host on first read.
 */
using System;
using System.Collections.Generic;
using com.bratanix;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Collections.Specialized;
using System.Data;




namespace com.bratanix
{
    /// <summary>
    /// One column definition read by cTABLEOBJ.CreStmt: name, SQL type, length (also the precision
    /// for Decimal), decimals (the scale, used only for Decimal), nullability, and a default text
    /// in which "IDENTITY" and "NULL" are handled specially.
    /// </summary>
    public class cPARAOBJ  // parametro Create Table
    {
        public string paramname;
        public SqlDbType dbtype;
        public int length;
        public int decimals;
        public string default_value;
        /// <summary>
        /// Columns stay nullable unless the six-argument constructor passes false, and only false
        /// adds NOT NULL to the statement.
        /// </summary>
        public bool allow_nulls=true;
        /// <summary>
        /// Here length stays 0 and default_value stays null, so no DEFAULT clause is emitted; e.g.
        /// LASTUPDATE as DateTime gives just "LASTUPDATE DATETIME".
        /// </summary>
        public cPARAOBJ(string xparamname, SqlDbType xdbtype) { paramname = xparamname; dbtype = xdbtype; }
        public cPARAOBJ(string xparamname, SqlDbType xdbtype, int xlength) { paramname = xparamname; dbtype = xdbtype; length = xlength; }
        /// <summary>
        /// Used when a column needs NOT NULL or a default; for Decimal columns xlength and
        /// xdecimals become NUMERIC(precision,scale).
        /// </summary>
        public cPARAOBJ(string xparamname, SqlDbType xdbtype, int xlength, int xdecimals, bool xnull, string xvalue) {

            paramname = xparamname;
            dbtype = xdbtype;
            length = xlength;
            decimals = xdecimals;
            allow_nulls = xnull;
            default_value = xvalue;

        }
    }

    /// <summary>
    /// Table definition holding a name, the column list, the primary key as comma-separated column
    /// text and optional unique constraints; CreStmt turns it into DDL and Wheres into a key
    /// filter.
    /// </summary>
    public class cTABLEOBJ // πίνακας Create Table
    {
        public string tablename;
        public cPARAOBJ[] paraobj;
        public string primary;
        /// <summary>
        /// Either null, a single string giving one UNIQUE constraint, or a string array giving one
        /// constraint per element; each string may list several columns.
        /// </summary>
        private object unique_key;

        public string CreStmt // get CREATE TABLE παραγγελία
        {
            get
            {
                // Worked example for to_reseller: "CREATE TABLE reseller ( RESELID INT, PASSWD
                // NVARCHAR(20), RE_BARCODE NVARCHAR(100), RE_NAME NVARCHAR(100),  PRIMARY
                // KEY(RESELID) )".
                string stmt = String.Format("CREATE TABLE {0} ( ", tablename);
                for (int i = 0; i < paraobj.Length; i++)
                {
                    stmt += paraobj[i].paramname + " ";
                    // Types outside these six cases append nothing after the column name.
                    switch (paraobj[i].dbtype)
                    {
                        case SqlDbType.Int: stmt += "INT"; break;
                        // Decimal uses length as precision and decimals as scale, e.g. SUBWIDTH
                        // (10,3) gives NUMERIC(10,3).
                        case SqlDbType.Decimal: stmt += String.Format("NUMERIC({0},{1})", paraobj[i].length, paraobj[i].decimals); break;
                        case SqlDbType.NVarChar: stmt += String.Format("NVARCHAR({0})", paraobj[i].length); break;
                        case SqlDbType.SmallInt: stmt += "SMALLINT"; break;
                        case SqlDbType.TinyInt: stmt += "TINYINT"; break;
                        case SqlDbType.DateTime: stmt += "DATETIME"; break;
                    }
                    if (paraobj[i].allow_nulls == false) { stmt += " NOT NULL"; }
                    // IDENTITY and NULL are written as unquoted keywords; any other default is
                    // quoted, e.g. FONTSIZE gets " NOT NULL DEFAULT '0'".
                    if (paraobj[i].default_value != null)
                    {
                        if (paraobj[i].default_value == "IDENTITY") { stmt += " IDENTITY"; }
                        else if (paraobj[i].default_value == "NULL") { stmt += " DEFAULT NULL"; }
                        else {
                            stmt += String.Format(" DEFAULT '{0}'", paraobj[i].default_value);
                        }
                    }
                    // Every column, the last included, is followed by a comma, which lets the
                    // PRIMARY KEY clause come straight after the column list.
                    stmt += ", ";
                }
                stmt += String.Format(" PRIMARY KEY({0})", primary);
                if (unique_key != null) // στη λίστα unique_key μπορεί να είναι ευρετήρια
                {
                    // to_ishop_transact's four-element array yields four clauses such as ",
                    // UNIQUE(ITRANSDAYTI, TRANSID)", while to_ishop_ctg's single string yields one
                    // ", UNIQUE(VIEWSEQ, PAGENO)".
                    if (unique_key.GetType().IsArray)
                    {
                        string[] uk = (string[])unique_key;
                        for (int i = 0; i < uk.Length; i++)
                        {
                            stmt += string.Format(", UNIQUE({0})", uk[i]);
                        }
                    }
                    else
                    {
                        stmt += string.Format(", UNIQUE({0})", unique_key);
                    }
                }
                stmt += " )";
                return stmt;
            }
        }

        public string Wheres // get Wheres - λίστα παραμέτρων πρωτεύοντος κλειδιού
        {
            get
            {
                char[] c = { ',' };
                string[] k = primary.Split(c);
                string where = " WHERE ";
                for (int i  = 0; i < k.Length; i++)
                {
                    if (i > 0) { where += " AND "; }
                    where += string.Format(" {0} = @wh_{1} ", k[i], i);
                }
                return where;
            }
        }

        public cTABLEOBJ(string xtablename, cPARAOBJ[] xparam, string xprim, object xunique) 
        {
            tablename = xtablename;
            paraobj = xparam;
            primary = xprim;
            unique_key = xunique;
        }

    }

    /// <summary>
    /// All members are static, so the connection, paths and settings are shared by the whole
    /// program.
    /// </summary>
    public class Master
    {
        /// <summary>
        /// Language index passed to MyStrings.getString by getString and resetLabel.
        /// </summary>
        public static int langId = 0;
        public static string IniPath;
        public static string IniFile;
        public static string dbPath;
        /// <summary>
        /// Assigning dbFile closes and drops any current connection first, so the next connect()
        /// opens the new file using the rebuilt costr.
        /// </summary>
        private static string _dbFile; public static string dbFile 
        { 
            get { return _dbFile; }
            set {
                disconnect(); // αν είμαστε συνδεδεμένοι, κόψτο
                _dbFile = value;
                _costr = "Data Source='" + _dbFile + "'; LCID=1032; Password='<db-password>';";
            }
        }


        private static string _costr;
        public static string costr { get { return _costr; } }

        /// <summary>
        /// -1 marks the agent id as not yet fetched; agentId calls hostReadAgentId for as long as
        /// it stays negative.
        /// </summary>
        private static int _agentId = -1;
        /// <summary>
        /// hostIP forms the request URL in hostReadAgentId, and syncUsr and syncPwd are sent there
        /// both as credentials and as the query parameters.
        /// </summary>
        public static string hostIP = "192.168.0.1";
        public static string syncUsr = "100";
        public static string syncPwd = "<sync-password>";

        public static int reselId = 0;
        public static int top = 0;
        public static System.Drawing.Size sz;
        public static int maxInputQuantity = 10;

        public static int quaNC = 0;
        
        public static int searchHow = 1;

        public static bool getRafi = false;

        public static bool hasSubcodes = false;
        public static bool allowUnknown = false;

        public static string caption = "InventoryCE";

        /// <summary>
        /// Static table definitions: each one's CreStmt gives its CREATE TABLE text and Wheres its
        /// primary-key filter.
        /// </summary>
        public static cTABLEOBJ to_reseller = new cTABLEOBJ(
            "reseller",
            new cPARAOBJ[]{
                new cPARAOBJ("RESELID", SqlDbType.Int, 0),
                new cPARAOBJ("PASSWD", SqlDbType.NVarChar, 20),
                new cPARAOBJ("RE_BARCODE", SqlDbType.NVarChar, 100),
                new cPARAOBJ("RE_NAME", SqlDbType.NVarChar,100)
            },
            "RESELID", null);

        public static cTABLEOBJ to_ishop_ctg = new cTABLEOBJ(
            "ishop_ctg",
            new cPARAOBJ[]{
                new cPARAOBJ("PAGENO", SqlDbType.NVarChar, 20, 0, false, ""),
                new cPARAOBJ("VIEWSEQ", SqlDbType.NVarChar, 20, 0, false, ""),
                new cPARAOBJ("ABBREV", SqlDbType.NVarChar, 20, 0, false, ""),
                new cPARAOBJ("TITLE", SqlDbType.NVarChar, 60, 0, false, ""),
                new cPARAOBJ("COLOR", SqlDbType.NVarChar, 10, 0, false, ""),
                new cPARAOBJ("BGCOLOR", SqlDbType.NVarChar, 10, 0, false, ""),
                new cPARAOBJ("FONTSIZE", SqlDbType.Int, 0, 0, false, "0"),
                new cPARAOBJ("LASTUPDATE", SqlDbType.DateTime),
            },
            "PAGENO", "VIEWSEQ, PAGENO");

        public static cTABLEOBJ to_ishop_item = new cTABLEOBJ(
            "ishop_item",
            new cPARAOBJ[]{
                new cPARAOBJ("PAGENO", SqlDbType.NVarChar,20,0,false,"1"),
                new cPARAOBJ("CODE", SqlDbType.NVarChar, 20, 0, false, ""),
                new cPARAOBJ("CODE2", SqlDbType.NVarChar,20, 0, false, ""),
                new cPARAOBJ("BARCODE", SqlDbType.NVarChar, 40, 0, false, ""),
                new cPARAOBJ("NAME", SqlDbType.NVarChar, 50, 0, false, "Unavailable"),
                new cPARAOBJ("TRKEY", SqlDbType.NVarChar, 75, 0, true, "NULL"),
                new cPARAOBJ("VATCAT", SqlDbType.TinyInt, 0, 0, false, "2"),
                new cPARAOBJ("UNIT", SqlDbType.NVarChar, 20 ,0, false,""),
                new cPARAOBJ("LASTUPDATE", SqlDbType.DateTime),
            },
            "CODE", "PAGENO,NAME,CODE");
        
        public static cTABLEOBJ to_ishop_subitem = new cTABLEOBJ(
            "ishop_subitem",
            new cPARAOBJ[]{
                new cPARAOBJ("CODE", SqlDbType.NVarChar,20,0,false,""),
                new cPARAOBJ("SUBCODE", SqlDbType.NVarChar,20,0,false,""),
                new cPARAOBJ("UCODE", SqlDbType.NVarChar,40,0,false,""),
                new cPARAOBJ("SUBCOLOR", SqlDbType.NVarChar,40,0,false,""),
                new cPARAOBJ("SUBSIZE", SqlDbType.NVarChar,20,0,false,""),
                new cPARAOBJ("SUBWIDTH", SqlDbType.Decimal,10,3,true,"NULL"),
                new cPARAOBJ("SUBHEIGHT", SqlDbType.Decimal,10,3,true,"NULL"),
                new cPARAOBJ("SUBDEPTH", SqlDbType.Decimal,10,3,true,"NULL"),
                new cPARAOBJ("LASTUPDATE", SqlDbType.DateTime),
            },
            "CODE,SUBCODE", null);

        public static cTABLEOBJ to_reselpref = new cTABLEOBJ(
            "reselpref",
            new cPARAOBJ[]{
                new cPARAOBJ("RESELID", SqlDbType.Int, 0,0,false,"0"),
                new cPARAOBJ("PNAME", SqlDbType.NVarChar,64,0,false,""),
                new cPARAOBJ("PVALUE", SqlDbType.NVarChar,255,0,false,""),
                new cPARAOBJ("LASTUPDATE", SqlDbType.DateTime)
            },
            "RESELID,PNAME", null);

        public static cTABLEOBJ to_menurep = new cTABLEOBJ(
            "menurep",
             new cPARAOBJ[]{
                new cPARAOBJ("MENUTYPE",SqlDbType.Int,0,0,false,"0"),
                new cPARAOBJ("MENUID",SqlDbType.Int,0,0,false,"0"),
                new cPARAOBJ("MENUDES",SqlDbType.NVarChar,100,0,true,"NULL"),
                new cPARAOBJ("LASTUPDATE",SqlDbType.DateTime)
            },
            "MENUTYPE,MENUID", null);
        
        public static cTABLEOBJ to_agent_main = new cTABLEOBJ(
            "agent_main",
            new cPARAOBJ[]{
                 new cPARAOBJ("PNAME",SqlDbType.NVarChar,64,0,false,""), // PK
                 new cPARAOBJ("PVALUE",SqlDbType.NVarChar,255,0,true,"NULL"),
                 new cPARAOBJ("LASTUPDATE",SqlDbType.DateTime)
            },
            "PNAME", null);

        /// <summary>
        /// TRANSID gets IDENTITY from its default text, and ICODE is nullable with no default, so
        /// it gets neither NOT NULL nor a DEFAULT clause.
        /// </summary>
        public static cTABLEOBJ to_ishop_transact = new cTABLEOBJ(
            "ishop_transact",
            new cPARAOBJ[]{
                new cPARAOBJ("TRANSID",SqlDbType.Int,0,0,false,"IDENTITY"), // PK
                new cPARAOBJ("FTRANID",SqlDbType.Int,0,0,false,"0"), 
                new cPARAOBJ("TSYNC",SqlDbType.SmallInt,0,0,false,"0"), 

                new cPARAOBJ("RESELID",SqlDbType.Int,0,0,false,"0"),

                new cPARAOBJ("ICODE",SqlDbType.NVarChar,50,0,true,null),
                new cPARAOBJ("ISUBCODE",SqlDbType.NVarChar,20),
                new cPARAOBJ("IUNIT",SqlDbType.NVarChar,10),
                new cPARAOBJ("IQUA",SqlDbType.Decimal,15,4,false,"0.0"), 
                new cPARAOBJ("ITRANSDAYTI",SqlDbType.DateTime),
                new cPARAOBJ("IWAREHOUSE",SqlDbType.Int,0,0,false,"0"),
                new cPARAOBJ("IPOSITION",SqlDbType.NVarChar,50)
            },
            "TRANSID", // PK
            new string[4]{ "ITRANSDAYTI, TRANSID", "FTRANID, TRANSID", "RESELID, TRANSID", "ICODE, TRANSID" }
            );
        /* End Create Table List */

        private static SqlCeConnection conn=null;
        
        /// <summary>
        /// CodeBase is cut after its last backslash to get the program folder, and the current
        /// directory is used when there is none. Setting dbFile here also builds costr, so the
        /// connection string exists before any call to connect.
        /// </summary>
        static Master() {
            string path = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
            int i = path.LastIndexOf('\\');
            if (i > -1)
                IniPath = path.Substring(0, i + 1);
            else
                IniPath = ".\\";

            IniFile = IniPath + "InventoryCe.ini.txt";
            dbPath = IniPath;

            dbFile = dbPath + "incape.sdf";
        }

        /// <summary>
        /// Creates the shared connection on first use and opens it if it is not already open.
        /// Failures are shown in a message box rather than thrown, so callers should check
        /// connected afterwards.
        /// </summary>
        public static void connect() {
            if (conn == null)
            {
                try { conn = new SqlCeConnection(costr); }
                catch(Exception ex)  { 
                    MessageBox.Show(ex.Message, caption);
                    conn = null; 
                    return; 
                }
                
            }
            if (conn.State == ConnectionState.Open) { return; }
            try { conn.Open(); }
            catch (Exception ex) { MessageBox.Show(ex.Message, caption); } 
            
        }

        /// <summary>
        /// Closes, disposes and clears the shared connection, so the next connect builds a fresh
        /// one from the current costr; calling it with no connection does nothing.
        /// </summary>
        public static void disconnect() {
            if (conn!=null) {
                conn.Close();conn.Dispose();conn=null;
            }
        }

        public static bool connected {
            get { return ((conn!=null)&&(conn.State==ConnectionState.Open)); }
        }

        /// <summary>
        /// Returns null when there is no open connection or when creation fails, so callers must
        /// check for null before using the result.
        /// </summary>
        public static SqlCeCommand createCommand() {
            if (conn==null || conn.State!=ConnectionState.Open) { return null; }
            try
            {   return conn.CreateCommand();  }
            catch (Exception ex) { MessageBox.Show(ex.Message, caption); return null;   }
            
        }

        /// <summary>
        /// Returns default_value when the connection is not open, cmd is null, the query fails, or
        /// the result is null or DBNull; e.g. a SELECT that matches no rows makes ExecuteScalar
        /// return null and so yields default_value.
        /// </summary>
        public static object executeScalar(SqlCeCommand cmd, object default_value) {
            object eval = default_value;
            if (conn == null || conn.State!=ConnectionState.Open || cmd==null) { return eval; }
            try { eval = cmd.ExecuteScalar(); }
            catch (Exception ex) { MessageBox.Show(ex.Message, caption); }
            if (eval == null || eval.Equals(DBNull.Value)) eval = default_value; // παίρνει την default_value που του δώσαμε
            return eval;
        }

        /// <summary>
        /// Each trimmed line is split on '=', and only lines with exactly one '=' are kept, so
        /// "a=b" stores a mapped to b while "a=b=c" and lines with no '=' are skipped. A later
        /// duplicate key overwrites an earlier one. A missing file or a read error gives an empty
        /// table, and only an empty IniFile path returns null.
        /// </summary>
        public static Hashtable ReadIniFile() {
            Hashtable ht = new Hashtable();
            if(IniFile==string.Empty) return null;
            System.IO.StreamReader f = null;
            try {
                FileInfo fl=new FileInfo(IniFile);
                if(fl.Exists) {
                    f = new System.IO.StreamReader(IniFile);
                    string l1;
                    while((l1=f.ReadLine())!=null) {
                        string[] ss=l1.Trim().Split('=');if(ss.Length==2) { ht[ss[0]]=ss[1];}
                    }
                }
            }
            catch {}
            finally { if(f!=null) f.Close(); }
            return ht;
        }

        /// <summary>
        /// Overwrites the whole file with one key=value line per entry and returns true only after
        /// all of them are written. A non-string key or value throws inside the try, which shows
        /// the error and returns false.
        /// </summary>
        public static bool SaveIniFile(Hashtable ht1){
            bool b = false;
            try {
                using(StreamWriter sw=new StreamWriter(IniFile,false)) {
                    foreach(string k in ht1.Keys) {
                        sw.WriteLine(k+"="+(string)ht1[k]);
                    }
                    sw.Close();
                    b=true;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, caption); }
            return b;
        }

        /// <summary>
        /// Fetches the id from the host on first read; if the fetch fails, _agentId stays -1, so -1
        /// is returned and the next read tries again.
        /// </summary>
        public static int agentId {
            get {
                if (_agentId < 0) hostReadAgentId();
                return _agentId;
            }
        }


        /// <summary>
        /// Gives iFormSend the URL built from hostIP and the sync credentials plus a parameterised
        /// query, then takes the first field of the first row of the first returned table as the
        /// agent id. Each empty-result check shows a message and returns false, leaving _agentId
        /// unchanged.
        /// </summary>
        public static bool hostReadAgentId() {
            string url = "https://" + hostIP + "/ishop/ishop_xml.php";
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("RESELID", syncUsr);
            nvc.Add("REPASS", syncPwd);
            nvc.Add("QUERY", "SELECT AGENTID FROM reseller WHERE RESELID=? AND PASSWD=?");
            nvc.Add("PARAM1", syncUsr);
            nvc.Add("PARAM2", syncPwd);
        
            iFormSend ifs = new iFormSend(url, nvc);
            DataSet ds = ifs.Execute();
            if (ds == null) { MessageBox.Show(ifs.message, caption); return false; }
            if (ds.Tables.Count == 0) { MessageBox.Show("No tables returned!", caption); return false; }
            if (ds.Tables[0].Rows.Count == 0) { MessageBox.Show("No records in dataset!", caption); return false; }
            object[] vals = ds.Tables[0].Rows[0].ItemArray;
            if (vals.Length == 0) { MessageBox.Show("No fields in record!", caption); return false; }
            // The first field must be a boxed int for this cast to succeed.
            _agentId = (int)vals[0];
            return true;
        }

        
        public static void ShowMessage(string msg) { MessageBox.Show(msg, caption); }
        /// <summary>
        /// Yes is the default button, and the method returns true only when the user picks Yes.
        /// </summary>
        public static bool ShowMessageYN(string msg) {
            DialogResult dgr=MessageBox.Show(msg, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            return dgr == DialogResult.Yes;
        }

        public static string getString(string key) {
            return MyStrings.getString(Master.langId, key);
        }

        /// <summary>
        /// The control's current Text is the lookup key and is replaced by the result, so the text
        /// set at design time acts as the key.
        /// </summary>
        public static void resetLabel(Control co1) {
            co1.Text = MyStrings.getString(Master.langId, co1.Text);
        }
        
        /// <summary>
        /// Linear search using string equality; returns the index of the first key equal to k1, or
        /// -1 when none matches or keys is empty.
        /// </summary>
        public static int keysContains(NameObjectCollectionBase.KeysCollection keys, string k1) {
            for (int i=0;i<keys.Count;i++) {
                if (keys[i] == k1) return i;
            }
            return -1;
        }

    }
}
