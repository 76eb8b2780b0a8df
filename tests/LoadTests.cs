/*
 * Runs the built program as a separate process on a Windows-1251 log whose path it gets on
 * standard input, then reads back through Npgsql the tables the program filled. The constructor
 * empties the error, file and code tables and sets match_percent to 80 before each test, so ids
 * start at 1 and the threshold is fixed. Log builds the text the program parses, Load runs it, and
 * Sql and Errors check the rows it left.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Npgsql;
using Xunit;

namespace diffPercent.Tests
{
    // Each test runs the built program as a user does, against the database that stubs/oracle-db.sh
    // started. They share that database, so they stand in one class, which xunit never runs at once.
    public class LoadTests
    {
        const string Database = "Host=localhost;Port=1521;Database=orcl;Username=<user>;Password=<password>";

        public LoadTests()
        {
            // restart identity resets the id sequences, which is why the first test can expect
            // ref_dev_tech_file values of 1 and then 2.
            Sql("truncate dev_tech_err, dev_tech_file, dev_tech restart identity; update dev_tech_proper set match_percent = '80'");
        }

        /// <summary>
        /// Opens a new connection for each call and returns every row as an object array; a
        /// statement with no result rows, such as the truncate, gives an empty list.
        /// </summary>
        static List<object[]> Sql(string sql)
        {
            List<object[]> rows = new List<object[]>();
            using (NpgsqlConnection con = new NpgsqlConnection(Database))
            {
                con.Open();
                using (NpgsqlDataReader reader = new NpgsqlCommand(sql, con).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// For example, Log("13.12.2026", (3, "BANK", "x")) gives "Дата лога 13.12.2026\nКоличество
        /// ошибок: 3\nПриложение: BANK\nx\n".
        /// </summary>
        static string Log(string date, params (long count, string app, string text)[] errors)
        {
            StringBuilder log = new StringBuilder("Дата лога " + date + "\n");
            foreach (var error in errors)
                log.Append("Количество ошибок: " + error.count + "\nПриложение: " + error.app + "\n" + error.text + "\n");
            return log.ToString();
        }

        // Writes the log as Windows-1251 and gives its path to the program on standard input.
        static (int exitCode, string output) Load(string log)
        {
            // On .NET Core code page 1251 is only available after this provider is registered;
            // without it GetEncoding(1251) throws.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Encoding.GetEncoding(1251).GetBytes(log));
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "diffPercent.dll") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            using (Process program = Process.Start(start))
            {
                program.StandardInput.WriteLine(path);
                // Closing standard input ends the input, so the program does not wait for more
                // lines.
                program.StandardInput.Close();
                // Output is read to the end before WaitForExit so a full output pipe cannot block
                // the program while the test waits for it.
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                File.Delete(path);
                return (program.ExitCode, output);
            }
        }

        static List<object[]> Errors()
        {
            // Ordering by id keeps rows in insertion order, so the list indexes follow the order
            // of errors in the log.
            return Sql("select ref_dev_tech, cnt_err, app, ref_dev_tech_file from dev_tech_err order by id");
        }

        [Fact]
        public void LoadRecordsEachErrorUnderTheCodeOfItsMatchOrANewOne()
        {
            const string timeout = "Ошибка соединения с сервером отчётов: превышено время ожидания";
            string first = Log("13.12.2026",
                (3, "BANK", "ORA-01403: no data found in document 12345 at line 77"),
                (5, "BANK", "ORA-01403: no data found in document 98 at line 4"),
                (2, "CASH", timeout));

            var (exitCode, output) = Load(first);

            Assert.Equal(0, exitCode);
            Assert.Contains("Успех", output);
            List<object[]> files = Sql("select date_log, file_text from dev_tech_file");
            Assert.Single(files);
            Assert.Equal(new object[] { "13.12.2026", first }, files[0]);
            List<object[]> errors = Errors();
            Assert.Equal(3, errors.Count);
            // The two BANK errors differ only in their numbers, so they share one code; the
            // timeout gets a different one.
            Assert.Equal(new object[] { errors[0][0], 3L, "BANK", 1L }, errors[0]);
            Assert.Equal(new object[] { errors[0][0], 5L, "BANK", 1L }, errors[1]);
            Assert.NotEqual(errors[0][0], errors[2][0]);

            Assert.Equal(0, Load(Log("14.12.2026", (1, "CASH", timeout), (4, "GATE", "Сертификат клиента отозван удостоверяющим центром"))).exitCode);

            errors = Errors();
            Assert.Equal(5, errors.Count);
            // The second day's timeout reuses the code it got on the first day and points at the
            // second stored file.
            Assert.Equal(new object[] { errors[2][0], 1L, "CASH", 2L }, errors[3]);
            Assert.DoesNotContain(errors[4][0], new[] { errors[0][0], errors[2][0] });
        }

        [Fact]
        public void VariantMatchedEarlierInTheLoadIsMatchedByLaterErrors()
        {
            // B scores 92 against A, C scores 84 against B and 79 against A.
            Load(Log("13.12.2026",
                (1, "PAY", "Payment document was not saved: the debit account is closed for operations"),
                (1, "PAY", "Payment document was not saved: the credit account is blocked for operations"),
                (1, "PAY", "Payment order was not saved: the credit account is blocked for transfers")));

            List<object[]> errors = Errors();
            Assert.Equal(3, errors.Count);
            // C reaches the 80 threshold only against B, so all three sharing A's code shows that
            // B, once matched, is compared against later errors.
            Assert.All(errors, error => Assert.Equal(errors[0][0], error[0]));
        }
    }
}
