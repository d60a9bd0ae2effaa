using System;
using KNmFsapsBD;

namespace ComClient
{
    /// <summary>
    /// Does what the desktop program does through COM: creates KNmFsaps, points it at the
    /// application server, logs in and runs one SQL statement.
    /// Usage: ComClient baseAddress serviceName user password sql
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new KNmFsaps();
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine(login == 0 ? "Login: 0" : "Login: " + login + " " + error);
            Console.WriteLine("Fecha del servidor: " + server.BuscarFechaServidor());
            object rows;
            if (server.EjecutarSQL(new object[] { args[4] }, out rows, out error) == 0)
                foreach (object row in (object[])rows)
                    Console.WriteLine(row);
            else
                Console.WriteLine("Error: " + error);
            server.Dispose();
        }
    }
}
