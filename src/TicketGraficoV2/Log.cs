/*
 * Writes one timestamped line per call to the file named at construction, appending when asked and
 * otherwise overwriting it.
 */
using System;
using System.IO;

namespace TicketGraficoV2;

class Log {
    string nombreArchivo;
    public Log( string nombre )     {
        nombreArchivo = nombre;
    }

    public void CreaLog( string mensaje, bool agrega = false ) {
        mensaje = string.Format( DateTime.Now.ToString() + ":" + mensaje );
        using( StreamWriter outfile = new StreamWriter( nombreArchivo, agrega ) ) {
            outfile.Write( mensaje + Environment.NewLine );
        }
    }
}
