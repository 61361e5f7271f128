// Stand-in for ThoughtWorks.QRCode's encoder, which NuGet doesn't serve here:
// only the members Configuracion.GeneraQRCode uses, the encoding handed to QRCoder.
using System;
using System.Drawing;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec;

public class QRCodeEncoder {
    /// <summary>
    /// Only BYTE and Q exist in this stub, while the ThoughtWorks enums also offer the other
    /// encoding modes and error-correction levels.
    /// </summary>
    public enum ENCODE_MODE { BYTE }
    public enum ERROR_CORRECTION { Q }

    public ENCODE_MODE QRCodeEncodeMode { get; set; }
    public int QRCodeVersion { get; set; }
    public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }

    public Bitmap Encode( string contenido ) {
        QRCodeGenerator.ECCLevel nivel = (QRCodeGenerator.ECCLevel)Enum.Parse( typeof( QRCodeGenerator.ECCLevel ), QRCodeErrorCorrect.ToString() );
        using( QRCodeGenerator generador = new QRCodeGenerator() )
        using( QRCodeData datos = generador.CreateQrCode( contenido, nivel, QRCodeEncodeMode == ENCODE_MODE.BYTE, false, QRCodeGenerator.EciMode.Default, QRCodeVersion ) )
        using( QRCoder.QRCode codigo = new QRCoder.QRCode( datos ) ) {
            return codigo.GetGraphic( 4 );
        }
    }
}
