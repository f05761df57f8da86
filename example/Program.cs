// Does the COM client's part: Example server service user password company sql
using System;
using KNmPlanoBD;

public static class Program
{
    public static int Main(string[] args)
    {
        var knm = new KNmPlano();
        // args[0] is the server's host and port and args[1] its service path; the login and every
        // later call go to that server.
        knm.Set_Appserver(args[0], args[1]);
        int answer = knm.ProgramLogin(new object[] { args[2], args[3] }, out object user, out string error);
        Console.WriteLine("ProgramLogin: " + answer + " " + (answer == 0 ? string.Join(" ", (object[])user) : error));
        if (answer == 0)
        {
            knm.AsignaEmpresa(new object[] { args[4] });
            answer = knm.EjecutarSQL(new object[] { args[5] }, out object rows, out error);
            Console.WriteLine("EjecutarSQL: " + answer + " " + (answer == 0 ? string.Join(" ", (object[])rows) : error));
            Console.WriteLine("BuscarFechaServidor: " + knm.BuscarFechaServidor());
        }
        // The exit code is ProgramLogin's answer when login fails and EjecutarSQL's otherwise, so
        // 0 means both succeeded.
        knm.Dispose();
        return answer;
    }
}
