// Stand-in of the host's stored procedure broker (BrokerPomocnaSO): runs a procedure of the named
// database on the SQL Server from the settings (AppSettingsHelper) with positional parameter values;
// the parameter names come from the server (SqlCommandBuilder.DeriveParameters).
// Europos.SistemskeOperacije names the same class.
using System.Data;
using System.Data.SqlClient;

namespace Albeno.SistemskeOperacije
{
    public class BrokerPomocnaSO
    {
        /// <summary>
        /// Runs the procedure and returns every result set; parametri are the values of its input
        /// parameters in declaration order.
        /// </summary>
        public DataSet IzvrsiStoredProceduru(string baza, string procedura, object[] parametri)
        {
            // Without a server in the settings there is nothing to connect to (fail at once, not after a timeout).
            if (Albeno.Systems.Configurations.AppSettingsHelper.Podesavanje("SQL_SERVER", "").Length == 0)
                throw new System.InvalidOperationException("SQL_SERVER is not set: no database for " + procedura);
            using (SqlConnection cn = new SqlConnection(Albeno.Systems.Configurations.AppSettingsHelper.FormirajKonekcioniStringZaBazu(baza)))
            using (SqlCommand cmd = new SqlCommand(procedura, cn) { CommandType = CommandType.StoredProcedure })
            {
                cn.Open();
                SqlCommandBuilder.DeriveParameters(cmd);
                int i = 0;
                foreach (SqlParameter p in cmd.Parameters)
                {
                    if (p.Direction == ParameterDirection.ReturnValue)
                        continue;
                    p.Value = parametri != null && i < parametri.Length ? parametri[i] ?? System.DBNull.Value : System.DBNull.Value;
                    i++;
                }
                DataSet ds = new DataSet();
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    da.Fill(ds);
                return ds;
            }
        }
    }
}

namespace Europos.SistemskeOperacije
{
    public class BrokerPomocnaSO : Albeno.SistemskeOperacije.BrokerPomocnaSO { }
}
