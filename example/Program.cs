// Does the desktop program's part: dotnet run --project example -- HOST PORT USER
using System;
using System.Linq;
using KNmClideBD;

// KNmClide picks the server by host and port as text, as Set_Appserver takes them. The command
// line gives both.
KNmClide clide = new KNmClide();
clide.Set_Appserver(args[0], args[1]);
int login = clide.ProgramLogin(new object[] { args[2] }, out object data, out string error);
Console.WriteLine("ProgramLogin: " + login + " " + Show(data) + " " + error);
// A login result of 0 is taken as success, and only then are the other calls made.
if (login == 0)
{
    int sql = clide.EjecutarSQL(new object[] { "SELECT CURRENT_TIMESTAMP" }, out object rows, out string sqlError);
    Console.WriteLine("EjecutarSQL: " + sql + " " + Show(rows) + " " + sqlError);
    // This is typed object rather than object[] because AS_GetRecords takes Params and OwnerData
    // by ref object.
    object parameters = new object[] { "01" };
    object owner = null;
    object records = clide.AS_GetRecords("dspEmpresas", -1, out int count, 0, "SELECT * FROM EMPRESAS WHERE CODIGO = :CODIGO", ref parameters, ref owner);
    Console.WriteLine("AS_GetRecords: " + count + " " + Show(records));
}
clide.Dispose();

static string Show(object value)
{
    // Prints nested object arrays item by item, recursively, because ToString of an array gives
    // only its type name.
    return value is object[] items ? "[" + string.Join(", ", items.Select(Show)) + "]" : Convert.ToString(value);
}
