// Plays the COM client's part: mono KNmRcctuExample.exe host:port service user
using System;
using KNmRcctuBD;

namespace KNmRcctuExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Disposing KNmRcctu at the end of the block closes its channel, and any call after
            // that throws COMException.
            using (var server = new KNmRcctu())
            {
                server.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                // Login must come first; args[2] is sent as the user. A nonzero result means
                // failure, and error then holds the reason.
                int login = server.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + error);
                if (login != 0)
                    return 1;

                int errorCount, recsOut;
                // DBNull.Value for Params is sent to the server as {""}; ownerData is passed by
                // ref to both provider calls.
                object ownerData = null, parameters = DBNull.Value;
                // Each row is an object[], and the delta is an array of rows.
                object[] delta = { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                server.AS_ApplyUpdates("Clientes", delta, 0, out errorCount, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + errorCount + " errors");
                // Count -1 asks for every record; the result is cast to object[], with one
                // object[] per row.
                var rows = (object[])server.AS_GetRecords("Clientes", -1, out recsOut, 0, "", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " rows");
                foreach (object[] row in rows)
                    Console.WriteLine("  " + string.Join(", ", row));
                Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
                return 0;
            }
        }
    }
}
