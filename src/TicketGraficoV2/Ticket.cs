/*
 * Runs a one-shot print job when the form loads. It reads a log path and a parameters file path
 * from the command line. From that file it takes the printer, the ticket file, an optional logo
 * and optional QR text, and prints the ticket through Configuracion. Every failed check logs a
 * message and closes the form, and the finally block closes it after success or an exception too,
 * so the form exists only while printing.
 */
using System;
using System.Collections.Generic;
using Gisa;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace TicketGraficoV2;

public partial class Ticket : Form {
    public Ticket() {
        InitializeComponent();
    }

    private void Ticket_Load( object sender,EventArgs e ) {
        imprimirFactura();
    }

    private void imprimirFactura() {
        Gisa.ArchivoLog oLog = new Gisa.ArchivoLog();
        try {
            Log oLogTicket;
            Configuracion configuracion = null;
            string[] aParametros, aArchivos, aNegritas;
            string sQR = "";
            string sLogo = "";
            string sError = "";
            string sArchivoLog = "";
            string sArchivoTicket = "";
            string sCad = "";
            string sMsg = "";
            string sTextoNegrita = "";
            string sParametros = "";
            string sNegritas = "";
            string sNombreImpresora = "";

            //************************************************
            //Se reciben parámetros
            //Parámetro 1: Ruta del archivo del log
            //Parámetro 2: Ruta del archivo de parámetros
            //(impresora, archivo del ticket, logo y texto del QR)
            //************************************************
            aParametros = Environment.GetCommandLineArgs();
            // GetCommandLineArgs puts the executable path at index 0, so two real arguments give a
            // length of 3.
            if( aParametros.Length < 3 ) {
                oLog.AgregaLog( "El exe no está recibiendo los parámetros requeridos", true );
                Close();
                return;
            }
            sArchivoLog = aParametros[1];
            sParametros = aParametros[2];
            oLogTicket = new Log( sArchivoLog );
            oLogTicket.CreaLog( "Inicia Proceso", true );
            if( !ValidaRuta( sParametros, ref sError ) ) {
                oLogTicket.CreaLog( sError, true );
                Close();
                return;
            }
            sCad = File.ReadAllText( sParametros );
            // The parameters file is split on carriage returns, one value per line; Replace
            // removes the line feed left at the start of each value after a CRLF.
            aArchivos = sCad.Split( Convert.ToChar( 13 ) );
            if( aArchivos.Length < 2 ) {
                oLogTicket.CreaLog( "Parámetros. Número de parámetros incorrectos en archivo", true );
                Close();
                return;
            }
            sNombreImpresora = aArchivos[0].Replace( "\n", "" );
            if( sNombreImpresora.Equals("") ) {
                oLogTicket.CreaLog( "Parámetros. Se debe de indicar la impresora", true );
                Close();
                return;
            }
            sArchivoTicket = aArchivos[1].Replace( "\n", "" );
            if( sArchivoTicket.Equals( "" ) ) {
                oLogTicket.CreaLog( "Parámetros. Se debe de indicar el archivo del ticket", true );
                Close();
                return;
            }
            if( !ValidaRuta( sArchivoTicket, ref sError ) ) {
                oLogTicket.CreaLog( sError, true );
                Close();
                return;
            }
            // The logo (third line) and QR text (fourth line) are optional; an empty logo line is
            // accepted and means no logo.
            if( aArchivos.Length > 2 ) {
                sLogo = aArchivos[2].Replace( "\n", "" );
                if( !sLogo.Equals( "" ) && !ValidaRuta( sLogo, ref sError ) ) {
                    oLogTicket.CreaLog( sError, true );
                    Close();
                    return;
                }
            }
            if( aArchivos.Length >= 4 )
                sQR = aArchivos[3].Replace( "\n", "" );
            sCad = File.ReadAllText( sArchivoTicket, Encoding.GetEncoding( "ISO-8859-1" ) );
            aNegritas = sCad.Split( Convert.ToChar( 13 ) );
            if( aNegritas.Length < 1 ) {
                oLogTicket.CreaLog( "Archivo ticket. El archivo se encuentra vacío", true );
                Close();
                return;
            }
            oLogTicket.CreaLog( "Leer archivo del ticket", true );
            // The first line fixes the row width, using its length as read. Each line with both
            // tags records its index and the text from "<N>" up to just before "</N>" (so
            // "<N>Total</N>" stores "<N>Total"). The tags then become 3 and 4 spaces, which keeps
            // the line's width unchanged.
            for( int j = 0; j < aNegritas.Length; j++ ) {
                if( j == 0 ) {
                    if( sNegritas.Contains( "<N>" ) && sNegritas.Contains( "</N>" ) ) {
                        configuracion = new Configuracion( aNegritas[j].Replace( "<N>", "" ).Replace( "</N>", "" ).Length + 7 );
                    } else {
                        configuracion = new Configuracion( aNegritas[j].Length );
                    }
                    configuracion.dicNegrita = new Dictionary<int,string>();
                }
                sNegritas = aNegritas[j];
                if( sNegritas.Contains( "<N>" ) && sNegritas.Contains( "</N>" ) ) {
                    sTextoNegrita = sNegritas.Substring( sNegritas.IndexOf( "<N>" ), sNegritas.IndexOf( "</N>" ) - sNegritas.IndexOf( "<N>" ) );
                    configuracion.dicNegrita.Add( j, sTextoNegrita );
                    sNegritas = sNegritas.Replace( "<N>", "   " );
                    sNegritas = sNegritas.Replace( "</N>", "    " );
                }
                // Lines are joined with no separator after their line feeds are removed, and
                // TextoProcesar then cuts the result back into rows of the first line's width.
                // With 40-character lines, each 40-character chunk is one original line, so the
                // chunks line up with the recorded indexes.
                sMsg = sMsg + sNegritas.Replace( "\n", "" );
            }
            // The text file written for printing goes in the program's own folder.
            configuracion.sRuta = AppDomain.CurrentDomain.BaseDirectory;
            configuracion.sQR = sQR;
            configuracion.sLogo = sLogo;
            configuracion.TextoProcesar( sMsg );
            oLogTicket.CreaLog( "Imprimiendo ticket", true );
            configuracion.ImprimeTicketsGrafico( 1, sNombreImpresora );
            oLogTicket.CreaLog( "Termina proceso", true );
        } catch( Exception Ex ) {
            oLog.AgregaLog( Ex.Message, true );
        } finally {
            Close();
        }
    }

    /// <summary>
    /// Returns false, with a message naming the path, when no file exists there; the caller logs
    /// the message and stops.
    /// </summary>
    public static bool ValidaRuta( string sRuta, ref string sError ) {
        if( !File.Exists( sRuta ) ) {
            sError = string.Format( "La ruta del archivo {0} no es válida", sRuta );
            return false;
        }
        return true;
    }
}
