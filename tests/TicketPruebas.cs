/*
 * Runs the built program as a separate mono process and checks what it leaves behind: its log, the
 * ticket.txt it writes in its own folder, and the PDFs the TICKET printer drops into the user's
 * PDF folder. The PDFs are read with pdftotext, pdffonts and pdfimages. Inputs go in a
 * per-instance temporary folder through Escribe. The program is launched through Ejecuta, which
 * calls Corre. Each check records the time before running, because PdfsDesde waits for the print
 * queue to empty and keeps only PDFs written at or after that time.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace TicketGraficoV2.Pruebas;

// Corre el exe como lo corre el usuario: mono TicketGraficoV2.exe <log> <parámetros>, con la impresora TICKET (cups-pdf).
public class TicketPruebas {
    /// <summary>
    /// CodeBase is a file URI, so it is turned into a local path. That path is passed to mono, and
    /// its folder is where the program's ticket.txt and logFile.txt are read.
    /// </summary>
    static readonly string sPrograma = new Uri( typeof( Ticket ).Assembly.CodeBase ).LocalPath;
    static readonly string sCarpetaPrograma = Path.GetDirectoryName( sPrograma );
    static readonly string sCarpetaPdf = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.UserProfile ), "PDF" );
    /// <summary>
    /// A new GUID-named folder per instance; xUnit makes one instance per test, so tests do not
    /// share input files.
    /// </summary>
    readonly string sCarpeta = Path.Combine( Path.GetTempPath(), "ticket-" + Guid.NewGuid().ToString( "N" ) );

    public TicketPruebas() {
        Directory.CreateDirectory( sCarpeta );
    }

    [Fact]
    public void ImprimeTicketConLogoQRyNegritas() {
        string[] aRenglones = {
            "TIENDA LA ESPAÑOLA                       ",
            "Café americano           $  35.00        ",
            "Pan dulce                $  18.50        ",
            "TOTAL:                   <N>$295.50</N>  ",
            "Gracias por su compra                    " };
        string sLogo = Path.Combine( sCarpeta, "logo.png" );
        using( Bitmap logo = new Bitmap( 40, 40 ) ) {
            using( Graphics g = Graphics.FromImage( logo ) ) {
                g.FillRectangle( Brushes.Red, 0, 0, 20, 20 );
            }
            logo.Save( sLogo );
        }
        // The ticket is written as Latin-1 while the parameters file is UTF-8, yet the accented
        // words must still come out in the PDF text checked below.
        string sTicket = Escribe( "ticket.txt", string.Join( "\r\n", aRenglones ), Encoding.GetEncoding( "ISO-8859-1" ) );
        // Order of the parameters: printer name, ticket path, logo path and QR content, one per
        // line, ending in a line break.
        string sParametros = Escribe( "params.txt", "TICKET\r\n" + sTicket + "\r\n" + sLogo + "\r\nhttps://ejemplo.mx/factura/123\r\n", Encoding.UTF8 );
        string sLog = Path.Combine( sCarpeta, "log.txt" );
        DateTime inicio = DateTime.Now;

        Ejecuta( sLog, sParametros );

        // Keeps only what follows the last colon of each line, so the timestamp before the message
        // is dropped and only the step names are compared.
        string[] aPasos = File.ReadAllLines( sLog ).Select( l => l.Substring( l.LastIndexOf( ':' ) + 1 ) ).ToArray();
        Assert.Equal( new[] { "Inicia Proceso", "Leer archivo del ticket", "Imprimiendo ticket", "Termina proceso" }, aPasos );
        // Los renglones se cortan al ancho del primero; las marcas <N> y </N> quedan como espacios.
        Assert.Equal( aRenglones.Select( r => r.Replace( "<N>", "   " ).Replace( "</N>", "    " ) ),
            File.ReadAllLines( Path.Combine( sCarpetaPrograma, "ticket.txt" ) ) );
        string sPdf = Assert.Single( PdfsDesde( inicio ) );
        string sTexto = Corre( "pdftotext", sPdf + " -" );
        // pdftotext ends each page with a form feed, so exactly one means a single-page ticket.
        Assert.Equal( 1, sTexto.Count( c => c == '\f' ) );
        foreach( string sEsperado in new[] { "TIENDA LA ESPAÑOLA", "Café americano", "Pan dulce", "TOTAL:", "$295.50", "Gracias por su compra" } )
            Assert.Contains( sEsperado, sTexto );
        // A bold font in the PDF shows that the <N> marks took effect.
        Assert.Contains( "Bold", Corre( "pdffonts", sPdf ) );
        // El logo y el QR, aunque el archivo de parámetros termine con salto de línea.
        Assert.Equal( 2, Corre( "pdfimages", "-list " + sPdf ).Split( '\n' ).Count( l => l.Contains( " image " ) ) );
    }

    [Fact]
    public void ImprimeSinLogoYConQRQueNoCabe() {
        string sTicket = Escribe( "ticket.txt", "TOTAL:  <N>$53.50</N>", Encoding.UTF8 );
        // Sólo impresora y ticket, con salto al final; logo vacío y un QR de más de 108 bytes, que no cabe en la versión 8 con corrección Q.
        foreach( string sParametros in new[] { "TICKET\r\n" + sTicket + "\r\n", "TICKET\r\n" + sTicket + "\r\n\r\n" + new string( 'x', 200 ) } ) {
            DateTime inicio = DateTime.Now;
            Ejecuta( Path.Combine( sCarpeta, "log.txt" ), Escribe( "params.txt", sParametros, Encoding.UTF8 ) );
            Assert.Contains( "$53.50", Corre( "pdftotext", Assert.Single( PdfsDesde( inicio ) ) + " -" ) );
        }
    }

    [Fact]
    public void ErroresSeEscribenEnElLogYNoImprimen() {
        string sLog = Path.Combine( sCarpeta, "log.txt" );
        string sLogPrograma = Path.Combine( sCarpetaPrograma, "logFile.txt" );
        // The program's own log is deleted first, so the check only sees the message from this run
        // without arguments.
        File.Delete( sLogPrograma );
        DateTime inicio = DateTime.Now;

        Ejecuta();
        Assert.Contains( "El exe no está recibiendo los parámetros requeridos", File.ReadAllText( sLogPrograma ) );

        string sNoExiste = Path.Combine( sCarpeta, "no-existe.txt" );
        Ejecuta( sLog, sNoExiste );
        Assert.Contains( "La ruta del archivo " + sNoExiste + " no es válida", File.ReadAllText( sLog ) );

        // An empty first line leaves the printer name blank.
        Ejecuta( sLog, Escribe( "params.txt", "\r\n" + Escribe( "ticket.txt", "A", Encoding.UTF8 ), Encoding.UTF8 ) );
        Assert.Contains( "Parámetros. Se debe de indicar la impresora", File.ReadAllText( sLog ) );

        // None of the three failed runs may have sent anything to the printer.
        Assert.Empty( PdfsDesde( inicio ) );
    }

    string Escribe( string sNombre, string sContenido, Encoding codificacion ) {
        string sRuta = Path.Combine( sCarpeta, sNombre );
        File.WriteAllText( sRuta, sContenido, codificacion );
        return sRuta;
    }

    static void Ejecuta( params string[] aArgumentos ) {
        Corre( "mono", sPrograma + " " + string.Join( " ", aArgumentos ) );
    }

    /// <summary>
    /// Standard output is read to the end before waiting, then the command gets 60 seconds to exit
    /// or the test fails.
    /// </summary>
    static string Corre( string sComando, string sArgumentos ) {
        ProcessStartInfo info = new ProcessStartInfo( sComando, sArgumentos ) {
            UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
        using( Process proceso = Process.Start( info ) ) {
            string sSalida = proceso.StandardOutput.ReadToEnd();
            Assert.True( proceso.WaitForExit( 60000 ), sComando + " no terminó" );
            return sSalida;
        }
    }

    // CUPS imprime aparte: espera a que la cola TICKET quede vacía y toma los PDF nuevos.
    static string[] PdfsDesde( DateTime inicio ) {
        // Polls lpstat every 500 ms, up to 120 times (about a minute), until no TICKET job is
        // listed; a missing PDF folder gives an empty result.
        for( int i = 0; i < 120 && Corre( "lpstat", "-o TICKET" ).Trim() != ""; i++ )
            Thread.Sleep( 500 );
        if( !Directory.Exists( sCarpetaPdf ) )
            return new string[0];
        return Directory.GetFiles( sCarpetaPdf, "*.pdf" ).Where( f => File.GetLastWriteTime( f ) >= inicio ).ToArray();
    }
}
