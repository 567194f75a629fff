// Does the Delphi Midas client's part: creates KSoCnpla, connects, logs in, stores and reads back records.
// Usage: dotnet run --project example -- <server> <port> <user> <password>
using System;
using KSoCnplaBD;

KSoCnpla server = new KSoCnpla();
server.Set_Appserver(args[0], args[1]);
int code = server.ProgramLogin(new object[] { args[2], args[3] }, out object data, out string error);
Console.WriteLine("ProgramLogin: " + code + " " + error);
// ProgramLogin also returns 0 when the connection fails and puts that error in error, so 0 alone
// does not prove the server answered.
if (code == 0)
{
    object ownerData = null;
    server.AS_ApplyUpdates("Empleados", new object[] { "1001", "Ana Perez" }, -1, out int errorCount, ref ownerData);
    // The client sends a DBNull.Value Params as an empty array.
    object parameters = DBNull.Value;
    object records = server.AS_GetRecords("Empleados", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
    Console.WriteLine("AS_GetRecords: " + recsOut + " " + string.Join(", ", (object[])records));
    Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
}
server.Dispose();
