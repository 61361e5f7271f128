/*
 * Builds a receipt as a list of text rows and prints it with GDI+ on a named printer, with an
 * optional logo at the top and a QR code at the end. Callers add rows through the Agrega methods
 * or TextoProcesar, set sRuta, sLogo, sQR and dicNegrita, then call ImprimeTicketsGrafico. That
 * method writes the rows to a text file, opens it as streamToPrint and starts the job. The
 * PrintPage handler then reads that file line by line across pages, bolding lines listed in
 * dicNegrita. The flags primerHoja, bImprimeLogo and bImprimeQR persist between page callbacks, so
 * the header offset, logo and QR each appear once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Printing;
using System.IO;
using System.Drawing;
using ThoughtWorks.QRCode.Codec;

namespace TicketGraficoV2;

class Configuracion {
    bool _bUUID;
    /// <summary>
    /// Keys are line positions; pd_PrintPage only tests whether its per-page line counter j is a
    /// key.
    /// </summary>
    public Dictionary<int, string> _dicNegrita;
    public string _sLogo;
    /// <summary>
    /// Row width in characters: TextoProcesar cuts text at this length, AgregaSubrayado draws this
    /// many dashes and pd_PrintPage splits longer lines at it.
    /// </summary>
    int _totalCaracteres;
    ArrayList _renglones = new ArrayList();
    string _nombreFuente;
    int _tamanoFuente;
    int _anchoImagen;
    int _altoImagen;
    string _tamanoTicket;
    Image _imagenTicket;
    int _totalColumna;
    DateTime _horaInicial;
    DateTime _horaFinal;
    StreamReader streamToPrint;
    public int TotalCaracteres {
        get {
            return _totalCaracteres;
        }
        set {
            _totalCaracteres = value;
        }
    }
    public string sLogo {
        get {
            return _sLogo;
        }
        set {
            _sLogo = value;
        }
    }

    public Dictionary<int, string> dicNegrita {
        get {
            return _dicNegrita;
        }
        set {
            _dicNegrita = value;
        }
    }

    public string NombreFuente {
        get {
            return _nombreFuente;
        }
        set {
            _nombreFuente = value;
        }
    }

    public int TamanoFuente {
        get {
            return _tamanoFuente;
        }
        set {
            _tamanoFuente = value;
        }
    }

    public int AnchoImagen {
        get {
            return _anchoImagen;
        }
        set {
            _anchoImagen = value;
        }
    }

    public int AltoImagen {
        get {
            return _altoImagen;
        }
        set {
            _altoImagen = value;
        }
    }

    public Image ImagenTicket {
        get {
            return _imagenTicket;
        }
        set {
            _imagenTicket = value;
        }
    }

    public string TamanoTicket {
        get {
            return _tamanoTicket;
        }
        set {
            _tamanoTicket = value;
        }
    }

    public int TotalColumna {
        get {
            return _totalColumna;
        }
        set {
            _totalColumna = value;
        }
    }
    public DateTime HoraInicial {
        get {
            return _horaInicial;
        }
        set {
            _horaInicial = value;
        }
    }
    public DateTime HoraFinal {
        get {
            return _horaFinal;
        }
        set {
            _horaFinal = value;
        }
    }
    public bool bUUID {
        get {
            return _bUUID;
        }
        set {
            _bUUID = value;
        }
    }

    string _archivoTicket = "ticket.txt";
    Font printFont = new Font( "Lucida Console", 7 );
    Font printFontPrueba = new Font( "Lucida Console", 7, FontStyle.Underline );
    /// <summary>
    /// True until the first page callback; that page starts its text at y 100, leaving room for the
    /// logo, and later pages start at -10.
    /// </summary>
    bool primerHoja = true;
    public string sLog_ruta = AppDomain.CurrentDomain.BaseDirectory + @"\logFile.txt";
    /// <summary>
    /// An empty sQR or sLogo skips the QR code or logo; neither may be null when a page prints,
    /// since pd_PrintPage calls Equals on both.
    /// </summary>
    public string sQR;
    public string sRuta;
    bool bImprimeQR = false;
    bool bImprimeLogo = false;
    public Gisa.ArchivoLog oLog = new Gisa.ArchivoLog();

    string[] negritas = new string[] {
         "1234567890"
        ,"Lugar de Expedición:"
        ,"Fecha de Expedición:"
        ,"No. de Serie del Certificado del CSD:"
        ,"No. de Serie del Certificado del SAT:"
        ,"Fecha Hora Certificación:"
        ,"Régimen Fiscal:"
        ,"Forma de Pago:"
        ,"Condiciones:"
        ,"Cadena Original Complemento del SAT:"
        ,"Sello Original del CFDI:"
        ,"Sello Original del SAT:"
        ,"Uso de CFDI:"};

    /// <summary>
    /// creador de la clase
    /// </summary>
    public Configuracion( int iTotalCaracteres ) {
        NombreFuente = "Lucida Console";
        TamanoFuente = 7;
        TotalCaracteres = iTotalCaracteres;
    }

    /// <summary>
    /// Agrega un renglon
    /// </summary>
    public void AgregaRenglon( string texto ) {
        texto = Codifica( texto );
        _renglones.Add( texto );
    }

    /// <summary>
    /// Agrega un renglon centrado a la boleta
    /// </summary>
    public void AgregaRenglonCentrado( string texto ) {
        int iCentrado = 0;
        int i = 0;
        string[] sEnter;
        texto = Codifica( texto );
        // Each CR-separated piece becomes its own row; Trim also drops the line feed left over
        // from a CRLF pair.
        sEnter = texto.Split( Convert.ToChar( 13 ) );
        for( i = 0; i <= sEnter.Length - 1; i++ ) {
            texto = sEnter[i].Trim();
            // Centres in a fixed 31 columns, not TotalCaracteres: padding to (31 - length) / 2 +
            // length puts half the spare space on the left. For "TOTAL" (5 chars) that is 13 + 5 =
            // 18, so 13 spaces are added; a piece of 31 or more characters gets no padding.
            iCentrado = ( 31 - texto.Length ) / 2 + texto.Length;
            if( iCentrado < 0 ) {
                iCentrado = 0;
            }
            _renglones.Add( texto.PadLeft( iCentrado ) );
        }
    }

    /// <summary>
    /// Reemplaza el procesamiento del texto
    /// </summary>
    public void TextoProcesar( string sTexto ) {
        // Cuts the text into rows of exactly TotalCaracteres characters plus a shorter last row:
        // with a width of 40, 95 characters give rows of 40, 40 and 15, and 80 characters give two
        // rows with no empty trailing row.
        if( sTexto.Length > TotalCaracteres ) {
            string sTextoLinea = sTexto;
            while( sTextoLinea.Length > TotalCaracteres ) {
                this.AgregaRenglon( sTextoLinea.Substring( 0, TotalCaracteres ) );
                sTextoLinea = sTextoLinea.Substring( TotalCaracteres, sTextoLinea.Length - TotalCaracteres );
            }
            if( !sTextoLinea.Equals( "" ) ) {
                this.AgregaRenglon( sTextoLinea );
            }
        } else {
            this.AgregaRenglon( sTexto );
        }
    }

    /// <summary>
    /// Ajusta la codificación de la cadena
    /// </summary>
    public string Codifica( string texto ) {
        return texto;
    }

    /// <summary>
    /// Agrega un numero deseados de saltos al documento
    /// </summary>
    public void AgregaSalto( int totalRenglones ) {
        // The loop runs totalRenglones + 1 times, so AgregaSalto(2) adds three carriage-return
        // entries.
        for( int cont = 0; cont <= totalRenglones; cont++ )
            _renglones.Add( Convert.ToChar( 13 ) );
    }

    /// <summary>
    /// agrega un renglon con subrayado
    /// </summary>
    public void AgregaSubrayado() {
        // PadLeft on a single dash gives a row of TotalCaracteres dashes, e.g. 40 dashes for a
        // width of 40.
        AgregaRenglon( "-".PadLeft( TotalCaracteres, '-' ) );
    }

    /// <summary>
    /// Imprime tickets a la impresora indicada
    /// </summary>
    public void ImprimeTicketsGrafico( int numeroCopias, string impresora ) {
        // Any exception from writing the file or printing is logged, not rethrown; finally closes
        // the reader either way.
        try {
            StringBuilder renglonesTicket = new StringBuilder();

            for( int i = 0; i <= _renglones.Count - 1; i++ )
                renglonesTicket.AppendLine( _renglones[i].ToString() );
            PrintDocument pd = new PrintDocument();
            pd.PrinterSettings.PrinterName = impresora;
            Margins margins = new Margins( 0, 0, 0, 0 );
            pd.DefaultPageSettings.Margins = margins;
            _archivoTicket = Path.Combine( sRuta, _archivoTicket );
            File.WriteAllText( _archivoTicket, renglonesTicket.ToString() );
            streamToPrint = new StreamReader( _archivoTicket );
            pd.PrintPage += new PrintPageEventHandler
               ( this.pd_PrintPage );
            pd.Print();
        } catch( Exception oEx ) {
            oLog.AgregaLog( oEx.Message, false );
        } finally {
            if( streamToPrint != null ) {
                streamToPrint.Close();
            }
        }
    }
    public void ImprimeGrafico( string impresora ) {
    }
    /// <summary>
    /// Imprime los renglones del ticket
    /// </summary>
    private void pd_PrintPage( object sender, PrintPageEventArgs ev ) {
        float linesPerPage = 0;
        int cont = 0;
        string line = null;
        string texto = null;
        int y = 0;
        int j = 0;
        Rectangle rec = new Rectangle();
        Rectangle recLogo = new Rectangle();
        StringFormat stringFormat = new System.Drawing.StringFormat();
        stringFormat.Alignment = StringAlignment.Near;
        stringFormat.LineAlignment = StringAlignment.Near;
        stringFormat.FormatFlags = StringFormatFlags.NoClip;
        // Lines allowed on one page are 1000 divided by the font height, so a height of 10 gives
        // 100. cont counts drawn rows, and an over-long line counts twice.
        linesPerPage = 1000 /
        printFont.GetHeight( ev.Graphics );
        if( primerHoja ) {
            _altoImagen = 100;
            primerHoja = false;
        } else {
            _altoImagen = -10;
        }
        y = _altoImagen;
        // The logo is drawn once, in a 50 by 50 box at (70, 50), which ends just where the first
        // page's text starts at y 100.
        if( !sLogo.Equals( "" ) && !bImprimeLogo ) {
            Image imageLogo = Image.FromFile( sLogo );
            recLogo.Width = 50;
            recLogo.Height = 50;
            recLogo.Y = 50;
            recLogo.X = 70;
            ev.Graphics.DrawImage( imageLogo, recLogo );
            bImprimeLogo = true;
        }
        while( cont < linesPerPage ) {
            line = streamToPrint.ReadLine();
            if( line == null ) {
                // At end of file the QR code is drawn once, 20 units below the top of the last
                // drawn row (or at y 20 on a page that drew none), and then paging stops.
                if( !bImprimeQR && !sQR.Equals( "" ) ) {
                    Image image = GeneraQRCode( sQR, QRCodeEncoder.ENCODE_MODE.BYTE, 4, 8, QRCodeEncoder.ERROR_CORRECTION.Q );
                    rec.Width = 113;
                    rec.Height = 113;
                    rec.X = 35;
                    rec.Y = rec.Y + 20;
                    if( image != null )
                        ev.Graphics.DrawImage( image, rec );
                    bImprimeQR = true;
                }
                ev.HasMorePages = false;
                break;
            }
            
            // A line wider than _totalCaracteres is drawn as two rows: its first _totalCaracteres
            // characters, then the whole remainder, which is not split again. With a width of 40,
            // a 90-character line gives rows of 40 and 50.
            if( line.Length > _totalCaracteres ) {
                if( dicNegrita.ContainsKey( j ) ) {
                    printFont = new Font( NombreFuente, TamanoFuente, FontStyle.Bold );
                } else {
                    printFont = new Font( NombreFuente, TamanoFuente );
                }
                texto = line.Substring( 0, _totalCaracteres );
                y += Convert.ToInt32( printFont.GetHeight( ev.Graphics ) );
                rec = new Rectangle( 0, y, 250, printFont.Height + 20 );
                ev.Graphics.DrawString( texto, printFont, Brushes.Black, rec, stringFormat );
                cont++;
                if( dicNegrita.ContainsKey( j ) ) {
                    printFont = new Font( NombreFuente, TamanoFuente, FontStyle.Bold );
                } else {
                    printFont = new Font( NombreFuente, TamanoFuente );
                }
                texto = line.Substring( _totalCaracteres );
                y += Convert.ToInt32( printFont.GetHeight( ev.Graphics ) );

                rec = new Rectangle( 0, y, 250, printFont.Height );
                ev.Graphics.DrawString( texto, printFont, Brushes.Black, rec, stringFormat );
                cont++;
                // Because line is non-null here, HasMorePages stays true; if the page fills up,
                // Print calls this handler again, which continues from the same reader position.
                if( line != null ) {
                    ev.HasMorePages = true;
                } else {
                    ev.HasMorePages = false;
                }

                // j advances once per line read, even when the line took two rows, and restarts at
                // 0 on each page because it is local.
                j++;
            } else {
                texto = line;
                if( dicNegrita.ContainsKey( j ) ) {
                    printFont = new Font( NombreFuente, TamanoFuente, FontStyle.Bold );
                } else {
                    printFont = new Font( NombreFuente, TamanoFuente );
                }
                y += Convert.ToInt32( printFont.GetHeight( ev.Graphics ) );
                rec = new Rectangle( 0, y, 250, printFont.Height );
                ev.Graphics.DrawString( texto, printFont, Brushes.Black, rec, stringFormat );
                cont++;
                if( line != null ) {
                    ev.HasMorePages = true;
                } else {
                    ev.HasMorePages = false;
                }
                j++;
            }
        }
    }


    /// <summary>
    /// Returns null for a null or empty string, or when encoding throws (the error is logged);
    /// otherwise returns the encoder's image for the given version, mode and error-correction
    /// level.
    /// </summary>
    public Image GeneraQRCode( string sCadena, QRCodeEncoder.ENCODE_MODE oCodificacion, int iEscala, int iVersion, QRCodeEncoder.ERROR_CORRECTION oNivelCorreccion ) {
        QRCodeEncoder codificador = new QRCodeEncoder();
        Image traduccionImg = null;
        if( string.IsNullOrEmpty( sCadena ) )
        { return traduccionImg; }
        try {
            codificador.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
            codificador.QRCodeVersion = iVersion;
            codificador.QRCodeEncodeMode = oCodificacion;
            codificador.QRCodeErrorCorrect = oNivelCorreccion;
            traduccionImg = codificador.Encode( sCadena );
            return traduccionImg;
        } catch( Exception ex ) {
            oLog.AgregaLog( ex.Message, false );
        }

        return traduccionImg;
    }
}
