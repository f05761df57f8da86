/*
 * Tests KNmPlano end to end against the KNmPlanoWCF server, which each test hosts in-process on
 * its own loopback port with its own data folder. The constructor starts the host, points the
 * client at it and logs in, keeping the answer in login and loginData. RestartServer keeps the
 * port and data files but drops the client's session. AnswerLost kills a child-process server in
 * the middle of a call. Together they show which calls recover and which fail with a COMException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using KNmPlanoBD;
using Xunit;

/// <summary>
/// Each test opens the application server's stand-in on a free loopback port with its own data
/// folder, then goes through KNmPlano as the COM client does: Set_Appserver, then ProgramLogin.
/// </summary>
public class KNmPlanoTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh, uniquely named folder
    /// with its own knmplano.db.
    /// </summary>
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    private readonly int port = FreePort();
    private ServiceHost host;
    private readonly KNmPlano knm = new KNmPlano();
    private readonly int login;
    private readonly object loginData;
    private object owner;

    public KNmPlanoTests()
    {
        host = KNmPlanoWCF.Program.Start(port, "KNmPlanoWCF", folder);
        knm.Set_Appserver("localhost:" + port, "KNmPlanoWCF");
        login = knm.ProgramLogin(new object[] { "admin", "clave" }, out loginData, out string error);
    }

    public void Dispose()
    {
        knm.Dispose();
        host.Close();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Binding to port 0 makes the OS choose a free loopback port, and the listener is stopped so
    /// the host can take that port.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Reopens the host on the same port and folder, so the data files survive, but the client
    /// keeps its old session, which the new host no longer has.
    /// </summary>
    private void RestartServer()
    {
        host.Close();
        host = KNmPlanoWCF.Program.Start(port, "KNmPlanoWCF", folder);
    }

    /// <summary>
    /// Repeats the constructor's connection and login, ignoring the answer, to get a fresh session.
    /// </summary>
    private void Login()
    {
        knm.Set_Appserver("localhost:" + port, "KNmPlanoWCF");
        knm.ProgramLogin(new object[] { "admin", "clave" }, out _, out _);
    }

    /// <summary>Runs call against the server in a process of its own and kills that process while the call runs, then logs in again as the client does after the "ingrese nuevamente" message.</summary>
    private void AnswerLost(Func<object> call)
    {
        // Frees the port for the child process, which serves the same folder.
        host.Close();
        var info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KNmPlanoWCF.exe") + " " + port + " KNmPlanoWCF " + folder) { UseShellExecute = false, RedirectStandardOutput = true };
        using (var server = Process.Start(info))
        {
            // Main prints its line only after Start has opened the endpoint, so reading it waits
            // until the child accepts calls.
            server.StandardOutput.ReadLine();
            Login();
            // The kill fires 300 ms into the call, so the call must still be running then.
            var kill = Task.Delay(300).ContinueWith(started => server.Kill());
            var lost = Record.Exception(call);
            // Waiting for the kill and the exit releases the port before the in-process host is
            // reopened on it.
            kill.Wait();
            server.WaitForExit();
            Assert.Contains("ingrese nuevamente", Assert.IsType<COMException>(lost).Message);
        }
        host = KNmPlanoWCF.Program.Start(port, "KNmPlanoWCF", folder);
        Login();
    }

    private object[] Sql(params object[] data)
    {
        Assert.Equal(0, knm.EjecutarSQL(data, out object rows, out string error));
        return (object[])rows;
    }

    private static string Text(object packet)
    {
        return Encoding.UTF8.GetString((byte[])packet);
    }

    [Fact]
    public void ProgramLoginAnswersTheUserOrTheRefusal()
    {
        Assert.Equal(0, login);
        Assert.Equal(new object[] { "admin" }, (object[])loginData);
        Assert.Equal(1, knm.ProgramLogin(new object[] { "admin", "" }, out _, out string error));
        Assert.NotEmpty(error);
        // After a restart the client's session is gone, and ProgramLogin is expected to answer 1
        // with an error text instead of throwing.
        RestartServer();
        Assert.Equal(1, knm.ProgramLogin(new object[] { "admin", "clave" }, out _, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void AsignaEmpresaSwitchesTheCompanyData()
    {
        Sql("CREATE TABLE base (a)");
        knm.AsignaEmpresa(new object[] { "emp1" });
        Sql("CREATE TABLE emp (a)");
        // Only emp is listed, because after AsignaEmpresa the session works on emp1.db while base
        // stays in knmplano.db.
        knm.ListarTablasDB(new object[0], out object tables, out _);
        Assert.Equal(new object[] { "emp" }, (object[])tables);
        Assert.True(File.Exists(Path.Combine(folder, "emp1.db")));
    }

    [Fact]
    public void EjecutarSQLChangesAndReadsRows()
    {
        Sql("CREATE TABLE t (a, b)");
        // A statement that reads no columns answers [rows changed], so the two-row insert gives
        // [2]. Column values come back as long, hence 1L and 2L.
        Assert.Equal(new object[] { 2 }, Sql("INSERT INTO t VALUES (@p1, @p2), (@p3, @p4)", 1L, "uno", 2L, "dos"));
        // Rows come back flattened: two rows of two columns make four values in row order.
        Assert.Equal(new object[] { 1L, "uno", 2L, "dos" }, Sql("SELECT a, b FROM t ORDER BY a"));
    }

    [Fact]
    public void ListsTablesAndTheFieldsThatMatch()
    {
        Sql("CREATE TABLE t (a, b)");
        Sql("CREATE TABLE s (c)");
        Sql("INSERT INTO t VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
        Assert.Equal(0, knm.ListarTablasDB(new object[0], out object tables, out _));
        Assert.Equal(new object[] { "s", "t" }, (object[])tables);
        // The three items become SELECT a, b FROM t WHERE a > 1, which keeps rows 2 and 3.
        Assert.Equal(0, knm.ListarCampos(new object[] { "a, b", "t", "a > 1" }, out object rows, out _));
        Assert.Equal(new object[] { 2L, "dos", 3L, "tres" }, (object[])rows);
    }

    [Fact]
    public void BadSqlAnswersOneWithTheErrorText()
    {
        Assert.Equal(1, knm.EjecutarSQL(new object[] { "SELEC 1" }, out _, out string error));
        Assert.Contains("syntax error", error);
        Assert.Equal(1, knm.ListarCampos(new object[] { "a", "missing", "" }, out _, out error));
        Assert.Contains("no such table", error);
    }

    [Fact]
    public void GenericHandsTheDataToTheServerAndBack()
    {
        Assert.Equal(0, knm.Generic(new object[] { "a", 2 }, out object data));
        Assert.Equal(new object[] { "a", 2 }, (object[])data);
    }

    [Fact]
    public void BuscarFechaServidorGivesTheServerDate()
    {
        Assert.InRange(knm.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void FindsTheProgramFileAndRecordsTheExit()
    {
        knm.BuscarPathProgramaArreglo(new object[] { "NOMINA", "arbol" }, "x=1", "A", "admin", out object data);
        // The path is the data folder plus the first item and .app, and the parameters text comes
        // back unchanged.
        Assert.Equal(new object[] { Path.Combine(folder, "NOMINA.app"), "x=1" }, (object[])data);
        knm.ActualizarSalidas("NOMINA");
        Assert.Equal(new object[] { "NOMINA" }, Sql("SELECT codigo FROM SALIDAS"));
    }

    [Fact]
    public void GenerarRMTGivesTheServerResult()
    {
        Assert.Equal(3, knm.GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void ProvidersMoveRecordsAndChanges()
    {
        Sql("CREATE TABLE t (a, b)");
        // The server answers null when no row failed, and the client passes that on as
        // DBNull.Value.
        Assert.Equal(DBNull.Value, knm.AS_ApplyUpdates("t", Encoding.UTF8.GetBytes("1\tuno\n2\tdos"), 0, out int errors, ref owner));
        Assert.Equal(0, errors);
        Assert.Equal("t", knm.AS_GetProviderNames());
        object parameters = new object[0];
        // Count 0 means no row limit, and the empty CommandText makes the server read SELECT *
        // FROM t.
        Assert.Equal("1\tuno\n2\tdos", Text(knm.AS_GetRecords("t", 0, out int count, 0, "", ref parameters, ref owner)));
        Assert.Equal(2, count);
        Assert.Equal("a,b", knm.AS_GetParams("t", ref owner));
        Assert.Equal("2\tdos", Text(knm.AS_RowRequest("t", 2, 0, ref owner)));
        Assert.Equal("x,y", knm.AS_DataRequest("t", new object[] { "x", "y" }));
        // The single value binds to @p1. The rows were applied as text, so a holds strings and the
        // row left is "2".
        parameters = "1";
        knm.AS_Execute("t", "DELETE FROM t WHERE a = @p1", ref parameters, ref owner);
        Assert.Equal(new object[] { "2" }, Sql("SELECT a FROM t"));
    }

    [Fact]
    public void AfterALostConnectionOnlyTheRetryingCallsAnswer()
    {
        Sql("CREATE TABLE t (a)");
        Sql("INSERT INTO t VALUES (1), (2)");
        RestartServer();
        object parameters = new object[0];
        Assert.Equal("1\n2", Text(knm.AS_GetRecords("t", 0, out _, 0, "", ref parameters, ref owner)));
        // A change that the server made before its answer was lost is not sent again.
        Sql("CREATE TABLE n (x)");
        // n gets 600 rows, and the trigger's threefold self-join counts 600³ rows. Inserting 'dos'
        // therefore keeps the server busy past the 300 ms kill, after 'uno' has been stored.
        Sql("INSERT INTO n WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 600) SELECT x FROM c");
        Sql("CREATE TRIGGER slow AFTER INSERT ON t WHEN NEW.a = 'dos' BEGIN SELECT count(*) FROM n a, n b, n c; END");
        AnswerLost(() => knm.EjecutarSQL(new object[] { "INSERT INTO t VALUES ('uno'); INSERT INTO t VALUES ('dos')" }, out _, out _));
        AnswerLost(() => knm.AS_ApplyUpdates("t", Encoding.UTF8.GetBytes("uno\ndos"), 0, out _, ref owner));
        // Each lost call stored its 'uno' before the kill, so there are exactly two; a resent call
        // would have added a third.
        Assert.Equal(new object[] { 2L }, Sql("SELECT count(*) FROM t WHERE a = 'uno'"));
        RestartServer();
        // After the restart, Generic and AS_Execute fail with a COMException rather than
        // answering.
        var lost = Assert.Throws<COMException>(() => knm.Generic(new object[] { "a" }, out _));
        Assert.Contains("ingrese nuevamente", lost.Message);
        Assert.Throws<COMException>(() => knm.AS_Execute("t", "DELETE FROM t", ref parameters, ref owner));
    }

    [Fact]
    public void AServerFaultReachesTheCallerWithItsText()
    {
        object parameters = null;
        // The server's fault text, here SQLite's message, reaches the caller inside the
        // COMException.
        var fault = Assert.Throws<COMException>(() => knm.AS_Execute("t", "DELETE FROM missing", ref parameters, ref owner));
        Assert.Contains("no such table", fault.Message);
    }

    [Fact]
    public void DBNullArgumentsReachTheServerAsOneEmptyString()
    {
        // DBNull becomes a one-item array holding an empty string, which Generic echoes back.
        Assert.Equal(0, knm.Generic(DBNull.Value, out object data));
        Assert.Equal(new object[] { "" }, (object[])data);
        Assert.Equal("", knm.AS_DataRequest("t", DBNull.Value));
        object parameters = DBNull.Value;
        // The same empty string, bound as @p1, reads as text of length 0.
        Assert.Equal("text\t0", Text(knm.AS_GetRecords("t", 0, out _, 0, "SELECT typeof(@p1), length(@p1)", ref parameters, ref owner)));
    }

    [Fact]
    public void ACallAfterDisposeFails()
    {
        knm.Dispose();
        Assert.Throws<COMException>(() => knm.BuscarFechaServidor());
    }
}
