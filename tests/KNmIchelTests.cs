/*
 * Drives KNmIchel against the in-memory KNmIchelWCF host on a loopback port, checking each result
 * as a COM client would see it. Most tests log in through Iniciar first. Each test writes to its
 * own provider name, because rows kept in the host's static table outlive the host. Reabrir
 * restarts the host to drop the client's session, and Leer checks the RecsOut and Params that
 * AS_GetRecords hands back.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

using KNmIchelWCFServer;
using Xunit;

namespace KNmIchelBD.Tests
{
    /// <summary>
    /// Calls KNmIchel as a COM client does, against the stand-in application server on a loopback
    /// port. The tests of one class run one at a time, so they share the port.
    /// </summary>
    public class KNmIchelTests : IDisposable
    {
        private const int Puerto = 8531;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test opens its own host here and
        /// Dispose closes it.
        /// </summary>
        private ServiceHost host = KNmIchelWCF.Abrir(Puerto, "ana", "secreto");
        private KNmIchel servidor = new KNmIchel();
        private object owner = null;
        private object datos;
        private string error;
        private int cuenta;

        public void Dispose()
        {
            host.Close();
        }

        private void Iniciar()
        {
            servidor.Set_Appserver("localhost", Puerto.ToString());
            // Logging in as ana with secreto must give 1, and datos and error keep the outputs for
            // the caller to check.
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
        }

        private void Reabrir(string clave)
        {
            // Restarting the host ends the server session of the client's channel. The new
            // password decides whether the client's next login can succeed.
            host.Close();
            host = KNmIchelWCF.Abrir(Puerto, "ana", clave);
        }

        private object[] Leer(string proveedor, int count, object parametros)
        {
            // The asserts expect RecsOut to equal the array length and Params to come back as the
            // empty string, whatever key was sent.
            object[] filas = (object[])servidor.AS_GetRecords(proveedor, count, out cuenta, 0, null, ref parametros, ref owner);
            Assert.Equal(filas.Length, cuenta);
            Assert.Equal("", parametros);
            return filas;
        }

        [Fact]
        public void ProgramLogin_da_1_con_el_usuario_o_0_con_el_texto_del_servidor()
        {
            Iniciar();
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "ana", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void AS_ApplyUpdates_guarda_las_filas_que_AS_GetRecords_devuelve()
        {
            Iniciar();
            object delta = new object[] { new object[] { "a", 1 }, new object[] { "b", 2 }, new object[] { "a", 3 } };
            // When no row is rejected the server returns null, which the test expects the client
            // to turn into DBNull.Value.
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("Filas", delta, 0, out cuenta, ref owner));
            Assert.Equal(0, cuenta);

            Assert.Equal(delta, Leer("Filas", -1, DBNull.Value));
            // Count 2 takes the first two rows in insertion order, key "a" matches the rows whose
            // first column is "a", and {"b"} is expected to select like a bare "b".
            Assert.Equal(new object[] { new object[] { "a", 1 }, new object[] { "b", 2 } }, Leer("Filas", 2, DBNull.Value));
            Assert.Equal(new object[] { new object[] { "a", 1 }, new object[] { "a", 3 } }, Leer("Filas", -1, "a"));
            Assert.Equal(new object[] { new object[] { "b", 2 } }, Leer("Filas", -1, new object[] { "b" }));
        }

        [Fact]
        public void AS_ApplyUpdates_devuelve_lo_que_no_es_fila()
        {
            Iniciar();
            // "suelto" is not an object[], so the server counts it as an error and returns it,
            // while {"a"} is stored.
            Assert.Equal(new object[] { "suelto" }, servidor.AS_ApplyUpdates("Errores", new object[] { new object[] { "a" }, "suelto" }, 0, out cuenta, ref owner));
            Assert.Equal(1, cuenta);
        }

        [Fact]
        public void Los_demas_miembros_de_IAppServer_llegan_al_proveedor()
        {
            Iniciar();
            servidor.AS_ApplyUpdates("Otros", new object[] { new object[] { "x", 1 }, new object[] { "y", 2 }, new object[] { "x", 3 } }, 0, out cuenta, ref owner);

            Assert.Contains("Otros", (object[])servidor.AS_GetProviderNames());
            // AS_GetParams gives the provider's row count, 3 after the rows sent above.
            Assert.Equal(3, servidor.AS_GetParams("Otros", ref owner));
            // AS_RowRequest returns the first row whose first column equals Row.
            Assert.Equal(new object[] { "y", 2 }, servidor.AS_RowRequest("Otros", "y", 0, ref owner));
            // The server echoes Data, and DBNull.Value is expected to arrive there as a
            // one-element array holding the empty string.
            Assert.Equal(new object[] { "" }, servidor.AS_DataRequest("Otros", DBNull.Value));
            object parametros = "x";
            // AS_Execute removes the rows keyed "x" and returns the number removed, 2, through
            // Params.
            servidor.AS_Execute("Otros", "", ref parametros, ref owner);
            Assert.Equal(2, parametros);

            // A fault from the server is expected to reach the caller as a COMException carrying
            // the fault text.
            COMException ex = Assert.Throws<COMException>(() => servidor.AS_GetParams("NoExiste", ref owner));
            Assert.Equal("Proveedor desconocido: NoExiste", ex.Message);
        }

        [Fact]
        public void Los_miembros_de_IKNmIchel_llegan_al_servidor_tras_el_login()
        {
            servidor.Set_Appserver("127.0.0.1", Puerto.ToString());
            // Before any login the server refuses each call with a fault, and only the message
            // text is checked.
            Assert.Contains("Sesión no iniciada", Assert.Throws<COMException>(() => servidor.ActualizarSalidas("P01")).Message);
            Assert.Contains("Sesión no iniciada", Assert.Throws<COMException>(() => servidor.AsignaEmpresa(new object[] { "E01" })).Message);
            Iniciar();

            Assert.Equal(2, servidor.Generic(new object[] { "a", 2 }, out datos));
            Assert.Equal(new object[] { "a", 2 }, datos);
            // Generic echoes its input and returns its length, so DBNull.Value becomes {""} with
            // length 1.
            Assert.Equal(1, servidor.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            servidor.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "par", "A", "ana", out datos);
            Assert.Equal(new object[] { new object[] { "P01", "P02" }, "par", "A", "ana" }, datos);
            Assert.Equal(2, servidor.GenerarRMT(new object[] { "R1", "R2" }));
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "SELECT 1", 5 }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1", 5 }, datos);
            Assert.Equal("", error);
            servidor.ActualizarSalidas("P01");
            servidor.AsignaEmpresa(new object[] { "E01" });
        }

        [Fact]
        public void Tras_una_sesion_caida_se_rehace_el_canal_y_el_login()
        {
            Iniciar();
            object delta = new object[] { new object[] { "c", 1 }, new object[] { "d", 2 } };
            servidor.AS_ApplyUpdates("Caida", delta, 0, out cuenta, ref owner);

            // Each restart drops the session, yet the calls still succeed, so KNmIchel is expected
            // to rebuild its channel and log in again with the earlier credentials.
            Reabrir("secreto");
            Assert.Equal(delta, Leer("Caida", -1, DBNull.Value));
            Reabrir("secreto");
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("Caida", new object[] { new object[] { "e", 3 } }, 0, out cuenta, ref owner));
            Reabrir("secreto");
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "SELECT 1", 5 }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1", 5 }, datos);

            // With the password changed the repeated login fails, and the server's login error is
            // expected as the message.
            Reabrir("otra");
            Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => servidor.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error)).Message);
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            // Disposing a KNmIchel that never connected is expected not to throw.
            new KNmIchel().Dispose();
            Iniciar();
            servidor.Dispose();
            // After Dispose a call is expected to fail with a COMException.
            Assert.Throws<COMException>(() => servidor.Generic(new object[] { "a" }, out datos));
        }
    }
}
