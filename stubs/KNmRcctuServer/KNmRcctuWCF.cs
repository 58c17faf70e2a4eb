// Stand-in for the application server's IKNmRcctuWCF service: keeps providers (lists of rows) in
// memory, shared by all sessions, and answers each call from what it brought. It runs no SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmRcctuBD.ServiceReference;

namespace KNmRcctuServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRcctuWCF : IKNmRcctuWCF
    {
        class Provider
        {
            public readonly List<object[]> Rows = new List<object[]>();
            public string CommandText;
            public object Params;
        }

        static readonly Dictionary<string, Provider> Providers = new Dictionary<string, Provider>();

        /// <summary>Every call received: the operation's name and its arguments.</summary>
        public static readonly List<Tuple<string, object[]>> Calls = new List<Tuple<string, object[]>>();

        static void Record(string operation, params object[] args)
        {
            lock (Calls)
                Calls.Add(Tuple.Create(operation, args));
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
        }

        static string Show(object value)
        {
            var array = value as object[];
            return array == null ? Convert.ToString(value) : "{" + string.Join(", ", array.Select(Show)) + "}";
        }

        static Provider Find(string name, bool create = false)
        {
            lock (Providers)
            {
                Provider provider;
                if (!Providers.TryGetValue(name, out provider))
                {
                    if (!create)
                        throw new FaultException("Proveedor desconocido: " + name);
                    Providers[name] = provider = new Provider();
                }
                return provider;
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Record("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            var provider = Find(ProviderName, true);
            lock (provider)
                provider.Rows.AddRange(((object[])Delta).Cast<object[]>());
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Record("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            var provider = Find(ProviderName);
            object[] rows;
            lock (provider)
                rows = (Count < 0 ? provider.Rows : provider.Rows.Take(Count)).ToArray<object>();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Record("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        /// <summary>
        /// The names joined by commas: the contract gives this operation no known types, so an
        /// object[] could not be sent in its object slot.
        /// </summary>
        public object AS_GetProviderNames()
        {
            Record("AS_GetProviderNames");
            lock (Providers)
                return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Record("AS_GetParams", ProviderName, OwnerData);
            return Find(ProviderName).Params;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Record("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Record("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            var provider = Find(ProviderName, true);
            lock (provider)
            {
                provider.CommandText = CommandText;
                provider.Params = Params;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Record("ProgramLogin", (object)pDataIN);
            string user = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : null;
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = null;
                pStError = "Debe indicar el usuario";
                return 1;
            }
            pDataOUT = new object[] { user, DateTime.Now };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Record("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Record("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Record("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Record("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)(program + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Record("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Record("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Record("EjecutarSQL", (object)pDataIN);
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = null;
                pStError = "Debe indicar la sentencia SQL";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
