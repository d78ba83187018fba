// Does the COM client's part: logs in through KGeCpeor, asks the server's date and runs one SQL.
using System;
using KGeCpeorBD;

namespace Cliente
{
    class Program
    {
        /// <summary>
        /// Arguments: CONEXION AMBIENTE USER PASSWORD
        /// </summary>
        static void Main(string[] args)
        {
            KGeCpeor cliente = new KGeCpeor();
            cliente.Set_Appserver(args[1], args[0]);

            object datos;
            string error;
            int resultado = cliente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + resultado + " " + error);
            if (resultado == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
                resultado = cliente.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out datos, out error);
                Console.WriteLine("EjecutarSQL: " + resultado + " " + string.Join(" | ", (object[])datos) + error);
            }
            cliente.Dispose();
        }
    }
}
