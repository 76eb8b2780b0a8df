/*
 * Reads a text error log, splits it into counted error entries, and stores them in an Oracle
 * database through stored procedures, matching each entry to a known error by text similarity.
 * Main opens the connection and fetches a similarity threshold and a set of regex patterns. It
 * then loads the known errors; patterns and errors both come from paging procedures that return
 * one row per call and move an id cursor kept in a connecntionToOracle field. The log header's
 * date is saved with the whole file first, because the file id this returns is sent with every
 * later error record. For each entry, diffPercent scores it against every known error after regex
 * matches are blanked, and the entry is stored under the best code or as a new error. Each
 * database call that fails prints the message, waits for Enter and exits with -1.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;

namespace diffPercent
{
    class RegexpTemplate
    {
        /// <summary>
        /// This field is never assigned.
        /// </summary>
        private string TextTemplate;

        public RegexpTemplate() {
        }
    }


    /// <summary>
    /// One parsed log entry from GetErrorsFromFile. The first element holds the header: code
    /// carries ten characters from the header and count is 0. Later elements carry the number after
    /// the marker, the app name and the remaining error text, with code null.
    /// </summary>
    class techDebtErrFromFile {
        public string errText;
        public long count;
        public string code;
        public string app;
    }
    /// <summary>
    /// A known error as a pair of code and text. Equals and GetHashCode both use the two strings,
    /// so Distinct in getListError drops rows whose code and text both match.
    /// </summary>
    class techDebtErr : IEquatable<techDebtErr>
    {
        public string errText { get; set; }
        public string code { get; set; }

        public bool Equals(techDebtErr other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }
            // Reached only for distinct instances. Two rows are equal when code and text both
            // match by ordinal string comparison.
            return this.code.Equals(other.code) && this.errText.Equals(other.errText);
        }
        public override int GetHashCode()
        {
            int hashCode1 = this.errText == null ? 0 : this.errText.GetHashCode();
            int hashCode2 = this.code == null ? 0 : this.code.GetHashCode();
            // XOR of the two hashes, with 0 for a null string, so objects that Equals calls equal
            // also hash equal.
            return hashCode1 ^ hashCode2;
        }
    }

    class connecntionToOracle {
        public string connectionString;
        /// <summary>
        /// Set by addFile from the procedure's output and sent by addErrText as pRefDevTechFile, so
        /// addFile must run before any addErrText call.
        /// </summary>
        long idFile;
        OracleConnection con;

        /// <summary>
        /// Paging cursors for getListError and GetRegexPaterns. Each call sends the current value
        /// and keeps the value the procedure hands back, so a cursor holds its position for later
        /// calls on the same object.
        /// </summary>
        long maxIdInQueue = 1;
        long IdForRegexp = 1;
        /// <summary>
        /// Builds and opens the connection, then runs a query on executor.lock_open and disposes
        /// the reader without reading it. Any failure prints the error, waits for Enter and ends
        /// the process, so a constructed object has an open connection.
        /// </summary>
        public connecntionToOracle(string pConnectionString) {
            connectionString = pConnectionString;
            try
            {
                con = new OracleConnection(connectionString);
            }
            catch (Exception e) {
                Console.WriteLine("ERROR");
                Console.WriteLine(e.Message);
                Console.WriteLine(e.TargetSite);
                Console.ReadLine();
                Environment.Exit(-1);
            }
            using (OracleCommand cmd = con.CreateCommand())
            {
                try
                {
                    try
                    {
                        con.Open();
                        cmd.BindByName = true;
                        cmd.CommandText = "select executor.lock_open from dual";
                        // The query is skipped only when the connection string equals this exact
                        // literal; any other string, even one that differs only in spacing, runs
                        // it.
                        if (connectionString != "User Id=<user>;Password=<password>;Data Source=localhost:1521/orcl;")
                        {
                            cmd.ExecuteReader().Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ERROR");
                        Console.WriteLine(e.Message);
                        Console.ReadLine();
                        Environment.Exit(-1);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ERROR");
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.TargetSite);
                    Console.ReadLine();
                    Environment.Exit(-1);
                }
            }
        }
        /// <summary>
        /// Copies pSrc into a new array one slot longer and puts pElement last. pSrc itself is not
        /// changed, so callers must keep the returned array. Building n items this way copies about
        /// n²/2 references.
        /// </summary>
        public techDebtErr[] addTechDebtErr(techDebtErr[] pSrc, techDebtErr pElement)
        {
           techDebtErr[] result= new techDebtErr[pSrc.Count() + 1];

            for (int i=0;i<pSrc.Count();i++) {
                result[i]=pSrc[i];
            }
            result[pSrc.Count()] = pElement;

            return result;
        }
        /// <summary>
        /// Loads every stored error through the paging procedure, removes duplicates and returns
        /// them in a new array that begins with a seed row.
        /// </summary>
        public techDebtErr[] getListError()
        {
            techDebtErr[] techDebtErrFromBD;
            // Seed element with code and text "0". It is the first element fed to Distinct, and
            // Main skips index 0 of the returned array when comparing.
            techDebtErrFromBD = new techDebtErr[]
                {
                    new techDebtErr
                    {
                        code = "0",
                        errText = "0"
                    },
                };
            bool notEnd = true;



            // One procedure call per row. The cursor goes in as pIdForSearch and the returned
            // value becomes the next cursor. A pIsEnd of "1" means the call returned a row, which
            // is appended; any other value ends the loop, and that call's outputs are not added.
            // Example: three stored errors take four calls and give an array of four with the
            // seed.
            while (notEnd == true)
            {
                using (OracleCommand cmd = con.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "Z$DEV_TECH_ERR_I.getListTechDebtErr";
                    cmd.BindByName = true;

                    OracleParameter idForSearch;
                    idForSearch = cmd.Parameters.Add("pIdForSearch", OracleDbType.Int64, System.Data.ParameterDirection.InputOutput);
                    idForSearch.Value = maxIdInQueue;

                    OracleParameter refErr;
                    refErr = cmd.Parameters.Add("pRefDevTech", OracleDbType.Int64, System.Data.ParameterDirection.Output);

                    OracleParameter pErrText;
                    pErrText = cmd.Parameters.Add("pTextErr", OracleDbType.Varchar2, 32767);
                    pErrText.Direction = System.Data.ParameterDirection.Output;

                    OracleParameter pIsEnd;
                    pIsEnd = cmd.Parameters.Add("pIsEnd", OracleDbType.Varchar2, 1);
                    pIsEnd.Direction = System.Data.ParameterDirection.Output;

                    try
                    {
                        cmd.ExecuteNonQuery();
                        // Kept in the field, so a second getListError call on this object would
                        // start where this one stopped, not at 1.
                        maxIdInQueue = long.Parse(idForSearch.Value.ToString());
                        notEnd = pIsEnd.Value.ToString() == "1";

                        string ppRefErr = refErr.Value.ToString();
                        string ppTextErr = pErrText.Value.ToString();
                        if (notEnd) {
                            techDebtErrFromBD = addTechDebtErr(techDebtErrFromBD, new techDebtErr()
                            {
                                code = ppRefErr,
                                errText = ppTextErr
                            });

                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ERROR");
                        Console.WriteLine(e.Message);
                        Console.WriteLine(e.TargetSite);
                        Console.ReadLine();
                        Environment.Exit(-1);
                    }
                    
                }
            }

            var disinctTechDebtErrFromBD = techDebtErrFromBD.Distinct();
            // The printed count includes the seed row.
            Console.WriteLine("Ошибок в БД = " + disinctTechDebtErrFromBD.Count());

            // Copies the distinct rows into a fresh array. The first row fills the preallocated
            // slot, and each later row grows the array by one through addTechDebtErr.
            techDebtErr[] TechDebtErrFromBDTemp;
            TechDebtErrFromBDTemp = new techDebtErr[1];

            bool first = true;
            foreach (techDebtErr row in disinctTechDebtErrFromBD)
            {
                if (first)
                {
                    TechDebtErrFromBDTemp[0] = new techDebtErr()
                    {
                        code = row.code,
                        errText = row.errText
                    };
                    first = false;
                } 
                else { 
                    TechDebtErrFromBDTemp = addTechDebtErr(TechDebtErrFromBDTemp, new techDebtErr()
                    {
                        code = row.code,
                        errText = row.errText
                    });
                }
            }
            return TechDebtErrFromBDTemp;
        }
        /// <summary>
        /// Sends the whole log text as a CLOB together with the date from the log header, and keeps
        /// the returned file id in idFile for the addErrText calls that follow.
        /// </summary>
        public void addFile(string pSourceFile,string pDate)
        {
            using (OracleCommand cmd = con.CreateCommand())
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "Z$DEV_TECH_FILE_I.saveFile";
                cmd.BindByName = true;

                OracleClob ocTextBlock = new OracleClob(con);
                // ToArray gives the string's chars and Length counts chars, so the whole text is
                // written into the CLOB.
                ocTextBlock.Write(pSourceFile.ToArray(), 0, pSourceFile.Length);

                cmd.Parameters.Add("pFile", OracleDbType.Clob, System.Data.ParameterDirection.Input).Value = ocTextBlock;

                OracleParameter dateLog = new OracleParameter("pDateLog", OracleDbType.Varchar2);
                dateLog.Direction = System.Data.ParameterDirection.Input;
                cmd.Parameters.Add(dateLog);
                dateLog.Value = pDate;

                OracleParameter refTechFile = new OracleParameter("PREFTECHFILE", OracleDbType.Int64);
                refTechFile.Direction = System.Data.ParameterDirection.Output;
                cmd.Parameters.Add(refTechFile);

                try
                {
                    cmd.ExecuteNonQuery();
                    idFile = long.Parse(refTechFile.Value.ToString());
                }
                catch (Exception e)
                {
                    Console.WriteLine("ERROR");
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.TargetSite);
                    Console.ReadLine();
                    Environment.Exit(-1);
                }
            }


        }

        /// <summary>
        /// Stores one log entry against the current file id. pCode goes in and comes back through
        /// pRefDevTech. Main passes null for an unmatched entry and the matched code otherwise, and
        /// for a new entry uses the returned string as its in-memory code.
        /// </summary>
        public string addErrText(string pTextErr, long pCntErr, string pCode, string pApp)
        {
            string backCode = null;
            using (OracleCommand cmd = con.CreateCommand())
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "Z$DEV_TECH_ERR_I.addTechDebtErr";
                cmd.BindByName = true;

                    OracleParameter refErr;
                    refErr = cmd.Parameters.Add("pRefDevTech", OracleDbType.Int64, System.Data.ParameterDirection.InputOutput);
                    refErr.Value = pCode;

                    OracleParameter pCount = new OracleParameter("pCntErr", OracleDbType.Int64);
                    pCount.Direction = System.Data.ParameterDirection.Input;
                    pCount.Value = pCntErr;
                    cmd.Parameters.Add(pCount);

                    OracleParameter pText = new OracleParameter("pTextErr", OracleDbType.Varchar2,4000);
                    pText.Direction = System.Data.ParameterDirection.Input;
                    pText.Value = pTextErr;
                    cmd.Parameters.Add(pText);

                    OracleParameter FileId = new OracleParameter("pRefDevTechFile", OracleDbType.Int64);
                    FileId.Direction = System.Data.ParameterDirection.Input;
                    FileId.Value = idFile;
                    cmd.Parameters.Add(FileId);

                    OracleParameter app = new OracleParameter("pApp", OracleDbType.Varchar2, 2000);
                    app.Direction = System.Data.ParameterDirection.Input;
                    app.Value = pApp;
                    cmd.Parameters.Add(app);



                    try
                    {
                        cmd.ExecuteNonQuery();
                        backCode = refErr.Value.ToString();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("ERROR");
                        Console.WriteLine(ex.Message);
                        Console.WriteLine(ex.TargetSite);
                        Console.ReadLine();
                        Environment.Exit(-1);
                    }


            }           

            return backCode;

        }

        /// <summary>
        /// Reads the threshold from the text output pMatchPercent and parses it as a short. A value
        /// that is not a whole number in the short range makes the parse throw and the process
        /// exit, so the initial 101 is never returned.
        /// </summary>
        public int GetTechProperty()
        {
            int backPercent = 101;
            using (OracleCommand cmd = con.CreateCommand())
            {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "Z$DEV_TECH_PROPER_I.getTechProperty";
                    cmd.BindByName = true;

                OracleParameter pPercentTrust = new OracleParameter("pMatchPercent", OracleDbType.Varchar2, 4000);
                pPercentTrust.Direction = System.Data.ParameterDirection.Output;
                cmd.Parameters.Add(pPercentTrust);

                try
                {
                    cmd.ExecuteNonQuery();
                    backPercent = short.Parse(pPercentTrust.Value.ToString());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ERROR");
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.TargetSite);
                    Console.ReadLine();
                    Environment.Exit(-1);
                }


            }

            return backPercent;

        }

        /// <summary>
        /// The same grow-by-one copy as addTechDebtErr, for pattern strings; the input array is
        /// left unchanged.
        /// </summary>
        string[] AddRegexpPatern(string[] pSrc, string pElement)
        {
            string[] result = new string[pSrc.Count() + 1];

            for (int i = 0; i < pSrc.Count(); i++)
            {
                result[i] = pSrc[i];
            }
            result[pSrc.Count()] = pElement;

            return result;
        }

        /// <summary>
        /// Pages through stored patterns with the same cursor protocol as getListError, but without
        /// a seed: the first pattern fills slot 0. With no patterns the result is a one-element
        /// array holding null, which diffPercent skips.
        /// </summary>
        public string[] GetRegexPaterns() {
            string[] backArray = new string[1];
            bool first = true;
            bool notEnd = true;
            while (notEnd == true)
            {
                using (OracleCommand cmd = con.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "Z$DEV_TECH_REGEXP_I.getListRegexp";
                    cmd.BindByName = true;

                    OracleParameter idForSearch;
                    idForSearch = cmd.Parameters.Add("pIdForSearch", OracleDbType.Int64, System.Data.ParameterDirection.InputOutput);
                    idForSearch.Value = IdForRegexp;

                    OracleParameter regexp;
                    regexp = cmd.Parameters.Add("pRegexpPatern", OracleDbType.Varchar2,32767);
                    regexp.Direction = System.Data.ParameterDirection.Output;

                    OracleParameter pIsEnd;
                    pIsEnd = cmd.Parameters.Add("pIsEnd", OracleDbType.Varchar2, 1);
                    pIsEnd.Direction = System.Data.ParameterDirection.Output;

                    try
                    {
                        cmd.ExecuteNonQuery();
                        // Kept in the field, as in getListError, so a repeated call resumes from
                        // the last cursor.
                        IdForRegexp = long.Parse(idForSearch.Value.ToString());
                        notEnd = pIsEnd.Value.ToString() == "1";

                        if (notEnd)
                        {
                            if (first) {
                                backArray[0] = regexp.Value.ToString();
                                first = false;
                            }
                            else {
                                backArray = AddRegexpPatern(backArray, regexp.Value.ToString());
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ERROR");
                        Console.WriteLine(e.Message);
                        Console.WriteLine(e.TargetSite);
                        Console.ReadLine();
                        Environment.Exit(-1);
                    }

                }
            }
            return backArray;
        }
    }

    class Program
    {

        /// <summary>
        /// lenString is set by each diffPercent call to the longer cleaned length. regexpPaterns is
        /// set once in Main and read by every diffPercent call, so it must be loaded first.
        /// </summary>
        public static int lenString;
        private static string[] regexpPaterns;

        /// <summary>
        /// Returns a copy one element longer with pElement last; Program uses it to grow the
        /// parsed-entry array.
        /// </summary>
        static techDebtErrFromFile[] addTechDebtErrFromFile(techDebtErrFromFile[] pSrc, techDebtErrFromFile pElement)
        {
            techDebtErrFromFile[] result = new techDebtErrFromFile[pSrc.Count() + 1];

            for (int i = 0; i < pSrc.Count(); i++)
            {
                result[i] = pSrc[i];
            }
            result[pSrc.Count()] = pElement;

            return result;
        }

        /// <summary>
        /// Splits the log on the count marker. Piece 0 is the header, from which ten characters
        /// starting at index 10 become the date, so the header must be at least 20 characters long.
        /// Every later piece needs a count line and an app line. A piece with no newline makes
        /// IndexOf return -1, and Substring then throws, which nothing here catches.
        /// </summary>
        static techDebtErrFromFile[] GetErrorsFromFile(string pText) {

            string[] separator = { "Количество ошибок:" };
            string[] arr = pText.Split(separator,StringSplitOptions.None);

            techDebtErrFromFile[] techDebtErrFromFile = new techDebtErrFromFile[1];

            int i = 0;
            foreach (string s in arr)
            {
                if (i == 0)
                {
                    techDebtErrFromFile[0] = new techDebtErrFromFile()
                    {
                        code = s.Substring(10, 10),
                        count = 0,
                        errText = "Дата логирования"

                    };
                }
                else
                {                    
                    // Worked example: the piece "  5\n", then 12 characters followed by "app1\n",
                    // then "Timeout in step\n" gives count 5, app "app1" and errText "Timeout in
                    // step\n". The count must be the whole trimmed first line, or long.Parse
                    // throws.
                    long count = long.Parse(s.Substring(0, s.IndexOf('\n')).Trim());
                    string errText;

                    string tempString = s.Substring(s.IndexOf('\n') + 1);
                    string app;

                    // The app is the second line with its first 12 characters dropped, so that
                    // line must be at least 12 characters long. All text after it, up to the next
                    // marker, becomes errText, including any later lines.
                    app = tempString.Substring(12, tempString.IndexOf('\n')-12);
                    tempString = tempString.Substring(tempString.IndexOf('\n') + 1);

                    errText = tempString;
                    
                    techDebtErrFromFile = addTechDebtErrFromFile(techDebtErrFromFile, new techDebtErrFromFile()
                    {
                        code = null,
                        count = count,
                        errText = errText,
                        app = app

                    });
                }
                i++;
            }
            



            return techDebtErrFromFile;
        }

        /// <summary>
        /// Scores the similarity of two texts. Each regex match is replaced by one space in both
        /// texts, ignoring case. The longer text is then diffed against the shorter, and the
        /// characters deleted from the longer one are counted.
        /// </summary>
        static double diffPercent(string str1, string str2)
        {
            DiffMatchPatch.diff_match_patch diff = new DiffMatchPatch.diff_match_patch();
            string str1t = str1;
            string str2t = str2;


            foreach (string regexpPatern in regexpPaterns) {
                if (regexpPatern == null)
                    continue;
                str1t = System.Text.RegularExpressions.Regex.Replace(str1t, regexpPatern, " ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                str2t = System.Text.RegularExpressions.Regex.Replace(str2t, regexpPatern, " ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            




            int str1Length = str1t.Length;
            int str2Length = str2t.Length;

            string bigstr;
            string smallstr;

            // On equal lengths str1 is taken as the longer text.
            if (str1Length >= str2Length)
            {
                bigstr = str1t;
                smallstr = str2t;
                lenString = str1Length;
            }
            else
            {
                bigstr = str2t;
                smallstr = str1t;
                lenString = str2Length;
            }

            var diffResult = diff.diff_main(bigstr, smallstr);

            int cntDeleted = 0;
            for (int i = 0; i < diffResult.Count; i++)
            {
                if (diffResult[i].operation == DiffMatchPatch.Operation.DELETE)
                    cntDeleted = cntDeleted + diffResult[i].text.Length;
            }

            // Worked example: cleaned texts "abcdef" and "abcxyz" diff to equal "abc", delete
            // "def" and insert "xyz". Three deleted of six gives 100 - 50 = 50, and inserted
            // characters are not counted. Deletions cannot exceed the longer length, so the score
            // stays within 0..100, except that two empty cleaned texts give 0/0, which is NaN.
            return (100.0 - (Convert.ToDouble(cntDeleted) / lenString) * 100);


        }
        static void Main(string[] args)
        {
            // Registers the code-page provider so that Encoding.GetEncoding(1251) below can find
            // that encoding.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            #region начальная инициализация
            int percentTrust=101; // ПРОЦЕНТ ДОВЕРИЯ 

            string connectionString;
            // The connection string is the first line of config.txt in the application's base
            // directory; it is also echoed to the console.
            using (StreamReader sr = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.txt")))
            {
                connectionString = sr.ReadLine();
                Console.WriteLine(connectionString);
            }

            connecntionToOracle sqlC = new connecntionToOracle(connectionString);

            // The threshold and the patterns are fetched before any log entry is scored.
            percentTrust = sqlC.GetTechProperty();
            Console.WriteLine("PercentTrust = " + percentTrust);
            
            // Выгрузка регэкспов
            
            regexpPaterns = sqlC.GetRegexPaterns();
            // КОНЕЦ
            #endregion

            #region Путь к файлу
            string path;
            Console.WriteLine("Путь к файлу:");
            path = Console.ReadLine();
            #endregion

            #region Обработка файла
            techDebtErrFromFile[] techDebtErrFromFile;

            string text;
            // The log is decoded as Windows-1251 text and parsed while the reader is still open.
            using (StreamReader sr = new StreamReader(path, Encoding.GetEncoding(1251)))
            {
                text = sr.ReadToEnd();
                techDebtErrFromFile = GetErrorsFromFile(text);
            }

            #endregion

            #region Работа с БД

            techDebtErr[] techDebtErrFromBD;
            
            // Known errors are loaded once. New entries are appended to this array inside the
            // loop, so later log entries can match them.
            techDebtErrFromBD = sqlC.getListError();


            int i = 0;
            foreach (techDebtErrFromFile row in techDebtErrFromFile)
            {
                // The header record comes first, so addFile sets the file id that every following
                // addErrText call sends.
                if (i==0)  //это мета информация
                { 
                    sqlC.addFile(text, techDebtErrFromFile[i].code);
                }
                else if (techDebtErrFromBD != null) // Если ДБ не пустая, а мы пытаемся в ней найти
                {
                    int j = 0;
                    double maxPercent = 0;
                    string maxPercentCode=null;
                    foreach (techDebtErr rowDB in techDebtErrFromBD) {
                        // Index 0 is the seed row from getListError and is skipped.
                        if (j!=0)
                        {
                            double percent;

                            percent = diffPercent(row.errText, rowDB.errText);
                            // Identical raw texts score 100 whatever the diff gives. For example,
                            // two equal texts that regex stripping leaves empty would otherwise
                            // score NaN.
                            if (String.Equals(row.errText, rowDB.errText))
                            {
                                percent = 100;
                            }
                            // The comparison is >=, so on a tie the later database row wins. A row
                            // scoring 0 still sets maxPercentCode.
                            if (percent >= maxPercent)
                            {
                                maxPercent = percent;
                                maxPercentCode = rowDB.code;

                            }
                        }
                        j++;                        
                    }

                    // A match is accepted only when the score is strictly above percentTrust. With
                    // the default of 101, no score qualifies and every row is stored as a new
                    // error. A NaN score never passes the >= test above, so it leaves maxPercent
                    // unchanged.
                    if (maxPercent <= percentTrust)
                    {
                        // Unmatched: addErrText runs with a null code inside the initializer, and
                        // the code it returns becomes the code of the new in-memory entry.
                        techDebtErrFromBD = sqlC.addTechDebtErr(techDebtErrFromBD, new techDebtErr()
                        {
                            errText = row.errText,
                            code= sqlC.addErrText(row.errText, row.count, null,row.app)

                        });
                    }
                    else 
                    {
                        // Matched: the entry is stored under the best code. A score of 100 means
                        // the cleaned texts are identical, so nothing is added. Below 100, this
                        // text variant is added to the in-memory list under the same code, so
                        // later entries can match it.
                        sqlC.addErrText(row.errText, row.count,  maxPercentCode, row.app);
                        if (maxPercent != 100)
                        {
                            techDebtErrFromBD = sqlC.addTechDebtErr(techDebtErrFromBD, new techDebtErr()
                            {
                                errText = row.errText,
                                code = maxPercentCode
                            });
                        }
                    }

                } 
                else // ДБ пустая
                {
                    sqlC.addErrText(techDebtErrFromFile[i].errText, techDebtErrFromFile[i].count, null, techDebtErrFromFile[i].app);
                    sqlC.addTechDebtErr(techDebtErrFromBD, new techDebtErr()
                    {
                        errText = techDebtErrFromFile[i].errText,
                        code = sqlC.addErrText(techDebtErrFromFile[i].errText, techDebtErrFromFile[i].count, null, techDebtErrFromFile[i].app)

                    }
                    );
                }
                i++;
            }               
            #endregion    

            #region Конец всей программы
            // Printed after the last log entry; the program then waits for Enter before it ends.
            Console.WriteLine("Успех");
            Console.ReadLine();
            #endregion
        }
    }

}

