/*
 * Runs SQL Server stored procedures and returns their results as a DataSet, reporting failures
 * through a ref error string, an optional dialog and an optional reset to an empty DataSet instead
 * of throwing. The two BackgroundWorker extension overloads also listen to server info messages.
 * The first message that carries the prefix announces a total, that total picks a throttle
 * interval from the table, and later prefixed messages are passed to ReportProgress no more often
 * than that interval. Every overload runs the same input checks, falls back to a fixed default
 * database name, and builds each SqlParameter through KreirajParametar, which takes its type from
 * vratiTipParametra and its table-type name from vratiNazivTipa. Named output parameters are
 * switched to Output before Fill and their values are copied back after it.
 */
namespace BibliotekaKlasa
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Threading;
    using System.Xml;
    using Albeno.SystemConsts;
    using Albeno.Systems.Configurations;
    using Albeno.Windows.Controls;

    /// <summary>
    /// Holds no instance state, and the interval table is its only static data. The stopwatch,
    /// counters and captured server error of each call live in locals captured by that call's
    /// InfoMessage lambda, so two calls running at once do not share progress state.
    /// </summary>
    public static class EpH_SQL_For_BackGroundWorker
    {
        /// <summary>
        /// Marks the info messages that the handlers treat as progress. Messages without it are
        /// ignored for progress, and in the first such message the text after the first occurrence
        /// of the marker is parsed as the total count.
        /// </summary>
        private const string INFO_MSG_PREFIX = "~^";

        // broj messages po intervalu
        // 1–100 → 50 ms
        // 101–1000 → 75 ms
        // 1001–5000 → 150 ms
        // 5001–10000 → 250 ms
        // 10001–50000 → 500 ms
        // 50001–100000 → 1000 ms
        // 100000+ → 2000 ms
        private static readonly int[][] PROGRESS_INTERVALS = new[]
{
    new[] { 100, 50 },
    new[] { 1000, 75 },
    new[] { 5000, 150 },
    new[] { 10000, 250 },
    new[] { 50000, 500 },
    new[] { 100000, 1000 },
    new[] { int.MaxValue, 2000 }
};

        /// <summary>
        /// Walks the table in order and returns the delay of the first row whose bound is at least
        /// the total, so bounds are inclusive and must stay ascending. For 1500 the rows 100 and
        /// 1000 are passed over and 5000 matches, giving 150 ms. A total of 100 gives 50 ms and 101
        /// gives 75 ms. The last bound is int.MaxValue, so every int matches some row.
        /// </summary>
        private static int GetProgressInterval(int ukupno)
        {
            for (int i = 0; i < PROGRESS_INTERVALS.Length; i++)
            {
                if (ukupno <= PROGRESS_INTERVALS[i][0])
                    return PROGRESS_INTERVALS[i][1];
            }

            return 2000;
        }

        /// <summary>
        /// Extension for code running in a BackgroundWorker. It runs the procedure, fills a new
        /// DataSet and forwards throttled server progress messages to sender.ReportProgress. A
        /// DataSet is returned in every case. outParList may be null, and its entries receive their
        /// output values after Fill. sender needs WorkerReportsProgress set, because ReportProgress
        /// throws InvalidOperationException otherwise.
        /// </summary>
        public static DataSet EpH_KreirajDataSetPodaciForBGW(
    this BackgroundWorker sender,
    string StoredProcedure,
    Object[,] parameters,
    bool xDaliPrikazujemPoruku,
    bool xPraznimDataSet,
    string imeBaze,
    ref List<EpH_OutputParameter> outParList,
    ref string error)
        {
            // Created before the checks, so every early return still gives the caller an empty,
            // non-null DataSet.
            DataSet uRezultat = new DataSet();

            // Each check sets error and returns without touching the database. error is assigned
            // only on failure paths, so callers need to pass it in empty to tell success from
            // failure.
            if (string.IsNullOrWhiteSpace(StoredProcedure))
            {
                error = "Nije definisana procedura";
                return uRezultat;
            }

            if (parameters == null)
            {
                error = "Nije popunjena lista parametara";
                return uRezultat;
            }

            // A non-null array with no cells, such as new object[0,2], is rejected here as well.
            if (!(parameters.Length > 0))
            {
                error = "Nije popunjena lista parametara";
                return uRezultat;
            }

            // kreiranje data adaptera
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (SqlConnection cn = new SqlConnection())
            {
                // A null, empty or blank database name falls back to a fixed default before the
                // connection string is built.
                if (string.IsNullOrWhiteSpace(imeBaze))
                {
                    imeBaze = "Hubie";
                }

                try
                {
                    // Length counts every cell of the [n,2] array of name/value rows, so halving
                    // it gives the row count. For new object[3,2] this is 3. Column 0 holds the
                    // parameter name and column 1 its value.
                    int param_length = parameters.Length / 2;

                    // The setting after the connection string makes server errors of severity up
                    // to 16 arrive as InfoMessage events instead of a SqlException. The handler
                    // below keeps such an error, and it is raised after Fill into the catch block.
                    cn.ConnectionString =
                        AppSettingsHelper.FormirajKonekcioniStringZaBazu(imeBaze);

                    // obavezno za BGW progress
                    cn.FireInfoMessageEventOnUserErrors = true;

                    // Total announced by the first prefixed message. It stays 0 until a positive
                    // total is parsed, and while it is 0 each prefixed message is tried as that
                    // announcement.
                    var ukupnoInfoMsg = 0;

                    // Minimum gap between forwarded messages. 50 ms applies until a total is
                    // parsed, and then GetProgressInterval replaces it.
                    int intervalMs = 50;
                    //interval kojim se informise o statusu 

                    Stopwatch swInfo = new Stopwatch();
                    // Started before the connection opens, so a prefixed message that fails to
                    // parse as a total can be forwarded once 50 ms have passed since this point.
                    swInfo.Start();

                    // 0 while no handler call is inside ReportProgress, 1 while one is. It is
                    // swapped with Interlocked so that two overlapping handler calls cannot both
                    // report.
                    int pendingUiUpdate = 0;
                    // Written by the handler when an event carries an error above class 10, and
                    // checked after Fill. When several such events arrive, the message of the last
                    // one is kept.
                    string greskaServera = null;

                    // The lambda captures the locals above, so its state belongs to this call
                    // only. The events arrive while Fill is executing the command and reading its
                    // results.
                    cn.InfoMessage += (o, args) =>
                    {
                        // Any error above class 10 marks the whole event as a failure: its message
                        // is kept for the throw after Fill, and the event is not used as progress
                        // even if it carries the prefix. Lower classes, such as PRINT output at
                        // class 0, continue below.
                        foreach (SqlError greska in args.Errors)
                            if (greska.Class > 10) { greskaServera = args.Message; return; }

                        // ignorisi sve sto nije progress najava
                        // sve razumljive poruke mora da imaju prefix INFO_MSG_PREFIX
                        // ako nije u pitanju prefix poruka, ignorise se
                        if (!args.Message.Contains(INFO_MSG_PREFIX))
                            return;

                        // prvi info message = total count
                        if (ukupnoInfoMsg == 0)
                        {
                            // For example, "~^1500" splits into "" and "1500", so the total is
                            // 1500 and the interval is 150 ms.
                            var message_data = args.Message.Split(new[] { INFO_MSG_PREFIX }, StringSplitOptions.None);

                            // A prefixed message splits into at least two parts, and only the part
                            // after the first marker is parsed. If TryParse fails, for example on
                            // "~^abc", the total stays 0 and this message falls through to the
                            // throttled path below.
                            if (message_data.Length >= 2)
                            {
                                // ukupan broj poruka za potrebe proracuna intervala izvestavanja
                                int.TryParse(message_data[1].Trim(), out ukupnoInfoMsg);

                                // A zero or negative total is not accepted, so a later prefixed
                                // message can still become the announcement.
                                if (ukupnoInfoMsg > 0)
                                {
                                    // proracun intervala izvestavanja
                                    intervalMs = GetProgressInterval(ukupnoInfoMsg);

                                    // resetuje se broj i zapocinje brojanje
                                    swInfo.Reset();
                                    // Restarting here makes the interval count from the
                                    // announcement, which is forwarded at once without waiting for
                                    // the throttle.
                                    swInfo.Start();

                                    // prva najava se odmah salje
                                    sender.ReportProgress(0, args.Message);
                                    return;
                                }
                            }
                        }

                        // Messages inside the interval are dropped, not queued. With a 150 ms
                        // interval, messages at 40 ms and 120 ms after the last report are lost,
                        // and one at 160 ms is sent.
                        if (swInfo.ElapsedMilliseconds < intervalMs)
                        {
                            // vreme za informisanje korisnika jos nije proslo
                            return;
                        }

                        // ako vec postoji neopslužen poziv,
                        // preskoči ovaj info message umesto da zakomplikuješ flow
                        if (Interlocked.Exchange(ref pendingUiUpdate, 1) == 1)
                            return;

                        // preoblikovanje vremena na intervalMs
                        swInfo.Reset();
                        // The timer restarts before reporting, so the next interval counts from
                        // this report.
                        swInfo.Start();

                        // The percent is always 0. The full message text, prefix included, goes to
                        // the ProgressChanged handler as UserState.
                        sender.ReportProgress(0, args.Message);

                        // oslobadja se za sledecu poruku
                        Interlocked.Exchange(ref pendingUiUpdate, 0);
                    };

                    // Disposed when the block ends. The connection is still closed when Fill runs,
                    // so Fill opens it and closes it again itself.
                    using (SqlCommand cmd = new SqlCommand(StoredProcedure, cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // CommandTimeout is in seconds, so this value lets the procedure run
                        // practically without limit. Progress messages are the only sign of
                        // activity meanwhile.
                        cmd.CommandTimeout = Int32.MaxValue - 2;

                        // Receives the procedure's integer return code, and is added before the
                        // caller's parameters.
                        SqlParameter parRetVal = cmd.Parameters.Add(
                            "RETURN_VALUE",
                            SqlDbType.Int);

                        parRetVal.Direction = ParameterDirection.ReturnValue;

                        // Each row becomes one SqlParameter. KreirajParametar derives its SQL type
                        // from the runtime type of the value.
                        for (int a = 0; a < param_length; a++)
                        {
                            cmd.Parameters.Add(
                                KreirajParametar(parameters[a, 0], parameters[a, 1]));
                        }

                        try
                        {
                            // Output entries are found by name among the parameters already added
                            // from the array. A name that is missing throws, the empty catch ends
                            // the loop, and the entries after it stay Input parameters.
                            if (outParList != null)
                            {
                                foreach (var outPar in outParList)
                                {
                                    cmd.Parameters[outPar.PARAMETER_NAME].Direction = ParameterDirection.Output;

                                    // Sets the size of the returned value. When PARAMETER_LEN is 0
                                    // or less, the size chosen by KreirajParametar stays, which is
                                    // -1 for a value passed as null or DBNull.
                                    if (outPar.PARAMETER_LEN > 0)
                                        cmd.Parameters[outPar.PARAMETER_NAME].Size = outPar.PARAMETER_LEN;

                                }
                            }
                        }
                        catch
                        {
                            // bice izjebano kucanje parametara
                        }

                        da.SelectCommand = cmd;
                        // Runs the procedure and loads each result set into its own DataTable,
                        // raising the InfoMessage events above as the server sends them.
                        da.Fill(uRezultat);
                        // A server error that arrived as an info message is turned into an
                        // exception here. It therefore reaches the catch below only after every
                        // result set has been loaded.
                        if (greskaServera != null) throw new Exception(greskaServera);

                        try
                        {
                            // Output values are available only once the reader is closed, which
                            // Fill does, so they are copied here. A failed name lookup ends the
                            // copy silently and leaves the rest of OUTPUT_VALUE unchanged.
                            if (outParList != null)
                            {
                                foreach (var outPar in outParList)
                                {
                                    outPar.OUTPUT_VALUE = cmd.Parameters[outPar.PARAMETER_NAME].Value;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The dialog receives the same text that is then written to error.
                    if (xDaliPrikazujemPoruku)
                    {
                        HubieDialogs.PorukaDlg.PrikaziGresku(ex.Message);
                    }

                    // Without this, the caller keeps whatever Fill loaded before the failure. For
                    // an error raised after Fill, that is every result set.
                    if (xPraznimDataSet)
                    {
                        uRezultat = new DataSet();
                    }

                    // Failures from building, running or reading the command all end here, so none
                    // of them is thrown to the caller.
                    error = ex.Message;
                }
            }

            return uRezultat;
        }

        /// <summary>
        /// Same flow as the overload above, with cmd also passed by ref. The caller's variable is
        /// set to the live command before Fill, so code holding that variable can reach the running
        /// command. The using disposes the command, so after return the variable refers to a
        /// disposed command.
        /// </summary>
        public static DataSet EpH_KreirajDataSetPodaciForBGW(
    this BackgroundWorker sender,
    string StoredProcedure,
    Object[,] parameters,
    bool xDaliPrikazujemPoruku,
    bool xPraznimDataSet,
    string imeBaze,
    ref List<EpH_OutputParameter> outParList,
    ref string error,
    ref SqlCommand cmd)
        {
            // Created first so the early returns below hand back an empty DataSet.
            DataSet uRezultat = new DataSet();

            if (string.IsNullOrWhiteSpace(StoredProcedure))
            {
                error = "Nije definisana procedura";
                return uRezultat;
            }

            if (parameters == null)
            {
                error = "Nije popunjena lista parametara";
                return uRezultat;
            }

            // These checks return before cmd is assigned, so the caller's cmd keeps its old value
            // on these paths.
            if (!(parameters.Length > 0))
            {
                error = "Nije popunjena lista parametara";
                return uRezultat;
            }

            // kreiranje data adaptera
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (SqlConnection cn = new SqlConnection())
            {
                // Same fallback to the fixed default database name as above.
                if (string.IsNullOrWhiteSpace(imeBaze))
                {
                    imeBaze = "Hubie";
                }

                try
                {
                    // Row count of the [n,2] name/value array, as in the overload above.
                    int param_length = parameters.Length / 2;

                    // As in the first overload, low-severity server errors are routed through
                    // InfoMessage here and rethrown after Fill.
                    cn.ConnectionString =
                        AppSettingsHelper.FormirajKonekcioniStringZaBazu(imeBaze);

                    // obavezno za BGW progress
                    cn.FireInfoMessageEventOnUserErrors = true;

                    // Stays 0 until a positive total is parsed from a prefixed message.
                    var ukupnoInfoMsg = 0;

                    // Replaced by the tier from GetProgressInterval once the total is known.
                    int intervalMs = 50;

                    Stopwatch swInfo = new Stopwatch();
                    swInfo.Start();

                    int pendingUiUpdate = 0;
                    // Set by the handler and thrown after Fill, as in the overload above.
                    string greskaServera = null;

                    // A copy of the handler above with its own captured locals, so a change to the
                    // throttling must be made in both.
                    cn.InfoMessage += (o, args) =>
                    {
                        foreach (SqlError greska in args.Errors)
                            if (greska.Class > 10) { greskaServera = args.Message; return; }

                        // ignorisi sve sto nije progress najava
                        // sve razumljive poruke mora da imaju prefix INFO_MSG_PREFIX
                        // ako nije u pitanju prefix poruka, ignorise se
                        if (!args.Message.Contains(INFO_MSG_PREFIX))
                            return;

                        // prvi info message = total count
                        if (ukupnoInfoMsg == 0)
                        {
                            // Same parse as above: "~^250" gives 250 and, through the second tier,
                            // a 75 ms interval.
                            var message_data = args.Message.Split(new[] { INFO_MSG_PREFIX }, StringSplitOptions.None);

                            if (message_data.Length >= 2)
                            {
                                // ukupan broj poruka za potrebe proracuna intervala izvestavanja
                                int.TryParse(message_data[1].Trim(), out ukupnoInfoMsg);

                                if (ukupnoInfoMsg > 0)
                                {
                                    // proracun intervala izvestavanja
                                    intervalMs = GetProgressInterval(ukupnoInfoMsg);

                                    // resetuje se broj i zapocinje brojanje
                                    swInfo.Reset();
                                    swInfo.Start();

                                    // prva najava se odmah salje
                                    sender.ReportProgress(0, args.Message);
                                    return;
                                }
                            }
                        }

                        // Only the first prefixed message past the interval is shown; the ones
                        // before it are lost.
                        if (swInfo.ElapsedMilliseconds < intervalMs)
                        {
                            // vreme za informisanje korisnika jos nije proslo
                            return;
                        }

                        // ako vec postoji neopsluzen poziv,
                        // preskoci ovaj info message umesto da zakomplikujes flow
                        if (Interlocked.Exchange(ref pendingUiUpdate, 1) == 1)
                            return;

                        // preoblikovanje vremena na intervalMs
                        swInfo.Reset();
                        swInfo.Start();

                        // Reported with percent 0 and the raw message as UserState.
                        sender.ReportProgress(0, args.Message);

                        // oslobadja se za sledecu poruku
                        Interlocked.Exchange(ref pendingUiUpdate, 0);
                    };

                    // Assigning the ref parameter here points the caller's variable at this
                    // command for as long as Fill runs.
                    using (cmd = new SqlCommand(StoredProcedure, cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Seconds, so the wait is practically unbounded.
                        cmd.CommandTimeout = Int32.MaxValue - 2;

                        SqlParameter parRetVal = cmd.Parameters.Add(
                            "RETURN_VALUE",
                            SqlDbType.Int);

                        parRetVal.Direction = ParameterDirection.ReturnValue;

                        for (int a = 0; a < param_length; a++)
                        {
                            cmd.Parameters.Add(
                                KreirajParametar(parameters[a, 0], parameters[a, 1]));
                        }

                        try
                        {
                            if (outParList != null)
                            {
                                foreach (var outPar in outParList)
                                {
                                    // Looked up by name in the collection built from the array. A
                                    // missing name ends the loop through the empty catch.
                                    cmd.Parameters[outPar.PARAMETER_NAME].Direction = ParameterDirection.Output;

                                    if (outPar.PARAMETER_LEN > 0)
                                        cmd.Parameters[outPar.PARAMETER_NAME].Size = outPar.PARAMETER_LEN;

                                }
                            }
                        }
                        catch
                        {
                            // bice izjebano kucanje parametara
                        }

                        da.SelectCommand = cmd;
                        // Fill opens the closed connection, loads every result set and closes the
                        // connection again.
                        da.Fill(uRezultat);
                        // A held-back server error is raised only after all result sets are in.
                        if (greskaServera != null) throw new Exception(greskaServera);

                        try
                        {
                            if (outParList != null)
                            {
                                foreach (var outPar in outParList)
                                {
                                    outPar.OUTPUT_VALUE = cmd.Parameters[outPar.PARAMETER_NAME].Value;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (xDaliPrikazujemPoruku)
                    {
                        HubieDialogs.PorukaDlg.PrikaziGresku(ex.Message);
                    }

                    // Otherwise the rows already loaded by Fill stay in the returned DataSet
                    // alongside the error.
                    if (xPraznimDataSet)
                    {
                        uRezultat = new DataSet();
                    }

                    // Only the message survives; the exception itself goes no further.
                    error = ex.Message;
                }
            }

            return uRezultat;
        }


        /// <summary>  
        /// metoda koja poziva Stored proceduru
        /// i vraca podatke iz baze.
        /// </summary>
        /// <param name="StoredProcedure">procedura koja se poziva</param>
        /// <param name="parameters">parametri koji se salju Stored Proceduri</param>
        /// <param name="xDaliPrikazujemPoruku">da li se greska prikazuje korisniku</param>
        /// <param name="xPraznimDataSet">da li se DataSet prazni u slucaju greske</param>
        /// <param name="imeBaze">ime baze na koju se povezuje</param>
        /// <param name="outParList">out parametri koji se dobijaju sa Stored procedure</param>
        /// <param name="error">error text</param>
        /// <param name="cmd">SqlCommand objekat</param>
        /// <returns>vraca popunjenu Data Set tabelu sa podacima</returns>
        public static DataSet EpH_VratiDataSetPodaci(
            string StoredProcedure,
            Object[,] parameters,
            bool xDaliPrikazujemPoruku,
            bool xPraznimDataSet,
            string imeBaze,
            ref List<EpH_OutputParameter> outParList,
            ref string error,
            ref SqlCommand cmd)
        {
            DataSet uRezultat = new DataSet();

            if (string.IsNullOrWhiteSpace(StoredProcedure))
            {
                error = "Nije definisana procedura";
                return uRezultat;
            }

            if (parameters == null)
            {
                error = "Nije popunjena lista parametara";
                return uRezultat;
            }

            if (!(parameters.Length > 0))
            {
                error = "Nije popunjena lista parametara";
                return uRezultat;
            }

            //kreiranje data adaptera
            using (SqlDataAdapter da = new SqlDataAdapter())
            {
                using (SqlConnection cn = new SqlConnection())
                {
                    if (string.IsNullOrWhiteSpace(imeBaze))
                    {
                        imeBaze = "Hubie";
                    }

                    try
                    {
                        int param_length = parameters.Length / 2;

                        // No InfoMessage handler is attached in this overload, so server errors
                        // arrive as SqlException and low-severity messages are not observed.
                        cn.ConnectionString = AppSettingsHelper.FormirajKonekcioniStringZaBazu(imeBaze);

                        // The ref cmd refers to the live command while Fill runs and to a disposed
                        // one after the method returns.
                        using (cmd = new SqlCommand(StoredProcedure, cn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            // In seconds, so the procedure can run practically without limit.
                            cmd.CommandTimeout = Int32.MaxValue - 2;
                            SqlParameter parRetVal = cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                            parRetVal.Direction = ParameterDirection.ReturnValue;


                            for (int a = 0; a < param_length; a++)
                            {
                                cmd.Parameters.Add(KreirajParametar(parameters[a, 0]
                                                        , parameters[a, 1]));
                            }

                            try
                            {
                                // Same name-based switch to Output as in the worker overloads. A
                                // missing name stops the loop through the catch.
                                if (outParList != null)
                                {
                                    foreach (var outPar in outParList)
                                    {
                                        cmd.Parameters[outPar.PARAMETER_NAME].Direction = ParameterDirection.Output;

                                        if (outPar.PARAMETER_LEN > 0)
                                            cmd.Parameters[outPar.PARAMETER_NAME].Size = outPar.PARAMETER_LEN;
                                    }
                                }
                            }
                            catch
                            {
                                // bice izjebano kucanje parametara
                            }

                            da.SelectCommand = cmd;
                            // Fill opens the closed connection itself and closes it when done.
                            da.Fill(uRezultat);

                            try
                            {
                                if (outParList != null)
                                {
                                    foreach (var outPar in outParList)
                                    {
                                        outPar.OUTPUT_VALUE = cmd.Parameters[outPar.PARAMETER_NAME].Value;
                                    }
                                }
                            }
                            catch
                            {
                                // bice izjebano kucanje parametara
                            }
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        string errorMessage = sqlEx.Message;
                        // A SqlException with number 0, state 0, class 11 and this text is treated
                        // as a cancelled command, and its message is replaced with the text
                        // returned by Class1.EpH_GetTekstPoruke. Any other SqlException keeps its
                        // own message.
                        if (sqlEx.Number == 0 && sqlEx.State == 0 && sqlEx.Class == 11 && errorMessage.Contains("Operation cancelled by user."))
                        {
                            errorMessage = Class1.EpH_GetTekstPoruke(Tp.akcija_prekinuta);
                        }

                        if (xDaliPrikazujemPoruku)
                        {
                            HubieDialogs.PorukaDlg.PrikaziGresku(errorMessage);
                        }

                        if (xPraznimDataSet)
                        {
                            // Drops whatever Fill loaded before the error.
                            uRezultat = new DataSet();
                        }

                        error = errorMessage;
                    }
                    catch (Exception ex)
                    {
                        if (xDaliPrikazujemPoruku)
                        {
                            HubieDialogs.PorukaDlg.PrikaziGresku(ex.Message);
                        }

                        if (xPraznimDataSet)
                        {
                            uRezultat = new DataSet();
                        }

                        // Non-SQL failures, such as a failed connection string lookup, keep their
                        // own message.
                        error = ex.Message;
                    }
                }
            }

            return uRezultat;
        }
        /// <summary>  
        /// metoda koja poziva Stored proceduru
        /// i vraca podatke iz baze.
        /// </summary>
        /// <param name="StoredProcedure">procedura koja se poziva</param>
        /// <param name="parameters">parametri koji se salju Stored Proceduri</param>
        /// <param name="xDaliPrikazujemPoruku">da li se greska prikazuje korisniku</param>
        /// <param name="xPraznimDataSet">da li se DataSet prazni u slucaju greske</param>
        /// <param name="imeBaze">ime baze na koju se povezuje</param>
        /// <param name="outPar">out parametar koji se dobija sa Stored procedure</param>
        /// <param name="error">error text</param>
        /// <returns>vraca popunjenu Data Set tabelu sa podacima</returns>
        public static DataSet EpH_VratiDataSetPodaci(
            string StoredProcedure,
            Object[,] parameters,
            bool xDaliPrikazujemPoruku,
            bool xPraznimDataSet,
            string imeBaze,
            ref EpH_OutputParameter outPar,
            ref string error)
        {
            DataSet uRezultat = new DataSet();

            if (string.IsNullOrWhiteSpace(StoredProcedure))
            {
                error = "Nije definisana procedura";
                return uRezultat;
            }

            if (parameters == null)
            {
                error = "Nije popunjena lista parametara";
                return uRezultat;
            }

            if (!(parameters.Length > 0))
            {
                error = "Nije popunjena lista parametara";
                return uRezultat;
            }

            //kreiranje data adaptera
            using (SqlDataAdapter da = new SqlDataAdapter())
            {
                using (SqlConnection cn = new SqlConnection())
                {
                    if (string.IsNullOrWhiteSpace(imeBaze))
                    {
                        imeBaze = "Hubie";
                    }

                    try
                    {
                        int param_length = parameters.Length / 2;

                        cn.ConnectionString = AppSettingsHelper.FormirajKonekcioniStringZaBazu(imeBaze);

                        // This command is local, so unlike the ref overload the caller has no
                        // handle on it.
                        using (SqlCommand cmd = new SqlCommand(StoredProcedure, cn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.CommandTimeout = Int32.MaxValue - 2;
                            SqlParameter parRetVal = cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                            parRetVal.Direction = ParameterDirection.ReturnValue;


                            for (int a = 0; a < param_length; a++)
                            {
                                cmd.Parameters.Add(KreirajParametar(parameters[a, 0]
                                                        , parameters[a, 1]));
                            }

                            // outPar may be null, and then the procedure runs with input
                            // parameters only. A name not found among the added parameters is
                            // ignored by the catch.
                            if (outPar != null)
                            {
                                try
                                {
                                    cmd.Parameters[outPar.PARAMETER_NAME].Direction = ParameterDirection.Output;

                                    if (outPar.PARAMETER_LEN > 0)
                                        cmd.Parameters[outPar.PARAMETER_NAME].Size = outPar.PARAMETER_LEN;

                                }
                                catch
                                {
                                    // bice izjebano kucanje parametara
                                }
                            }

                            da.SelectCommand = cmd;
                            da.Fill(uRezultat);

                            // Read after Fill, when the reader is closed and output values are
                            // set. If the lookup fails, OUTPUT_VALUE keeps its previous value.
                            if (outPar != null)
                            {
                                try
                                {
                                    outPar.OUTPUT_VALUE = cmd.Parameters[outPar.PARAMETER_NAME].Value;

                                }
                                catch
                                {
                                    // bice izjebano kucanje parametara
                                }
                            }
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        string errorMessage = sqlEx.Message;
                        // Same cancelled-command check as in the overload above.
                        if (sqlEx.Number == 0 && sqlEx.State == 0 && sqlEx.Class == 11 && errorMessage.Contains("Operation cancelled by user."))
                        {
                            errorMessage = Class1.EpH_GetTekstPoruke(Tp.akcija_prekinuta);
                        }

                        if (xDaliPrikazujemPoruku)
                        {
                            HubieDialogs.PorukaDlg.PrikaziGresku(errorMessage);
                        }

                        if (xPraznimDataSet)
                        {
                            uRezultat = new DataSet();
                        }

                        error = errorMessage;
                    }
                    catch (Exception ex)
                    {
                        if (xDaliPrikazujemPoruku)
                        {
                            HubieDialogs.PorukaDlg.PrikaziGresku(ex.Message);
                        }

                        // Only a true flag discards rows that Fill had already loaded.
                        if (xPraznimDataSet)
                        {
                            uRezultat = new DataSet();
                        }

                        error = ex.Message;
                    }
                }
            }

            return uRezultat;
        }
        /// <summary>  
        /// metoda koja poziva Stored proceduru
        /// i vraca podatke iz baze.
        /// </summary>
        /// <param name="StoredProcedure">procedura koja se poziva</param>
        /// <param name="parameters">parametri koji se salju Stored Proceduri</param>
        /// <param name="xDaliPrikazujemPoruku">da li se greska prikazuje korisniku</param>
        /// <param name="xPraznimDataSet">da li se DataSet prazni u slucaju greske</param>
        /// <param name="imeBaze">ime baze na koju se povezuje</param>
        /// <param name="error">error text</param>
        /// <returns>vraca popunjenu Data Set tabelu sa podacima</returns>
        public static DataSet EpH_VratiDataSetPodaci(
            string StoredProcedure,
            Object[,] parameters,
            bool xDaliPrikazujemPoruku,
            bool xPraznimDataSet,
            string imeBaze,
            ref string error)
        {
            DataSet uRezultat = new DataSet();

            if (string.IsNullOrWhiteSpace(StoredProcedure))
            {
                error = "Nije definisana procedura";
                return uRezultat;
            }

            if (parameters == null)
            {
                error = "Nije popunjena lista parametara";
                return uRezultat;
            }

            if (!(parameters.Length > 0))
            {
                error = "Nije popunjena lista parametara";
                return uRezultat;
            }

            //kreiranje data adaptera
            using (SqlDataAdapter da = new SqlDataAdapter())
            {
                using (SqlConnection cn = new SqlConnection())
                {
                    if (string.IsNullOrWhiteSpace(imeBaze))
                    {
                        imeBaze = "Hubie";
                    }

                    try
                    {
                        int param_length = parameters.Length / 2;

                        cn.ConnectionString = AppSettingsHelper.FormirajKonekcioniStringZaBazu(imeBaze);

                        // Only input parameters and the return-value slot are bound here; no
                        // output values are read back.
                        using (SqlCommand cmd = new SqlCommand(StoredProcedure, cn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.CommandTimeout = Int32.MaxValue - 2;
                            SqlParameter parRetVal = cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                            parRetVal.Direction = ParameterDirection.ReturnValue;


                            for (int a = 0; a < param_length; a++)
                            {
                                cmd.Parameters.Add(KreirajParametar(parameters[a, 0]
                                                        , parameters[a, 1]));
                            }

                            da.SelectCommand = cmd;
                            // Any failure in Fill goes to one of the two catch blocks below, so
                            // the method never throws it.
                            da.Fill(uRezultat);
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        string errorMessage = sqlEx.Message;
                        // Same cancelled-command check as in the overloads above.
                        if (sqlEx.Number == 0 && sqlEx.State == 0 && sqlEx.Class == 11 && errorMessage.Contains("Operation cancelled by user."))
                        {
                            errorMessage = Class1.EpH_GetTekstPoruke(Tp.akcija_prekinuta);
                        }

                        if (xDaliPrikazujemPoruku)
                        {
                            HubieDialogs.PorukaDlg.PrikaziGresku(errorMessage);
                        }

                        if (xPraznimDataSet)
                        {
                            uRezultat = new DataSet();
                        }

                        error = errorMessage;
                    }
                    catch (Exception ex)
                    {
                        if (xDaliPrikazujemPoruku)
                        {
                            HubieDialogs.PorukaDlg.PrikaziGresku(ex.Message);
                        }

                        if (xPraznimDataSet)
                        {
                            uRezultat = new DataSet();
                        }

                        error = ex.Message;
                    }
                }
            }

            return uRezultat;
        }

        /////////////////////////////////////////////////////////////////  
        // Function to return a SqlDBType for a variable.
        // It will only work for C# or C++ types(like int, bool, double)
        // and Structs like Date and Timestamp
        // It won't work for 'Object', etc. You'd have to add extra cases
        // to get it to work for 'Object' etc.
        /////////////////////////////////////////////////////////////////
        private static SqlDbType vratiTipParametra(object o)
        {
            // Maps by exact runtime type, so types not listed here, such as byte or DBNull, fall
            // through to NVarChar. A boxed nullable value arrives as its underlying
            // type. Null must be turned into DBNull before this is called, or GetType throws.
            if (o.GetType() == typeof(int))
            {
                return SqlDbType.Int;
            }
            else if (o.GetType() == typeof(Int64))
            {
                return SqlDbType.BigInt;
            }
            else if (o.GetType() == typeof(Int16))
            {
                return SqlDbType.SmallInt;
            }
            else if (o.GetType() == typeof(DateTime))
            {
                // Maps to the older DateTime type, so values before 1753 cannot be sent this way.
                return SqlDbType.DateTime;
            }
            else if (o.GetType() == typeof(string))
            {
                return SqlDbType.NVarChar;
            }
            else if (o.GetType() == typeof(Boolean))
            {
                return SqlDbType.Bit;
            }
            else if (o.GetType() == typeof(Decimal))
            {
                return SqlDbType.Decimal;
            }
            else if (o.GetType() == typeof(Double))
            {
                return SqlDbType.Float;
            }
            else if (o.GetType() == typeof(Single))
            {
                return SqlDbType.Real;
            }
            else if (o.GetType() == typeof(System.Data.DataTable))
            {
                // A DataTable is sent as a table-valued parameter, and vratiNazivTipa supplies the
                // TypeName it needs.
                return SqlDbType.Structured;
            }
            else if (o.GetType() == typeof(Guid))
            {
                return SqlDbType.UniqueIdentifier;
            }
            else if (o.GetType() == typeof(byte[]))
            {
                return SqlDbType.VarBinary;
            }
            else if (o.GetType() == typeof(XmlDocument))
            {
                return SqlDbType.Xml;
            }
            // just the default fall-back here.
            // obviously won't work for 'Object', but
            // can be made to work with extra cases, 
            // (converting them into base types)
            return SqlDbType.NVarChar;
        }//eof function 

        /// <summary>
        /// funkcija za utvrdivanje naziva tipa
        /// </summary>
        /// <param name="o">object</param>
        /// <returns>string type name</returns>
        private static string vratiNazivTipa(object o)
        {
            // Only a DataTable gets a type name. Its TableName with dbo. in front must match a
            // table type on the server, so a table named Stavke is sent as dbo.Stavke. Every other
            // value gets an empty TypeName.
            if (o.GetType() == typeof(System.Data.DataTable))
            {
                return "dbo." + ((DataTable)o).TableName;
            }
            else
            {
                return "";
            }
        }// eof function

        /////////////////////////////////////////////////////////////////  
        // Function to create the parameter object
        // IT SUPPORTS NULL PARAMS AS WELL.
        // in .Net 4.0 the passed Null param throws errors, 
        // so you should send Convert.DBNull as the param value, NOT just null.
        /////////////////////////////////////////////////////////////////
        private static SqlParameter KreirajParametar(object naziv, object vrednost)
        {
            // null becomes DBNull before typing, because vratiTipParametra calls GetType and would
            // throw on null.
            if (vrednost == null)
            {
                vrednost = Convert.DBNull;
            }

            // DBNull is not in the type map, so a null value is typed NVarChar.
            SqlDbType param_type = vratiTipParametra(vrednost);

            SqlParameter parametar = new SqlParameter();
            // A reference comparison works here because Convert.DBNull is the single DBNull.Value
            // instance.
            if (vrednost == Convert.DBNull)
            {
                // Size -1 makes a null value an nvarchar(max) parameter, which also leaves room
                // when it is used as an output.
                parametar = new SqlParameter(naziv.ToString(), param_type, -1)
                {
                    TypeName = vratiNazivTipa(vrednost),
                    Value = vrednost
                };
            }
            else
            {
                // No size is given, so SqlClient derives one from the value, for example the
                // length of a string.
                parametar = new SqlParameter(naziv.ToString(), param_type)
                {
                    TypeName = vratiNazivTipa(vrednost),
                    Value = vrednost
                };
            }

            return parametar;
        }
    }
}
