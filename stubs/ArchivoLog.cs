// Stand-in for Gisa.ArchivoLog, the maker's own log library, which can't be had here:
// writes each message, dated, as a line of logFile.txt in the program's folder.
using System;
using System.IO;

namespace Gisa;

public class ArchivoLog {
    public void AgregaLog( string mensaje, bool agrega ) {
        string sRuta = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "logFile.txt" );
        using( StreamWriter outfile = new StreamWriter( sRuta, agrega ) ) {
            outfile.Write( DateTime.Now.ToString() + ":" + mensaje + Environment.NewLine );
        }
    }
}
